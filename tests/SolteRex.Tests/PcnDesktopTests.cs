using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Nodes;
using Xunit;

namespace SolteRex.Tests;

/// <summary>
/// The panel stand-in and the monitoring-station stand-in (stubs/PcnServer, built before the tests, on a free port)
/// whose device list names it: data.json with device 4004 pointed at the panel's port; device 4010 stays on a port
/// no panel listens on.
/// </summary>
public sealed class PcnDesktopFixture : IDisposable
{
    public const uint OfflineSerial = 4010;
    public readonly PanelFixture Panel = new();
    public readonly int ServerPort = StandIn.FreePort();
    readonly Process _server;
    readonly string _data;

    public PcnDesktopFixture()
    {
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(StandIn.Root, "stubs", "PcnServer", "data.json")));
        data["devices"][0]["port"] = Panel.Port;
        _data = Path.Combine(Path.GetTempPath(), $"pcn-data-{Panel.Port}.json");
        File.WriteAllText(_data, data.ToJsonString());
        _server = StandIn.Start("PcnServer", $"--port {ServerPort} --data \"{_data}\"", out _); // "listening on ..."
    }

    public void Dispose()
    {
        _server.Kill();
        _server.Dispose();
        Panel.Dispose();
        File.Delete(_data);
    }
}

/// <summary>The desktop's PCN connection: MirevelDeviceManagerPcn logs in, lists the server's devices and commands them through it.</summary>
public class PcnDesktopTests : IClassFixture<PcnDesktopFixture>, IDisposable
{
    readonly PcnDesktopFixture _stands;
    readonly MirevelDeviceManagerPcn _manager = new();

    public PcnDesktopTests(PcnDesktopFixture stands) => _stands = stands;

    public void Dispose() => _manager.Disconnect();

    PcnConnect Server => new() { Name = "ПЦН", Addr = "127.0.0.1", Port = _stands.ServerPort.ToString(), User = "operator" };

    [Fact]
    public void RefreshListsTheServersDevicesWithTheirState()
    {
        var states = new ConcurrentDictionary<uint, MirevelOnline>();
        _manager.Callback += (sender, online, data, serial) => states[serial] = online;
        Assert.True(_manager.Connect(Server, "1111"), _manager.LastError.Message);

        // as the device tree's "refresh PCN state" does it
        _manager.PcnDevices.Clear();
        states.Clear();
        _manager.IsRefreshPcnState = true;
        _manager.QueryNow();
        Assert.True(SpinWait.SpinUntil(() => !_manager.IsRefreshPcnState, 10000));

        Assert.Equal(new[] { (PanelFixture.Typ, PanelFixture.Serial), (MirevelDeviceTyp.STEMAX_MX810, PcnDesktopFixture.OfflineSerial) },
            _manager.PcnDevices.Select(d => (d.DevTyp, d.Serial)));
        Assert.Equal(MirevelOnline.Online, states[PanelFixture.Serial]);
        Assert.Equal(MirevelOnline.Exist, states[PcnDesktopFixture.OfflineSerial]);
    }

    [Fact]
    public void ReadsADeviceBlockThroughTheServer()
    {
        // the program's handler of the manager's callback gives the device of that serial the shared connection
        var model = new MirevelDeviceModel(PanelFixture.Typ, PanelFixture.Serial) { ConnectTyp = DeviceConnectTyp.PCN };
        _manager.Callback += (sender, online, data, serial) => { if (serial == model.Serial) model.AttachedConnectPcn = (MirevelDeviceConnect)data; };
        Assert.True(_manager.Connect(Server, "1111"), _manager.LastError.Message);

        var device = model.GetDeviceConnect(null);
        Assert.Same(_manager.DeviceConnect, device);
        Assert.True(device.Connect(model.Typ, model.Serial, null), device.LastError.Message);
        DeviceBlockBase block = new DeviceBlockPass();
        Assert.True(device.ReadConfig(0, ref block), device.LastError.Message);
        Assert.Equal(PanelFixture.Pass, ((DeviceBlockPass)block).Pass);
        Monitor.Exit(device.Lock);
    }

    [Fact]
    public void WrongPasswordIsRefusedWithTheServersMessage()
    {
        Assert.False(_manager.Connect(Server, "0000"));
        Assert.False(_manager.IsConnected);
        Assert.Equal("Неверное имя пользователя или пароль", _manager.LastError.Message);
    }
}
