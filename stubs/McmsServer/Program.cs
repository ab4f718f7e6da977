// Stand-in for the company's telephony server (McmsServer): starts its web services, MQTT broker and call control
// with the settings of appsettings.json (command-line --McmsServer:Url=... etc. override them).
using McmsServer;

WebApplication app = await McmsServerHost.StartAsync(args: args);
await app.WaitForShutdownAsync();
await app.DisposeAsync();
