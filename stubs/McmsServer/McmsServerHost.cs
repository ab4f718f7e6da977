// Stand-in for the company's telephony server (McmsServer): its HTTP web services (login, configuration,
// contacts, call history, voicemail, faxes, call forwarding) over in-memory data loaded from seed.json,
// and the host that starts them together with the MQTT broker and call control (McmsBroker.cs).
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace McmsServer;

/// <summary>In-memory data of the server, loaded from the seed file. Every access holds `sync`.</summary>
public class McmsStore
{
    public readonly object sync = new object();
    public readonly JsonObject seed;
    // A session's tokens are derived from the seed user and the TokenSecret setting, so they stay valid across a restart.
    readonly string token_secret;
    int next_id;

    /// <summary>Raised with "mevo" or "fax" after voicemails / faxes were deleted (outside the lock).</summary>
    public event Action<string> changed;

    public McmsStore(string path, string p_token_secret)
    {
        token_secret = p_token_secret;
        seed = JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
    }

    public string str(string key) => (string)seed[key];
    public JsonArray list(string key) => seed[key].AsArray();
    public string login => str("user") + "@" + str("company");
    public string my_number => (string)list("s164").FirstOrDefault() ?? "";

    public string open_session(string company, string user, string password)
    {
        if (company != str("company") || user != str("user") || password != str("password"))
            return null;
        return session_token;
    }

    static string hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    string session_token => hash(token_secret + "/" + login);

    public string mini_token(string token)
    {
        return token != null && token == session_token ? hash(token + "/mini") : null;
    }

    /// <summary>MQTT credentials: the sso login and the mini token of an open session.</summary>
    public bool check_mqtt(string user, string password)
    {
        return user == login && password != null && password == mini_token(session_token);
    }

    /// <summary>The line whose line id or external id is `id`, or null.</summary>
    public JsonObject line(string id)
    {
        return list("lines").Select(l => l.AsObject()).FirstOrDefault(l => (string)l["line_id"] == id || (string)l["external_id"] == id);
    }

    public static string id_key(string list_key) => list_key.StartsWith("contacts") ? "contact_id" : "id";

    public JsonObject find(string list_key, string id)
    {
        return list(list_key).Select(n => n.AsObject()).FirstOrDefault(n => (string)n[id_key(list_key)] == id);
    }

    public string new_id(string prefix) => prefix + "-" + Environment.TickCount64.ToString("x") + "-" + Interlocked.Increment(ref next_id);

    /// <summary>Removes the items with these ids; returns how many were removed.</summary>
    public int delete(string list_key, IEnumerable<string> ids)
    {
        int count = 0;
        lock (sync)
        {
            foreach (string id in ids)
            {
                JsonObject item = find(list_key, id);
                if (item != null && list(list_key).Remove(item))
                    count++;
            }
        }
        if (count > 0)
            notify(list_key);
        return count;
    }

    public void notify(string list_key)
    {
        if (list_key == "mevo")
            changed?.Invoke("mevo");
        else if (list_key.StartsWith("faxes"))
            changed?.Invoke("fax");
    }

    /// <summary>Adds a finished call to the history (newest first), as the server logs calls of its lines.</summary>
    public void add_history(bool incoming, string number, string name, DateTime start, TimeSpan duration, string state)
    {
        JsonObject call = new JsonObject
        {
            ["id"] = new_id(incoming ? "in" : "out"),
            ["date"] = start.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["duration"] = (DateTime.MinValue + duration).ToString("yyyy-MM-ddTHH:mm:ss"),
        };
        if (incoming)
        {
            call["seen"] = state != "noanswer";
            call["src_name"] = name;
            call["src_number"] = number;
        }
        else
        {
            call["dst_name"] = name;
            call["dst_number"] = number;
        }
        call["state"] = state;
        lock (sync) list(incoming ? "calls_incoming" : "calls_outgoing").Insert(0, call);
    }

