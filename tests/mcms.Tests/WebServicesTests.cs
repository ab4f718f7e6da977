/*
 * Checks login, configuration and every web-service request made through api.web_services against
 * the test server's fixed data. Each test logs in first and then works through ws, which reads
 * api.web_services on every access. After a write, reading the same property again shows the
 * server-side change. Fax and voicemail downloads go through download, which hands the save call a
 * fresh temporary directory, reads the named file back and removes the directory.
 */
using mcms.WebServices;
using Xunit;

namespace mcms.Tests;

/// <summary>Login, configuration and the web-service requests of the panels, through WindowsApi.web_services.</summary>
public class WebServicesTests : ServerTest
{
    WebServicesApi ws => api.web_services;

    [Theory]
    [InlineData(true, "line-cti-1001", "acme/1001/cti")]
    [InlineData(false, "line-desk-1001", "acme/1001/desk")]
    public void Login_and_configuration_select_the_line(bool do_cti, string line_id, string full_line_id)
    {
        login(do_cti);
        // The login value is compared through ToString, so it is not held as a plain string.
        Assert.Equal("jdupont@acme", api.m_currentUser.data.sso.login.ToString());
        Assert.False(string.IsNullOrEmpty(api.mini_token.data.mini_token));
        Assert.Equal("u-1001", ws.info_auth.user_id);
        Assert.Equal("mcms1", api.ServerMcms);
        Assert.Equal("127.0.0.1", api.MqttBroker);
        Assert.Equal("1001", api.sip.ident);
        // ExternalLineId maps an external id to a line id, and getExternalIdForRC maps a line id
        // back to its external id.
        Assert.Equal("line-cti-1001", api.ExternalLineId["71001"]);
        Assert.Equal("71002", api.getExternalIdForRC("line-desk-1001"));
        WindowsApi.PhoneInfo info = api.getMyLineInfo();
        Assert.Equal(new[] { "Jean", "Dupont", "1001" }, new[] { info.givenName, info.lastName, info.s164[0] });
        // do_cti chooses whether the cti or the desk line is selected, and the full id is
        // acme/1001/ followed by cti or desk.
        Assert.Equal(line_id, info.line_id_select);
        Assert.Equal(full_line_id, info.full_line_id_select);
    }

    [Fact]
    public void Contacts_are_read()
    {
        login();
        Assert.Equal(new[] { "c-1", "c-2" }, ws.GetContactUser().datas.Select(c => c.contact_id));
        Assert.Equal("Martin", ws.GetContactUser().datas[0].lastname);
        Assert.Equal(new[] { "Leroy", "Petit", "Standard" }, ws.GetContactCompany().datas.Select(c => c.lastname));
        Assert.Equal("1002", ws.GetContactCompany().datas[0].s164);
    }

    [Fact]
    public void Contact_is_added()
    {
        login();
        DataContactUser contact = new DataContactUser { firstname = "Anne", lastname = "Roux", mobile = "33699999999" };
        contact.setAddress("2 rue Neuve");
        ws.AddContactUser(contact);
        DataContactUser added = ws.GetContactUser().datas.Single(c => c.lastname == "Roux");
        Assert.Equal("33699999999", added.mobile);
        // The server assigns contact_id to the added contact.
        Assert.False(string.IsNullOrEmpty(added.contact_id));
    }

    [Fact]
    public void Call_history_is_read()
    {
        login();
        List<InCall> incoming = ws.incoming_call.data;
        Assert.Equal(new[] { "in-1", "in-2", "in-3", "in-4" }, incoming.Select(c => c.id));
        // in-1 and in-4 start out seen, which the mark-as-seen test below relies on.
        Assert.Equal(new[] { true, false, false, true }, incoming.Select(c => c.seen));
        // duration is a DateTime whose time of day holds the call length, here 2 minutes 35
        // seconds.
        Assert.Equal(new TimeSpan(0, 2, 35), incoming[0].duration.TimeOfDay);
        Assert.Equal("33144444444", incoming[0].src_number);
        // Converting to UTC keeps the check independent of the machine's time zone.
        Assert.Equal(new DateTime(2025, 1, 10, 9, 15, 0, DateTimeKind.Utc), incoming[0].date.ToUniversalTime());
        OutCall out1 = ws.outgoing_call.data[0];
        Assert.Equal(new[] { "out-1", "Marc Petit", "1003" }, new[] { out1.id, out1.dst_name, out1.dst_number });
        Assert.Equal(2, ws.outgoing_call.data.Count);
    }

    [Fact]
    public void Call_history_is_marked_seen()
    {
        login();
        ws.mark_as_seen_incoming_call(new List<string> { "in-2", "in-3" });
        // Marking only in-2 and in-3 leaves all four seen, because in-1 and in-4 already were.
        Assert.All(ws.incoming_call.data, c => Assert.True(c.seen));
    }

