using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Xunit;

namespace SolteRex.Tests;

/// <summary>
/// Starts the panel stand-in (stubs/Panel, built before the tests): a hub with a link password, a Touch Memory key
/// held to its reader and a keypad on RS-485 address 1, on free ports for the framed link and the Drasaren API; its
/// bootloader's serial port (a pseudo-terminal) writes the program it receives to SbinFile. Tests reach it through the device model, as the program
/// does: Model() gives the hub as the device list makes it, its link as the connection settings point it at the stand-in.
/// </summary>
public sealed class PanelFixture : IDisposable
{
    public const MirevelDeviceTyp Typ = MirevelDeviceTyp.STEMAX_MX840;
    public const MirevelDeviceTyp KeypadTyp = MirevelDeviceTyp.RemoteControlZone;
    public const uint Serial = 4004;
    public const string Pass = "1234";
    public const string Tm = "01A2B3C4D5E6F7C8";
    public readonly int Port = StandIn.FreePort(), HttpPort = StandIn.FreePort();
    public readonly string SbinFile = Path.GetTempFileName();
    public readonly string BootloaderPort;
    readonly Process _panel;

    public PanelFixture()
    {
        _panel = StandIn.Start("Panel", $"{(int)Typ} {Serial} --port {Port} --http-port {HttpPort} --pass {Pass} --tm {Tm} --rs485 1:{(int)KeypadTyp} --sbin \"{SbinFile}\"",
            out string line); // "listening on ..., bootloader (XMODEM) on /dev/pts/N"
        BootloaderPort = line.Substring(line.LastIndexOf(' ') + 1);
    }

    /// <summary>
    /// The hub (or a panel of another type) as MirevelDeviceManager adds it to the program's device list, which gives it
    /// the link of the connection settings (Program.Config): here the stand-in's TCP port, Drasaren API or bootloader port.
    /// </summary>
    public MirevelDeviceModel Model(MirevelDeviceTyp typ = Typ, string pass = Pass, DeviceConnectTyp link = DeviceConnectTyp.TCP)
    {
        AppConfig config = Program.Config;
        config.ConnectTypStr = link.ToText();
        config.TcpConnect.Address = "127.0.0.1";
        config.TcpConnect.Port = Port.ToString();
        config.DrasarenBaseAddress = "http://127.0.0.1:" + HttpPort;
        config.Rs232Connect.Port = BootloaderPort;
        config.Rs232Connect.Baudrate = "115200";
        MirevelDeviceModel model = new MirevelDeviceManager().Add(typ, Serial, false, false);
        model.LinkPassSet(pass);
        return model;
    }

    /// <summary>The model's connection (GetDeviceConnect), connected as the window connects it.</summary>
    public static MirevelDeviceConnect Connected(MirevelDeviceModel model)
    {
        var device = model.GetDeviceConnect(null);
        Assert.True(device.Connect(model.Typ, model.Serial, null), device.LastError.Message);
        return device;
    }

    public void Dispose()
    {
        _panel.Kill();
        _panel.Dispose();
        File.Delete(SbinFile);
    }
}

/// <summary>The stand-ins' fixtures: the repository's root, a free port, a stand-in (stubs/NAME) started as its own process.</summary>
static class StandIn
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "SolteRex.sln")))
            root = root.Parent;
        return root.FullName;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Starts stubs/NAME as built before the tests (in the tests' configuration); firstLine: what it printed on listening.</summary>
    public static Process Start(string name, string args, out string firstLine)
    {
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name; // .../bin/<Configuration>/net10.0
        var dll = Path.Combine(Root, "stubs", name, "bin", configuration, "net10.0", name + ".dll");
        var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        var process = Process.Start(new ProcessStartInfo(dotnet, $"\"{dll}\" {args}") { RedirectStandardOutput = true });
        firstLine = process.StandardOutput.ReadLine();
        return process;
    }
}

/// <summary>
/// The device exchange of window.writereadbase (RecursiveBaseRW, a full read or write): the model's connection, then the
/// hub's version, on read its RS-485 table (which gives the model its peripherals), the peripherals' versions, and every
/// block of the hub and of each peripheral the window flags, at the peripheral's RS-485 address.
/// </summary>
public class DeviceConnectTests : IClassFixture<PanelFixture>
{
    readonly PanelFixture _panel;