    /// <summary>Name of a personal or company contact having this number, or "".</summary>
    public string name_of(string number)
    {
        lock (sync)
        {
            foreach (JsonNode c in list("contacts_user").Concat(list("contacts_company")))
                foreach (string key in new[] { "telephone", "mobile", "telephone_other", "e164", "s164" })
                    if (!string.IsNullOrEmpty(number) && (string)c[key] == number)
                        return ((string)c["firstname"] + " " + (string)c["lastname"]).Trim();
        }
        return "";
    }

    public (int unseen, int seen) count(string list_key)
    {
        lock (sync)
        {
            var items = list(list_key).Select(n => n.AsObject()).ToList();
            int unseen = items.Count(n => n["seen"]?.GetValue<bool>() == false);
            return (unseen, items.Count - unseen);
        }
    }

    /// <summary>Placeholder fax document: a one-page PDF.</summary>
    public static byte[] fax_pdf(string id)
    {
        string text = "BT /F1 18 Tf 72 760 Td (Fax " + id + ") Tj ET";
        string[] objs =
        {
            "<</Type/Catalog/Pages 2 0 R>>",
            "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 5 0 R>>>>/Contents 4 0 R>>",
            "<</Length " + text.Length + ">>stream\n" + text + "\nendstream",
            "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>",
        };
        StringBuilder sb = new StringBuilder("%PDF-1.4\n");
        List<int> offsets = new List<int>();
        for (int i = 0; i < objs.Length; i++)
        {
            offsets.Add(sb.Length);
            sb.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
        }
        int xref = sb.Length;
        sb.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
        offsets.ForEach(o => sb.Append(o.ToString("D10")).Append(" 00000 n \n"));
        sb.Append("trailer\n<</Size ").Append(objs.Length + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    /// <summary>Placeholder voicemail: one second of silence, 8 kHz 8-bit mono PCM WAV.</summary>
    public static byte[] mevo_wav()
    {
        const int n = 8000;
        MemoryStream ms = new MemoryStream();
        using (BinaryWriter w = new BinaryWriter(ms))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n); w.Write(Enumerable.Repeat((byte)0x80, n).ToArray());
        }
        return ms.ToArray();
    }
}

