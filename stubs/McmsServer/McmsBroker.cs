// Stand-in for the company's telephony server (McmsServer): its MQTT broker (MQTTnet.Server 5) and the call
// control of its lines. Each rc command published on /<server>/rc/<external line id> is answered with the
// call events the real server would publish on /<server>/event/<external line id> (no phone or PBX behind).
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace McmsServer;

public class McmsBroker : IHostedService, IAsyncDisposable
{
    /// <summary>A call on a line; state is one of the server's strings sIdle..sError.</summary>
    class Call
    {
        public long id;
        public string line, state, number, name;
        public bool incoming, diverted;
        public DateTime start = DateTime.UtcNow;
        public DateTime? connected;
    }

    readonly McmsStore store;
    readonly ILogger log;
    readonly string server_name, address;
    readonly int port, connect_delay_ms;
    readonly MqttServer server;
    readonly Dictionary<string, List<Call>> calls = new Dictionary<string, List<Call>>(); // external line id -> calls
    // Commands and timed steps run one at a time, in order, on one loop.
    readonly Channel<Action> queue = Channel.CreateUnbounded<Action>(new UnboundedChannelOptions { SingleReader = true });
    readonly List<MqttApplicationMessage> outbox = new List<MqttApplicationMessage>();
    readonly CancellationTokenSource stop = new CancellationTokenSource();
    long next_call_id = 1000;
    Task loop;

