// Stand-in for the monitoring-station (PCN) server that ProtoMscLib (SolteRex/src/ProtoMscLib.cs)
// speaks to: listens on 127.0.0.1, holds the users, groups, objects and events of data.json, answers
// the IoCtrl codes the web account and the desktop program use, and pushes service events.
// Start: dotnet run --project stubs/PcnServer [-- --port 48020 --data path/to/data.json]
using System.Net;
using System.Net.Sockets;

namespace PcnServer;

static class Program
{
    static void Main(string[] args)
    {
        int port = 48020;
        string data = Path.Combine(AppContext.BaseDirectory, "data.json");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--data") data = args[i + 1];
        }
        var station = Station.Load(data);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("PCN stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var connection = new Connection(listener.AcceptTcpClient(), station);
            new Thread(connection.Run) { IsBackground = true }.Start();
        }
    }
}
