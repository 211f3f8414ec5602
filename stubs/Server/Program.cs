// Starts the stand-in for the vendor's server (http://127.0.0.1:5080/) and an e-IoT device
// (http://127.0.0.1:80/) until Enter or the end of input.
using jalsaVio.Server;

using var server = new EIoTServer(Path.Combine(AppContext.BaseDirectory, "data.xml"));
server.Start();
Console.WriteLine($"e-IoT server stand-in on {EIoTServer.ServerUrl}, device on {EIoTServer.DeviceUrl}; Enter stops it.");
Console.ReadLine();
