// Stand-in for an alarm panel (device): listens on 127.0.0.1 for the framed protocol of LinkBase
// (SolteRex/src/LinkBase.cs, as the TCP link carries it) and for the Drasaren (ASCSMOS) HTTP/JSON API
// that ProtoDrasaren speaks, and answers both from one Panel (type, serial, link password, block bytes);
// on Linux also its bootloader's RS-232 port (a pseudo-terminal, Bootloader.cs) for the XMODEM program write.
// Start: dotnet run --project stubs/Panel -- <type code> <serial> [--port 48030] [--http-port 48031]
//        [--pass 1234] [--rs485 1:<type code>,2:<type code>] [--sbin <file the written program goes to>]
//        [--tm <Touch Memory key held to the reader, 16 hex digits>]
using System.Net;
using System.Net.Sockets;

namespace PanelStandIn;

static class Program
{
    static void Main(string[] args)
    {
        int port = 48030, httpPort = 48031;
        string pass = "", sbin = Path.Combine(Path.GetTempPath(), "panel-standin.sbin");
        var rs485 = new Dictionary<byte, int>();
        byte[] tm = null;
        for (int i = 2; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--http-port") httpPort = int.Parse(args[i + 1]);
            else if (args[i] == "--pass") pass = args[i + 1];
            else if (args[i] == "--sbin") sbin = args[i + 1];
            else if (args[i] == "--tm") tm = Convert.FromHexString(args[i + 1]);
            else if (args[i] == "--rs485")
                foreach (var item in args[i + 1].Split(','))
                    rs485[byte.Parse(item.Split(':')[0])] = int.Parse(item.Split(':')[1]);
        }
        var panel = new Panel(int.Parse(args[0]), uint.Parse(args[1]), pass, rs485, tm);

        var api = new DrasarenApi(panel, httpPort);
        new Thread(api.Run) { IsBackground = true }.Start();

        string bootloaderNote = "";
        if (OperatingSystem.IsLinux())
        {
            var bootloader = new Bootloader(a => a == 0 || rs485.ContainsKey(a), sbin);
            new Thread(bootloader.Run) { IsBackground = true }.Start();
            bootloaderNote = ", bootloader (XMODEM) on " + bootloader.PortName;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Panel stand-in listening on 127.0.0.1:" + port + ", Drasaren API on http://127.0.0.1:" + httpPort + bootloaderNote);
        while (true)
        {
            var connection = new Connection(listener.AcceptTcpClient(), panel);
            new Thread(connection.Run) { IsBackground = true }.Start();
        }
    }
}