    [Fact]
    public void Call_history_entry_is_deleted()
    {
        login();
        ws.del_incoming_call("in-2");
        ws.del_outgoing_call("out-1");
        Assert.Equal(new[] { "in-1", "in-3", "in-4" }, ws.incoming_call.data.Select(c => c.id));
        Assert.Equal(new[] { "out-2" }, ws.outgoing_call.data.Select(c => c.id));
    }

    [Fact]
    public void Call_history_is_deleted_whole()
    {
        login();
        ws.del_all_incoming_call(ws.incoming_call.data.Select(c => c.id).ToList());
        ws.del_all_outgoing_call(ws.outgoing_call.data.Select(c => c.id).ToList());
        Assert.Empty(ws.incoming_call.data);
        Assert.Empty(ws.outgoing_call.data);
    }

    [Fact]
    public void Faxes_are_listed_marked_downloaded_and_deleted()
    {
        login();
        Assert.Equal(new[] { "f-1", "f-2" }, ws.incoming_fax.data.Select(f => f.id));
        // The incoming fax state is a string, while the outgoing fax state on the next line is a
        // number.
        Assert.Equal((2, false, "2"), (ws.incoming_fax.data[0].page_count, ws.incoming_fax.data[0].seen, ws.incoming_fax.data[0].state));
        Assert.Equal(("f-3", 3), (ws.outgoing_fax.data[0].id, ws.outgoing_fax.data[0].state));
        ws.mark_as_seen_fax("f-1", true);
        Assert.True(ws.incoming_fax.data[0].seen);
        // The saved file must begin with the PDF header.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(download(d => ws.download_fax("f-1", d, "f-1.pdf"), "f-1.pdf")));
        ws.del_incoming_fax("f-1");
        ws.del_outgoing_fax("f-3");
        Assert.Equal(new[] { "f-2" }, ws.incoming_fax.data.Select(f => f.id));
        Assert.Empty(ws.outgoing_fax.data);
        ws.del_all_incoming_fax(new List<string> { "f-2" });
        Assert.Empty(ws.incoming_fax.data);
    }

    [Fact]
    public void Voicemails_are_listed_marked_downloaded_and_deleted()
    {
        login();
        MEVO mevo = ws.mevo;
        Assert.Equal(3, mevo.count);
        Assert.Equal(("m-1", "33622222222", 1736503320L, false), (mevo.datas[0].id, mevo.datas[0].caller_number, mevo.datas[0].date, mevo.datas[0].seen));
        // Two of the three voicemails are unseen, m-1 among them, so marking it seen drops the
        // count to 1.
        Assert.Equal(2, ws.unseen_mevo);
        ws.mark_as_seen_mevo("m-1", true);
        Assert.Equal(1, ws.unseen_mevo);
        // The saved voicemail must begin with a RIFF header, as WAV files do.
        Assert.StartsWith("RIFF", System.Text.Encoding.ASCII.GetString(download(d => ws.download_mevo("m-2", d, "m-2.wav"), "m-2.wav")));
        ws.del_mevo("m-3");
        Assert.Equal(new[] { "m-1", "m-2" }, ws.mevo.datas.Select(m => m.id));
        ws.del_all_mevo(new List<string> { "m-1", "m-2" });
        Assert.Equal(0, ws.mevo.count);
    }

    [Fact]
    public void Forwards_are_read_and_patched()
    {
        login();
        DataDest na = ws.getForward().data.na.forwards[0].dests[0];
        Assert.Equal((20, "E164", "33612345678"), (na.timeout, na.entity.type, na.entity.data.ToString()));
        DataDest dest = new DataDest { timeout = -1, entity = new DataEntity { type = "E164", data = "1002" } };
        // The patch sets only the usr forward, to one E164 destination, and the busy forward
        // checked below keeps its MEVO destination.
        ws.patchForward(new ForwardEntityFormated { user_id = ws.info_auth.user_id, forward_type = "usr", forwards = new List<DataForward> { new DataForward { dests = new List<DataDest> { dest } } } });
        ForwardData data = ws.getForward().data;
        Assert.Equal(("E164", "1002"), (data.usr.forwards[0].dests[0].entity.type, data.usr.forwards[0].dests[0].entity.data.ToString()));
        Assert.Equal("MEVO", data.busy.forwards[0].dests[0].entity.type);
    }

    /// <summary>
    /// Runs save with a new temporary directory and returns the bytes of file inside it. The
    /// finally block deletes the directory recursively, even when save or the read throws.
    /// </summary>
    static byte[] download(Action<string> save, string file)
    {
        string dir = Directory.CreateTempSubdirectory("mcms").FullName;
        try
        {
            save(dir);
            return File.ReadAllBytes(Path.Combine(dir, file));
        }
        finally { Directory.Delete(dir, true); }
    }
}