    public McmsBroker(McmsStore p_store, IConfiguration configuration, ILogger<McmsBroker> p_log)
    {
        store = p_store;
        log = p_log;
        IConfigurationSection conf = configuration.GetSection("McmsServer");
        server_name = store.str("server_mcms");
        address = conf["BrokerAddress"] ?? "127.0.0.1";
        port = int.Parse(conf["BrokerPort"] ?? "1883");
        connect_delay_ms = int.Parse(conf["ConnectDelayMs"] ?? "1500");

        MqttServerFactory factory = new MqttServerFactory();
        MqttServerOptions options = factory.CreateServerOptionsBuilder()
            .WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Parse(address))
            .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
            .WithDefaultEndpointPort(port)
            .Build();
        server = factory.CreateMqttServer(options);
        server.ValidatingConnectionAsync += on_validate;
        server.InterceptingPublishAsync += on_publish;
        store.changed += kind => queue.Writer.TryWrite(() => publish_box(kind));
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await server.StartAsync();
        loop = Task.Run(run);
        log.LogInformation("MQTT broker on {address}:{port}, server name {name}", address, port, server_name);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        stop.Cancel();
        if (server.IsStarted)
            await server.StopAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync(CancellationToken.None);
        server.Dispose();
    }

    async Task run()
    {
        try
        {
            await foreach (Action action in queue.Reader.ReadAllAsync(stop.Token))
            {
                try { action(); }
                catch (Exception e) { log.LogWarning("call control: {message}", e.Message); }
                foreach (MqttApplicationMessage msg in outbox)
                    await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(msg) { SenderClientId = server_name });
                outbox.Clear();
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Runs `f` on the call-control loop and gives its result.</summary>
    Task<T> enqueue<T>(Func<T> f)
    {
        TaskCompletionSource<T> tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        queue.Writer.TryWrite(() =>
        {
            try { tcs.SetResult(f()); }
            catch (Exception e) { tcs.SetException(e); throw; }
        });
        return tcs.Task;
    }

    Task on_validate(ValidatingConnectionEventArgs e)
    {
        if (!store.check_mqtt(e.UserName, e.Password))
        {
            log.LogInformation("MQTT connection refused for {user}", e.UserName);
            e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
        }
        return Task.CompletedTask;
    }

    Task on_publish(InterceptingPublishEventArgs e)
    {
        string prefix = "/" + server_name + "/rc/";
        string topic = e.ApplicationMessage.Topic;
        if (topic.StartsWith(prefix))
        {
            string line = topic.Substring(prefix.Length);
            string payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
            queue.Writer.TryWrite(() => command(line, payload));
        }
        return Task.CompletedTask;
    }

    void publish(string line, JsonObject json)
    {
        outbox.Add(new MqttApplicationMessageBuilder()
            .WithTopic("/" + server_name + "/event/" + line)
            .WithPayload(json.ToJsonString())
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .Build());
    }

    List<Call> calls_of(string line)
    {
        if (!calls.TryGetValue(line, out List<Call> list))
            calls[line] = list = new List<Call>();
        return list;
    }

    static long number_of(JsonNode node)
    {
        if (node == null)
            return 0;
        return long.TryParse(node.ToString(), out long v) ? v : 0;
    }

    JsonObject parameters(Call c)
    {
        string me = store.my_number;
        return new JsonObject
        {
            ["callid"] = c.id,
            ["oldcallid"] = 0,
            ["duration"] = c.connected == null ? 0 : (int)(DateTime.UtcNow - c.connected.Value).TotalSeconds,
            ["state"] = c.state,
            ["my_info"] = new JsonObject { ["number"] = me, ["dialed"] = c.incoming ? me : c.number, ["has_redirect"] = false, ["redirect_alpha"] = "", ["redirect_number"] = "" },
            ["other_info"] = new JsonObject { ["is_caller"] = c.incoming, ["alpha"] = c.name, ["number"] = c.number, ["dialed"] = c.incoming ? me : c.number, ["has_redirect"] = false, ["redirect_alpha"] = "", ["redirect_number"] = "" },
        };
    }

    /// <summary>Moves a call to a state and publishes its CALL event; a closed call leaves the line and goes to the history.</summary>
    void set_state(Call c, string state)
    {
        if (state == "sConnected")
        {
            c.connected ??= DateTime.UtcNow;
        }
        c.state = state;
        publish(c.line, new JsonObject { ["event"] = "CALL", ["parameters"] = parameters(c) });
        if (state != "sClose")
            return;
        calls_of(c.line).Remove(c);
        string history = c.diverted ? "divert" : c.connected != null ? "connected" : "noanswer";
        TimeSpan duration = c.connected == null ? TimeSpan.Zero : DateTime.UtcNow - c.connected.Value;
        store.add_history(c.incoming, c.number, c.name, c.start, TimeSpan.FromSeconds((int)duration.TotalSeconds), history);
        if (c.incoming && history == "noanswer")
            publish(c.line, new JsonObject
            {
                ["event"] = "CALLMISSED",
                ["Event"] = new JsonObject { ["Type"] = "CALLMISSED", ["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["Number"] = c.number, ["Alpha"] = c.name },
            });
    }

    /// <summary>Connects a call; the line's other connected calls go on hold, as a phone does.</summary>
    void connect(Call c)
    {
        foreach (Call other in calls_of(c.line).Where(o => o != c && o.state == "sConnected").ToList())
            set_state(other, "sHold");
        set_state(c, "sConnected");
    }

    /// <summary>An outside caller rings the line (test hook): a new incoming call in sRing.</summary>
    public Task<long> ring(string line, string number, string name)
    {
        return enqueue(() =>
        {
            Call c = new Call { id = ++next_call_id, line = line, incoming = true, number = number, name = string.IsNullOrEmpty(name) ? store.name_of(number) : name };
            calls_of(line).Add(c);
            set_state(c, "sRing");
            return c.id;
        });
    }

    void command(string line, string payload)
    {
        JsonObject json = JsonNode.Parse(payload).AsObject();
        string cmd = (string)json["command"];
        JsonObject p = json["parameters"] as JsonObject ?? new JsonObject();
        List<Call> list = calls_of(line);
        Call by_id(string key) => list.FirstOrDefault(c => c.id == number_of(p[key]));
        Call in_state(params string[] states) => list.FirstOrDefault(c => states.Contains(c.state) && (p["callid"] == null || c.id == number_of(p["callid"])));
        Call ringing() => in_state("sRing", "sPrering");
        log.LogInformation("rc {line}: {payload}", line, payload);

        switch (cmd)
        {
            case "DIAL":
                {
                    string number = (string)p["number"] ?? "";
                    Call c = new Call { id = ++next_call_id, line = line, number = number, name = store.name_of(number) };
                    list.Add(c);
                    foreach (Call other in list.Where(o => o != c && o.state == "sConnected").ToList())
                        set_state(other, "sHold");
                    set_state(c, "sProcess");
                    set_state(c, "sRingback");
                    // The called party answers after a short delay.
                    _ = Task.Delay(connect_delay_ms, stop.Token).ContinueWith(t =>
                    {
                        if (!t.IsCanceled)
                            queue.Writer.TryWrite(() => { if (list.Contains(c) && c.state == "sRingback") connect(c); });
                    });
                    break;
                }
            case "ANSWER":
                if (ringing() is Call answered)
                    connect(answered);
                break;
            case "REFUSE":
                if (ringing() is Call refused)
                    set_state(refused, "sClose");
                break;
            case "CLOSE":
                if (by_id("callid") is Call closed)
                    set_state(closed, "sClose");
                break;
            case "HOLD":
                if (in_state("sConnected") is Call held)
                    set_state(held, "sHold");
                break;
            case "RETRIEVE":
                if (in_state("sHold") is Call retrieved)
                    connect(retrieved);
                break;
            case "DIVERT":
                if (ringing() is Call diverted)
                {
                    diverted.diverted = true;
                    set_state(diverted, "sClose");
                }
                break;
            case "TRANSFER":
                foreach (Call c in new[] { by_id("callid"), by_id("callid2") }.Where(c => c != null))
                    set_state(c, "sClose");
                break;
            case "SSTRANSFER":
                if (by_id("callid") is Call transferred)
                    set_state(transferred, "sClose");
                break;
            case "CONFERENCE":
                foreach (Call c in list.Where(c => c.state == "sHold" || c.state == "sConnected").ToList())
                    set_state(c, "sConnected");
                break;
            case "CALLSINFO":
                publish(line, new JsonObject { ["event"] = "CALLSINFO", ["parameters"] = new JsonArray(list.Select(c => (JsonNode)parameters(c)).ToArray()) });
                break;
            case "monitor":
            case "unmonitor":
                // Every line's events already go on its own event topic: nothing to switch.
                break;
            default:
                log.LogWarning("rc {line}: unknown command {command}", line, cmd);
                break;
        }
    }

    /// <summary>Publishes the voicemail (MEVO) or fax (FAX) box status on every line after a change.</summary>
    void publish_box(string kind)
    {
        (int unseen, int seen) = kind == "mevo" ? store.count("mevo") : store.count("faxes_incoming");
        JsonObject status = new JsonObject { ["New"] = unseen, ["Old"] = seen };
        if (kind == "mevo")
            status["Quota"] = (int?)store.seed["mevo_quota"] ?? 0;
        foreach (JsonNode l in store.list("lines"))
            publish((string)l["external_id"], new JsonObject { ["event"] = kind == "mevo" ? "MEVO" : "FAX", ["Status"] = status.DeepClone() });
    }
}
