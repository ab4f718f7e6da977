using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using mcms;
using McmsServer;
using Microsoft.AspNetCore.Builder;
using Xunit;
using State = mcms.WindowsApi.CallInfo.State;

// The MQTT client is fixed on port 1883: one server at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mcms.Tests;

/// <summary>
/// Each test gets its own McmsServer (seed reloaded, HTTP on a free loopback port, broker on 1883) and
/// logs in and connects as the program does (MainWindow.on_login / connect_mqtt).
/// </summary>
public abstract class ServerTest : IAsyncLifetime
{
    protected const string Cti = "line-cti-1001";
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    protected string base_url;
    protected WindowsApi api;
    protected MqttMcms mqtt;
    protected readonly BlockingCollection<(string line, WindowsApi.CallInfo call)> call_events = new();
    protected readonly TaskCompletionSource connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
    protected readonly TaskCompletionSource disconnected = new(TaskCreationOptions.RunContinuationsAsynchronously);
    protected readonly TaskCompletionSource online = new(TaskCreationOptions.RunContinuationsAsynchronously);
    protected bool connection_error;
    WebApplication app;

    public async Task InitializeAsync()
    {
        base_url = "http://127.0.0.1:" + free_port() + "/";
        await start();
    }

    async Task start(params string[] settings)
    {
        string[] args = { "--McmsServer:ConnectDelayMs=200", "--Logging:LogLevel:Default=Warning", "--Logging:LogLevel:McmsServer=Warning" };
        app = await McmsServerHost.StartAsync(base_url.TrimEnd('/'), 0, args.Concat(settings).ToArray());
    }

    /// <summary>Stops the server and starts it again on the same addresses, with these settings added.</summary>
    protected async Task restart(params string[] settings)
    {
        await app.DisposeAsync();
        await start(settings);
    }

    public async Task DisposeAsync()
    {
        // Disconnect also stops the reconnection timer; it throws when the link is already down.
        try { mqtt?.Disconnect(); } catch (Exception) { }
        await app.DisposeAsync();
    }

    protected static int free_port()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    protected WindowsApi login(bool do_cti = true)
    {
        api = new WindowsApi(base_url);
        api.login("acme", "jdupont", "secret");
        api.getConf(do_cti);
        return api;
    }

    /// <summary>Login, configuration and MQTT as MainWindow joins them.</summary>
    protected MqttMcms connect()
    {
        login();
        connect_mqtt();
        Assert.True(mqtt.IsConnected);
        return mqtt;
    }

    /// <summary>MqttMcms as MainWindow.connect_mqtt joins it; reconnection tries every second.</summary>
    protected void connect_mqtt(bool force_reconnection = true, int port = 1883)
    {
        mqtt = new MqttMcms { m_win_api = api, LineId = api.getMyLineInfo().line_id_select, UserId = api.web_services.info_auth.user_id };
        api.mqtt = mqtt;
        mqtt.OnConnect += () => connected.TrySetResult();
        mqtt.OnDisconnect += () => disconnected.TrySetResult();
        mqtt.OnOffline += () => { };
        mqtt.OnOnline += () => online.TrySetResult();
        mqtt.OnConnectionError += () => connection_error = true;
        mqtt.OnCallEvent += (line, call) => call_events.Add((line, call));
        mqtt.Init(new MqttMcms.MqttMcmsSettings { brokerHostName = api.MqttBroker, port = port, forceReconnection = force_reconnection, retryAfter = 1 });
        mqtt.Connect();
    }

    /// <summary>Next call event of this call (0: any call) in this state; earlier ones are skipped.</summary>
    protected WindowsApi.CallInfo next(State state, ulong call_id = 0)
    {
        DateTime end = DateTime.UtcNow + Wait;
        while (call_events.TryTake(out var e, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
        {
            Assert.Equal(Cti, e.line);
            if (e.call.state == state && (call_id == 0 || e.call.callId == call_id))
                return e.call;
        }
        throw new TimeoutException("no call event " + state + " for call " + call_id);
    }

    /// <summary>An outside caller rings the CTI line (server test hook); waits for the ringing event.</summary>
    protected async Task<WindowsApi.CallInfo> ring(string number, string name = null)
    {
        using HttpClient http = new HttpClient { BaseAddress = new Uri(base_url) };
        var auth = await (await http.PostAsJsonAsync("login", new { company = "acme", user = "jdupont", password = "secret" })).Content.ReadFromJsonAsync<JsonObject>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", (string)auth["token"]);
        var res = await (await http.PostAsJsonAsync("test/ring", new { line_id = Cti, number, name })).Content.ReadFromJsonAsync<JsonObject>();
        return next(State.e_sRing, (ulong)res["callid"]);
    }

    /// <summary>Two answered calls: the first on hold, the second connected.</summary>
    protected async Task<(ulong held, ulong active)> two_calls()
    {
        ulong a = (await ring("33144444444")).callId;
        api.rcAnswer(Cti);
        next(State.e_sConnected, a);
        ulong b = (await ring("1002")).callId;
        api.rcAnswer(Cti);
        next(State.e_sHold, a);
        next(State.e_sConnected, b);
        return (a, b);
    }
}