    public DeviceConnectTests(PanelFixture panel) => _panel = panel;

    static string Text(string key) => Application.Current.FindResource(key).ToString();

    /// <summary>UpdateMainVersion's version step: the type confirmed, the blocks told the firmware; a peripheral takes its serial.</summary>
    static void ReadVersion(MirevelDeviceConnect device, MirevelDeviceModel model)
    {
        DeviceBlockBase block = model.Config.BlockVersion;
        Assert.True(device.ReadConfig(model.Addr, ref block), device.LastError.Message);
        DeviceBlockVersion ver = model.Config.BlockVersion;
        Assert.Equal(model.Typ, ver.DeviceTyp);
        foreach (DeviceBlockBase b in model.Config.Blocks)
            b.SetVerDevice(ver.Hi, ver.Lo, ver.Lit, ver.HwRev, ver.SwRev, ver.ProcRev);
        if (model.Addr > 0) model.Serial = ver.Serial;
    }

    /// <summary>
    /// RecursiveBlockOperationSet(Block) for the blocks these types have: a block the firmware lacks, the log (read on a
    /// MARS only), a block without a command for the operation and, on read, the hub's RS-485 table are left out.
    /// </summary>
    static void Flag(MirevelDeviceModel model, bool isRead)
    {
        foreach (MirevelDeviceModel m in model.Devices.Prepend(model))
            foreach (DeviceBlockBase b in m.Config.Blocks)
            {
                bool on = b.IsSupportedByFirmware && (isRead ? b.CmdRead : b.CmdWrite) != MsrvCommandCode.NULL
                    && (b.Typ != DeviceBlockBaseTyp.Log || isRead && b.TypDevice == MirevelDeviceTyp.MARSE)
                    && !(isRead && m == model && b.Typ == DeviceBlockBaseTyp.Rs485);
                b.IsRead = isRead && on;
                b.IsWrite = !isRead && on;
            }
    }

    /// <summary>RecursiveBaseRW in its order: relays and partitions recomputed before a write, the versions (and the
    /// hub's DvnZe block on write), then the flagged blocks of the hub and of each peripheral, Shls and Dvn2 in parts.</summary>
    static void Exchange(MirevelDeviceModel model, MirevelDeviceConnect device, bool isRead)
    {
        if (!isRead) // this hub has relays and a partition block its firmware knows
        {
            model.SetRelays();
            model.RazdelsRefill();
        }
        ReadVersion(device, model);
        if (isRead)
        {
            DeviceBlockBase table = model.Config.BlockRs485;
            Assert.True(device.ReadConfig(0, ref table), device.LastError.Message);
            model.SetDevices();
        }
        Flag(model, isRead);
        if (!isRead && model.Config.BlockDvnZe.IsWrite)
        {
            Assert.True(device.WriteConfig(0, model.Config.BlockDvnZe), device.LastError.Message);
            model.Config.BlockDvnZe.IsWrite = false;
        }
        foreach (MirevelDeviceModel sub in model.Devices)
            ReadVersion(device, sub);

        foreach (MirevelDeviceModel m in model.Devices.Prepend(model))
            foreach (DeviceBlockBase b in m.Config.Blocks.Where(b => b.IsSupportedByFirmware && (isRead ? b.IsRead : b.IsWrite)))
            {
                DeviceBlockBase block = b;
                int parts = block.Typ == DeviceBlockBaseTyp.Shls || block.Typ == DeviceBlockBaseTyp.Dvn2 ? block.GetPartialParts() : 1;
                for (int part = 0; part < parts; part++)
                {
                    bool ok = isRead ? device.ReadConfig(m.Addr, ref block, parts > 1 ? part : -1) : device.WriteConfig(m.Addr, block, parts > 1 ? part : -1);
                    Assert.True(ok, block.Desc + ": " + device.LastError.Message);
                }
            }
    }

