using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Xunit;

namespace SolteRex.Tests;

/// <summary>
/// Starts the panel stand-in (stubs/Panel, built before the tests): a hub with a link password and a keypad
/// on RS-485 address 1, on free ports for the framed link and the Drasaren API; its bootloader's serial port
/// (a pseudo-terminal) writes the program it receives to SbinFile.
/// </summary>
public sealed class PanelFixture : IDisposable
{
    public const MirevelDeviceTyp Typ = MirevelDeviceTyp.STEMAX_MX840;
    public const MirevelDeviceTyp KeypadTyp = MirevelDeviceTyp.RemoteControlZone;
    public const uint Serial = 4004;
    public const string Pass = "1234";
    public readonly int Port = FreePort(), HttpPort = FreePort();
    public readonly string SbinFile = Path.GetTempFileName();
    public readonly string BootloaderPort;
    readonly Process _panel;

    public PanelFixture()
    {
        var testDir = new DirectoryInfo(AppContext.BaseDirectory); // .../bin/<Configuration>/net10.0
        var root = testDir;
        while (!File.Exists(Path.Combine(root.FullName, "SolteRex.sln")))
            root = root.Parent;
        var dll = Path.Combine(root.FullName, "stubs", "Panel", "bin", testDir.Parent.Name, "net10.0", "Panel.dll");
        var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        _panel = Process.Start(new ProcessStartInfo(dotnet, $"\"{dll}\" {(int)Typ} {Serial} --port {Port} --http-port {HttpPort} --pass {Pass} --rs485 1:{(int)KeypadTyp} --sbin \"{SbinFile}\"")
            { RedirectStandardOutput = true });
        string line = _panel.StandardOutput.ReadLine(); // "listening on ..., bootloader (XMODEM) on /dev/pts/N"
        BootloaderPort = line.Substring(line.LastIndexOf(' ') + 1);
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose()
    {
        _panel.Kill();
        _panel.Dispose();
        File.Delete(SbinFile);
    }
}

/// <summary>
/// The device exchange of window.writereadbase (RecursiveBaseRW): connect, then the version and every block of
/// the hub and of each RS-485 peripheral. The device model (MirevelDeviceModel.GetDeviceConnect) is not in the
/// build yet, so the tests make the TCP connection it makes: new MirevelDeviceConnect(TcpAddress, TcpPort, ...).
/// </summary>
public class DeviceConnectTests : IClassFixture<PanelFixture>
{
    readonly PanelFixture _panel;

    public DeviceConnectTests(PanelFixture panel) => _panel = panel;

    MirevelDeviceConnect Tcp(string pass) => new MirevelDeviceConnect("127.0.0.1", _panel.Port.ToString(), pass, PanelFixture.Typ, PanelFixture.Serial);

    MirevelDeviceConnect Connected()
    {
        var device = Tcp(PanelFixture.Pass);
        Assert.True(device.Connect(PanelFixture.Typ, PanelFixture.Serial, null), device.LastError.Message);
        return device;
    }

    static string Text(string key) => Application.Current.FindResource(key).ToString();

    /// <summary>Every block of the configuration at one address, whole or in parts as the window sends them.</summary>
    static void Exchange(MirevelDeviceConnect device, int adr, MirevelDeviceConfig config, bool isRead)
    {
        foreach (var b in config.Blocks)
        {
            var block = b;
            int parts = block.Typ == DeviceBlockBaseTyp.Shls || block.Typ == DeviceBlockBaseTyp.Dvn2 ? block.GetPartialParts() : 1;
            for (int part = 0; part < parts; part++)
            {
                bool ok = isRead ? device.ReadConfig(adr, ref block, parts > 1 ? part : -1) : device.WriteConfig(adr, block, parts > 1 ? part : -1);
                Assert.True(ok, block.Desc + ": " + device.LastError.Message);
            }
        }
    }

    [Fact]
    public void ReadsTheWholeConfigurationOfTheHubAndItsKeypad()
    {
        var device = Connected();
        var hub = new MirevelDeviceConfig(PanelFixture.Typ);
        Exchange(device, 0, hub, true);
        Assert.Equal(PanelFixture.Typ, hub.BlockVersion.DeviceTyp);
        Assert.Equal(PanelFixture.Serial, hub.BlockVersion.Serial);
        Assert.Equal(PanelFixture.Pass, hub.BlockPass.Pass);

        var keypad = new MirevelDeviceConfig(PanelFixture.KeypadTyp);
        Exchange(device, 1, keypad, true);
        Assert.Equal(PanelFixture.KeypadTyp, keypad.BlockVersion.DeviceTyp);

        // no peripheral answers on address 2
        DeviceBlockBase version = new DeviceBlockVersion();
        Assert.False(device.ReadConfig(2, ref version));
        Assert.Equal(Text("fromDevice") + " " + MsrvCommand.GetText((MsrvCommandResult)CommandResultType.DevNoAnswer), device.LastError.Message);
        device.Disconnect(false);
    }

    [Fact]
    public void WrittenConfigurationReadsBack()
    {
        var device = Connected();
        var hub = new MirevelDeviceConfig(PanelFixture.Typ);
        Exchange(device, 0, hub, true);
        hub.BlockStrings.Users[0] = "Охрана";
        hub.BlockSms.Phone[0] = "+79001234567";
        Exchange(device, 0, hub, false);
        device.Disconnect(false);

        device = Connected();
        var again = new MirevelDeviceConfig(PanelFixture.Typ);
        Exchange(device, 0, again, true);
        Assert.Equal("Охрана", again.BlockStrings.Users[0]);
        Assert.Equal("+79001234567", again.BlockSms.Phone[0]);
        foreach (var block in hub.Blocks)
            Assert.Equal(block.ToBuffer(), again.Blocks.First(b => b.Typ == block.Typ).ToBuffer());
        device.Disconnect(false);
    }

    [Fact]
    public void PanelOfAnotherTypeIsRefused()
    {
        var device = Tcp(PanelFixture.Pass);
        Assert.False(device.Connect(MirevelDeviceTyp.STEMAX_MX810, PanelFixture.Serial, null));
        Assert.False(device.IsConnected);
        Assert.Equal(Text("wrongType") + " - " + MirevelDevices.GetDesc(MirevelDeviceTyp.STEMAX_MX810) + ", " + Text("connected") + " "
            + MirevelDevices.GetDesc(PanelFixture.Typ), device.LastError.Message);
    }

    [Fact]
    public void WrongLinkPasswordIsRefused()
    {
        var device = Tcp("9999");
        Assert.False(device.Connect(PanelFixture.Typ, PanelFixture.Serial, null));
        Assert.Equal(Text("communicationPassword") + ": " + Text("fromDevice") + " " + MsrvCommand.GetText(MsrvCommandResult.RESULT_ERROR),
            device.LastError.Message);
    }

    [Fact]
    public void DrasarenRouteReadsABlock()
    {
        var device = new MirevelDeviceConnect("http://127.0.0.1:" + _panel.HttpPort, "");
        Assert.True(device.Connect(PanelFixture.Typ, PanelFixture.Serial, null), device.LastError.Message);
        DeviceBlockBase block = new DeviceBlockPass();
        Assert.True(device.ReadConfig(0, ref block), device.LastError.Message);
        Assert.Equal(PanelFixture.Pass, ((DeviceBlockPass)block).Pass);
    }
}