/// <summary>Starts the stand-in server (HTTP + MQTT broker + call control) in-process or from Program.</summary>
public static class McmsServerHost
{
    /// <summary>
    /// Starts the server. url / broker_port override appsettings.json ("McmsServer" section) when given.
    /// Dispose (or StopAsync) the returned app to stop both the HTTP server and the broker.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url = null, int broker_port = 0, string[] args = null)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? Array.Empty<string>(),
            ContentRootPath = AppContext.BaseDirectory,
        });
        IConfigurationSection conf = builder.Configuration.GetSection("McmsServer");
        if (url != null)
            conf["Url"] = url;
        if (broker_port != 0)
            conf["BrokerPort"] = broker_port.ToString();
        builder.WebHost.UseUrls(conf["Url"] ?? "http://127.0.0.1:5080");

        McmsStore store = new McmsStore(Path.Combine(AppContext.BaseDirectory, conf["Seed"] ?? "seed.json"), conf["TokenSecret"] ?? "");
        builder.Services.AddSingleton(store);
        builder.Services.AddSingleton<McmsBroker>();
        builder.Services.AddHostedService(sp => sp.GetRequiredService<McmsBroker>());

        WebApplication app = builder.Build();
        map(app, store, app.Services.GetRequiredService<McmsBroker>(), conf["MqttBroker"] ?? "127.0.0.1", int.Parse(conf["SipPort"] ?? "5062"));
        await app.StartAsync();
        return app;
    }

    /// <summary>Builds and writes the answer under the store lock, so it is the current data.</summary>
    static IResult json(McmsStore store, Func<JsonNode> make)
    {
        lock (store.sync) return Results.Text(make().ToJsonString(), "application/json");
    }

    static IResult error(int status, string message) => Results.Json(new { error = message }, statusCode: status);

    static async Task<JsonObject> body(HttpRequest request)
    {
        using StreamReader reader = new StreamReader(request.Body);
        return JsonNode.Parse(await reader.ReadToEndAsync())?.AsObject() ?? throw new JsonException("empty body");
    }

    static List<string> ids(JsonObject body) => body["ids"]?.AsArray().Select(n => n.ToString()).ToList() ?? new List<string>();

    static string token(HttpContext ctx)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : null;
    }

    static void map(WebApplication app, McmsStore store, McmsBroker broker, string mqtt_broker, int sip_port)
    {
        // Bearer token on every request but login; malformed bodies give 400, other failures 500.
        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Path != "/login" && ctx.Request.Path != "/generate_204" && store.mini_token(token(ctx)) == null)
            {
                await error(401, "unauthorized").ExecuteAsync(ctx);
                return;
            }
            try { await next(ctx); }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                await error(400, e.Message).ExecuteAsync(ctx);
            }
        });

        // the program's connection probe
        app.MapGet("/generate_204", () => Results.NoContent());
        app.MapPost("/login", async (HttpRequest r) =>
        {
            JsonObject b = await body(r);
            string t = store.open_session((string)b["company"], (string)b["user"], (string)b["password"]);
            return t == null ? error(401, "invalid company, user or password") : Results.Json(new { token = t, user_id = store.str("user_id") });
        });
        app.MapGet("/current_user", () => json(store, () => new JsonObject { ["data"] = new JsonObject { ["sso"] = new JsonObject { ["login"] = store.login } } }));
        app.MapGet("/mini_token", (HttpContext ctx) => json(store, () => new JsonObject { ["data"] = new JsonObject { ["mini_token"] = store.mini_token(token(ctx)) } }));
        app.MapGet("/conf", () => json(store, () => new JsonObject
        {
            ["server_mcms"] = store.str("server_mcms"),
            ["mqtt_broker"] = mqtt_broker,
            ["sip"] = store.seed["sip"].DeepClone(),
            ["givenName"] = store.str("givenName"),
            ["lastName"] = store.str("lastName"),
            ["e164"] = store.list("e164").DeepClone(),
            ["s164"] = store.list("s164").DeepClone(),
            ["lines"] = store.list("lines").DeepClone(),
        }));
        app.MapGet("/user", () => json(store, () => new JsonObject
        {
            ["data"] = new JsonObject
            {
                ["mobile"] = store.str("mobile"),
                ["fax"] = store.list("fax").DeepClone(),
                ["tty"] = new JsonArray(store.list("lines").Select(l => (JsonNode)new JsonObject { ["line_id"] = (string)l["line_id"], ["model"] = (string)l["model"] }).ToArray()),
                ["sso"] = new JsonObject { ["login"] = store.login },
            }
        }));

        // contacts
        app.MapGet("/contacts/user", () => json(store, () => new JsonObject { ["datas"] = store.list("contacts_user").DeepClone() }));
        app.MapGet("/contacts/company", () => json(store, () => new JsonObject { ["datas"] = store.list("contacts_company").DeepClone() }));
        app.MapPost("/contacts/user", async (HttpRequest r) =>
        {
            JsonObject contact = await body(r);
            if (string.IsNullOrEmpty((string)contact["contact_id"]))
                contact["contact_id"] = store.new_id("c");
            lock (store.sync) store.list("contacts_user").Add(contact);
            return json(store, () => contact);
        });

        // call history, faxes and voicemail lists
        foreach ((string route, string key, string wrap) in new[]
        {
            ("/calls/incoming", "calls_incoming", "data"), ("/calls/outgoing", "calls_outgoing", "data"),
            ("/faxes/incoming", "faxes_incoming", "data"), ("/faxes/outgoing", "faxes_outgoing", "data"),
        })
        {
            app.MapGet(route, () => json(store, () => new JsonObject { [wrap] = store.list(key).DeepClone() }));
            app.MapDelete(route + "/{id}", (string id) => store.delete(key, new[] { id }) > 0 ? Results.Ok() : error(404, "unknown id " + id));
            app.MapPost(route + "/delete", async (HttpRequest r) => Results.Json(new { deleted = store.delete(key, ids(await body(r))) }));
        }
        app.MapPost("/calls/incoming/seen", async (HttpRequest r) =>
        {
            List<string> seen = ids(await body(r));
            lock (store.sync)
                foreach (string id in seen)
                    if (store.find("calls_incoming", id) is JsonObject call)
                        call["seen"] = true;
            return Results.Ok();
        });

        // seen flag and file of a fax (incoming or outgoing) or a voicemail
        foreach ((string route, string[] keys) in new[] { ("/faxes", new[] { "faxes_incoming", "faxes_outgoing" }), ("/mevo", new[] { "mevo" }) })
        {
            app.MapPost(route + "/{id}/seen", async (string id, HttpRequest r) =>
            {
                JsonObject b = await body(r);
                bool seen = b["seen"]?.GetValue<bool>() ?? true;
                string key = keys.FirstOrDefault(k => store.find(k, id) != null);
                if (key == null)
                    return error(404, "unknown id " + id);
                lock (store.sync) store.find(key, id)["seen"] = seen;
                return Results.Ok();
            });
            app.MapGet(route + "/{id}/file", (string id) =>
            {
                if (!keys.Any(k => store.find(k, id) != null))
                    return error(404, "unknown id " + id);
                return route == "/mevo" ? Results.Bytes(McmsStore.mevo_wav(), "audio/wav", id + ".wav") : Results.Bytes(McmsStore.fax_pdf(id), "application/pdf", id + ".pdf");
            });
        }
        app.MapGet("/mevo", () => json(store, () => new JsonObject { ["count"] = store.list("mevo").Count, ["datas"] = store.list("mevo").DeepClone() }));
        app.MapGet("/mevo/unseen", () => Results.Json(new { count = store.count("mevo").unseen }));
        app.MapDelete("/mevo/{id}", (string id) => store.delete("mevo", new[] { id }) > 0 ? Results.Ok() : error(404, "unknown id " + id));
        app.MapPost("/mevo/delete", async (HttpRequest r) => Results.Json(new { deleted = store.delete("mevo", ids(await body(r))) }));

        // call forwarding: the whole entity, patched one case (usr, busy or na) at a time
        app.MapGet("/forward", () => json(store, () => store.seed["forward"].DeepClone()));
        app.MapPatch("/forward", async (HttpRequest r) =>
        {
            JsonObject b = await body(r);
            string type = (string)b["forward_type"];
            if (type != "usr" && type != "busy" && type != "na")
                return error(400, "forward_type must be usr, busy or na");
            lock (store.sync) store.seed["forward"]["data"][type] = new JsonObject { ["forwards"] = b["forwards"]?.DeepClone() ?? new JsonArray() };
            return Results.Ok();
        });

        // test hook: an outside caller rings a line; on a softphone (CTI) line the call also reaches the SIP stand-in,
        // as one datagram with the caller's URI on the loopback SipPort
        app.MapPost("/test/ring", async (HttpRequest r) =>
        {
            JsonObject b = await body(r);
            JsonObject line = store.line((string)b["line_id"]);
            if (line == null)
                return error(404, "unknown line " + (string)b["line_id"]);
            string number = (string)b["number"] ?? "";
            long callid = await broker.ring((string)line["external_id"], number, (string)b["name"]);
            if ((string)line["model"] == "CTI")
            {
                using UdpClient udp = new UdpClient();
                await udp.SendAsync(Encoding.UTF8.GetBytes("sip:" + number + "@" + (string)store.seed["sip"]["domain"]), new IPEndPoint(IPAddress.Loopback, sip_port));
            }
            return Results.Json(new { callid });
        });
    }
}