    [Fact]
    public void ReadsTheWholeConfigurationOfTheHubAndItsKeypad()
    {
        var model = _panel.Model();
        var device = PanelFixture.Connected(model);
        Exchange(model, device, true);
        Assert.Equal(PanelFixture.Serial, model.Config.BlockVersion.Serial);
        Assert.Equal(PanelFixture.Pass, model.Config.BlockPass.Pass);
        var keypad = Assert.Single(model.Devices);
        Assert.Equal((1, 1, PanelFixture.KeypadTyp, PanelFixture.Serial * 1000 + 1), (keypad.Addr, keypad.Razdel, keypad.Config.BlockVersion.DeviceTyp, keypad.Serial));

        // no peripheral answers on address 2
        DeviceBlockBase version = new DeviceBlockVersion();
        Assert.False(device.ReadConfig(2, ref version));
        Assert.Equal(Text("fromDevice") + " " + MsrvCommand.GetText((MsrvCommandResult)CommandResultType.DevNoAnswer), device.LastError.Message);
        device.Disconnect(false);
    }

    [Fact]
    public void WrittenConfigurationReadsBack()
    {
        var model = _panel.Model();
        var device = PanelFixture.Connected(model);
        Exchange(model, device, true);
        model.Config.BlockStrings.Users[0] = "Охрана";
        model.Config.BlockSms.Phone[0] = "+79001234567";
        Exchange(model, device, false);
        device.Disconnect(false);

        var again = _panel.Model();
        device = PanelFixture.Connected(again);
        Exchange(again, device, true);
        Assert.Equal("Охрана", again.Config.BlockStrings.Users[0]);
        Assert.Equal("+79001234567", again.Config.BlockSms.Phone[0]);
        Assert.Equal(model.Devices.Prepend(model).SelectMany(m => m.Config.Blocks).Select(b => b.ToBuffer()),
            again.Devices.Prepend(again).SelectMany(m => m.Config.Blocks).Select(b => b.ToBuffer()));
        device.Disconnect(false);
    }

    [Fact]
    public void PanelOfAnotherTypeIsRefused()
    {
        var model = _panel.Model(MirevelDeviceTyp.STEMAX_MX810);
        var device = model.GetDeviceConnect(null);
        Assert.False(device.Connect(model.Typ, model.Serial, null));
        Assert.False(device.IsConnected);
        Assert.Equal(Text("wrongType") + " - " + MirevelDevices.GetDesc(MirevelDeviceTyp.STEMAX_MX810) + ", " + Text("connected") + " "
            + MirevelDevices.GetDesc(PanelFixture.Typ), device.LastError.Message);
    }

    [Fact]
    public void WrongLinkPasswordIsRefused()
    {
        var model = _panel.Model(pass: "9999");
        var device = model.GetDeviceConnect(null);
        Assert.False(device.Connect(model.Typ, model.Serial, null));
        Assert.Equal(Text("communicationPassword") + ": " + Text("fromDevice") + " " + MsrvCommand.GetText(MsrvCommandResult.RESULT_ERROR),
            device.LastError.Message);
    }

    [Fact]
    public void DrasarenRouteReadsABlock()
    {
        var model = _panel.Model(link: DeviceConnectTyp.DRASAREN);
        var device = PanelFixture.Connected(model);
        DeviceBlockBase block = model.Config.BlockPass;
        Assert.True(device.ReadConfig(0, ref block), device.LastError.Message);
        Assert.Equal(PanelFixture.Pass, model.Config.BlockPass.Pass);
    }

    /// <summary>
    /// The USB watcher (MirevelDeviceManagerUsbVirtCom) opens a new port with the version read (no link password) and takes
    /// type and serial from it; its callback hands the connection to the device list: found attaches, lost detaches.
    /// </summary>
    [Fact]
    public void PanelFoundOnUsbAttachesToItsModelAndLostDetaches()
    {
        var manager = new MirevelDeviceManager();
        MirevelDeviceModel model = manager.Add(PanelFixture.Typ, PanelFixture.Serial, false, false);
        var device = new MirevelDeviceConnect("127.0.0.1", _panel.Port.ToString(), "11111", MirevelDeviceTyp.Unknow, 0);
        Assert.True(device.UnencryptedVersion(), device.LastError.Message);
        device.UpdateExpectedTypSerialFromVersion();

        Assert.Same(model, manager.UsbDeviceChanged(true, device));
        Assert.Equal((device, MirevelOnline.Usb), (model.AttachedConnectUsb, model.OnlineUsb));
        Assert.Same(model, manager.UsbDeviceChanged(false, device));
        Assert.Equal((null, MirevelOnline.Offline), (model.AttachedConnectUsb, model.OnlineUsb));
    }
}
