/*
 * Exercises failure paths of the library. Server errors must surface as WindowsApiException, and
 * MQTT connections are refused after a restart with another token secret. Other tests cover a
 * broker on a configured port, reconnection after a restart, and odd or malformed incoming
 * messages. The message tests publish raw JSON on the line's event topic from a second MQTT
 * client.
 */
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using Xunit;
using State = mcms.WindowsApi.CallInfo.State;

namespace mcms.Tests;

/// <summary>The error paths of the library.</summary>
public class ErrorTests : ServerTest
{
    [Theory]
    [InlineData("wrong password", WindowsApiException.ExceptionType.SecurityError)]
    [InlineData("unknown id", WindowsApiException.ExceptionType.HttpError)]
    [InlineData("no server", WindowsApiException.ExceptionType.HttpError)]
    public void Server_error_is_a_WindowsApiException(string fault, WindowsApiException.ExceptionType type)
    {
        // For "no server" the target points at a free port where nothing listens.
        WindowsApi target = new WindowsApi(fault == "no server" ? "http://127.0.0.1:" + free_port() + "/" : base_url);
        Action act = fault switch
        {
            "unknown id" => () => { login(); api.web_services.del_incoming_call("in-404"); },
            _ => () => target.login("acme", "jdupont", fault == "wrong password" ? "wrong" : "secret"),
        };
        Assert.Equal(type, Assert.Throws<WindowsApiException>(act).TypeOfException);
        // A failed login leaves target.web_services null, and in the unknown-id case target never
        // logged in.
        Assert.Null(target.web_services);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Refused_connection_raises_no_OnConnect(bool force_reconnection)
    {
        login();
        await restart("--McmsServer:TokenSecret=other"); // the session is gone: its mini token is refused
        connect_mqtt(force_reconnection);
        Assert.False(mqtt.IsConnected);
        Assert.False(connected.Task.IsCompleted);
        Assert.True(connection_error);
    }

    [Fact]
    public async Task Broker_port_comes_from_the_settings()
    {
        int port = free_port();
        await restart("--McmsServer:BrokerPort=" + port);
        login();
        connect_mqtt(port: port);
        Assert.True(mqtt.IsConnected);
    }

    [Fact]
    public async Task Client_comes_back_online_after_the_server_restarts()
    {
        connect();
        await restart();
        // The longer explicit limit covers the server coming back and the client reconnecting on
        // its own.
        await online.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(mqtt.IsConnected);
        WindowsApi.CallInfo call = await ring("1002");
        Assert.Equal("Sophie Leroy", call.otherInfoName);
    }

    [Fact]
    public void Unknown_call_state_reads_as_idle()
    {
        connect();
        // An unrecognized state string is read as e_sIdle, while the other fields of the event are
        // still parsed.
        publish("{\"event\":\"CALL\",\"parameters\":{\"callid\":77,\"state\":\"sUnknown\",\"my_info\":{},\"other_info\":{\"number\":\"1003\"}}}");
        WindowsApi.CallInfo call = next(State.e_sIdle, 77);
        Assert.Equal("1003", call.otherInfoNumber);
    }

    [Theory]
    [InlineData("{not json")]
    [InlineData("{\"event\":\"MEVO\"}")]
    public void Malformed_message_is_dropped_and_the_client_keeps_running(string payload)
    {
        connect();
        // The valid CALL event published after the bad payload must still arrive, which shows the
        // bad one was dropped without stopping the client.
        publish(payload, "{\"event\":\"CALL\",\"parameters\":{\"callid\":78,\"state\":\"sRing\",\"my_info\":{},\"other_info\":{}}}");
        Assert.Equal(78UL, next(State.e_sRing).callId);
        Assert.True(mqtt.IsConnected);
    }

    /// <summary>Publishes on the CTI line's event topic as the server would, from another client.</summary>
    void publish(params string[] payloads)
    {
        MqttClient server = new MqttClient("127.0.0.1");
        // Authenticates with the logged-in user's login and mini token, as the client under test
        // does.
        server.Connect("test-publisher", "jdupont@acme", api.mini_token.data.mini_token, true, 5);
        foreach (string p in payloads)
            server.Publish("/mcms1/event/71001", Encoding.UTF8.GetBytes(p), 1, false);
        server.Disconnect();
    }
}
