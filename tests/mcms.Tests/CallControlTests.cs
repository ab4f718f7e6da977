/*
 * Sends remote-control commands through api and checks the call events that come back from the
 * test server through mqtt. Each test calls connect() first, issues an rc command, then waits with
 * next for an event in the expected state. Passing a call id to next ties later events to the same
 * call. ring starts an incoming call whose id feeds answer, hold, close and divert, and two_calls
 * provides a held and an active call id.
 */
using Xunit;
using State = mcms.WindowsApi.CallInfo.State;

namespace mcms.Tests;

/// <summary>rc commands through WindowsApi / MqttMcms to the server and back as converted events.</summary>
public class CallControlTests : ServerTest
{
    [Fact]
    public async Task Connect_and_disconnect_raise_their_events()
    {
        connect();
        await connected.Task.WaitAsync(Wait);
        Assert.True(api.IsConnected());
        // Disconnecting through mqtt must show up in api.IsConnected below, so both objects share
        // one connection state.
        mqtt.Disconnect();
        await disconnected.Task.WaitAsync(Wait);
        Assert.False(api.IsConnected());
    }

    [Fact]
    public void Dial_goes_through_process_and_ringback_to_connected()
    {
        connect();
        api.rcDial(Cti, "1003");
        // The process event supplies the call id that the ringback and connected events must
        // carry.
        WindowsApi.CallInfo process = next(State.e_sProcess);
        next(State.e_sRingback, process.callId);
        WindowsApi.CallInfo call = next(State.e_sConnected, process.callId);
        // otherInfoIscaller is false here because this side placed the call.
        Assert.Equal(("1003", "Marc Petit", false), (call.otherInfoNumber, call.otherInfoName, call.otherInfoIscaller));
        Assert.Equal(("1001", "1003"), (call.myInfoNumber, call.myInfoDialed));
    }

    [Fact]
    public async Task Incoming_call_raises_a_ringing_call_event()
    {
        connect();
        WindowsApi.CallInfo call = await ring("33144444444");
        Assert.True(call.otherInfoIscaller);
        Assert.Equal(("33144444444", "Paul Martin", "1001"), (call.otherInfoNumber, call.otherInfoName, call.otherInfoDialed));
    }

    [Fact]
    public async Task Calls_info_lists_the_calls_of_the_line()
    {
        connect();
        ulong id = (await ring("1002")).callId;
        // RunContinuationsAsynchronously keeps the awaiting test off the thread that raises the
        // event, and TrySetResult ignores any later event instead of throwing.
        TaskCompletionSource<(string, WindowsApi.CallInfo[])> info = new(TaskCreationOptions.RunContinuationsAsynchronously);
        mqtt.OnCallsInfo += (line, calls) => info.TrySetResult((line, calls));
        // The reply arrives only as the OnCallsInfo event subscribed above.
        mqtt.rcGetCallInfo(Cti);
        (string line, WindowsApi.CallInfo[] calls) = await info.Task.WaitAsync(Wait);
        Assert.Equal(Cti, line);
        WindowsApi.CallInfo call = Assert.Single(calls);
        Assert.Equal((id, State.e_sRing, "Sophie Leroy"), (call.callId, call.state, call.otherInfoName));
    }

    [Fact]
    public async Task Answer_connects_the_ringing_call()
    {
        connect();
        ulong id = (await ring("1002", "Sophie Leroy")).callId;
        api.rcAnswer(Cti);
        Assert.Equal("Sophie Leroy", next(State.e_sConnected, id).otherInfoName);
    }

    [Fact]
    public async Task Hold_and_retrieve()
    {
        connect();
        ulong id = (await ring("1002")).callId;
        api.rcAnswer(Cti);
        next(State.e_sConnected, id);
        api.rcHold(Cti, id);
        next(State.e_sHold, id);
        api.rcRetrieve(Cti, id);
        next(State.e_sConnected, id);
    }

    [Fact]
    public async Task Close_of_an_unanswered_call_gives_close_and_missed_call()
    {
        connect();
        TaskCompletionSource<WindowsApi.CallMissingInfo> missed = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed before the call rings, so the missed-call event cannot arrive unobserved.
        mqtt.OnCallInfo += m => missed.TrySetResult(m);
        ulong id = (await ring("33155555555", "Inconnu")).callId;
        api.rcClose(Cti, id);
        next(State.e_sClose, id);
        WindowsApi.CallMissingInfo m = await missed.Task.WaitAsync(Wait);
        Assert.Equal(("CALLMISSED", "33155555555", "Inconnu"), (m.typeEvent, m.numberEvent, m.alphaEvent));
    }

    [Fact]
    public async Task Divert_closes_the_ringing_call()
    {
        connect();
        ulong id = (await ring("33144444444")).callId;
        api.rcDivert(Cti, "1002");
        next(State.e_sClose, id);
        // Besides closing the call, the divert is recorded as the state of the first incoming-call
        // history entry.
        Assert.Equal("divert", api.web_services.incoming_call.data[0].state);
    }

    [Fact]
    public async Task Transfer_closes_both_calls()
    {
        connect();
        (ulong held, ulong active) = await two_calls();
        api.rcTransfer(Cti, held, active);
        next(State.e_sClose, held);
        next(State.e_sClose, active);
    }

    [Fact]
    public async Task Conference_joins_the_held_call()
    {
        connect();
        (ulong held, ulong active) = await two_calls();
        api.rcConf(Cti);
        next(State.e_sConnected, held);
    }

    [Theory]
    [InlineData("mevo")]
    [InlineData("fax")]
    public async Task Box_change_raises_mevo_or_fax_event(string box)
    {
        connect();
        TaskCompletionSource<(int, int, int)> counts = new(TaskCreationOptions.RunContinuationsAsynchronously);
        mqtt.OnMevoInfo += i => counts.TrySetResult((i.nbNew, i.nbOld, i.nbQuota));
        // The fax event has no quota, so -1 fills that slot, and only the handler for the event
        // actually raised completes counts.
        mqtt.OnFaxInfo += i => counts.TrySetResult((i.nbNew, i.nbOld, -1));
        if (box == "mevo")
            api.web_services.del_mevo("m-1");
        else
            api.web_services.del_incoming_fax("f-1");
        // Deleting m-1 should give one new and one old voicemail against a quota of 50, and
        // deleting f-1 should give no new fax and one old one.
        Assert.Equal(box == "mevo" ? (1, 1, 50) : (0, 1, -1), await counts.Task.WaitAsync(Wait));
    }
}
