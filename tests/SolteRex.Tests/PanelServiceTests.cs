using System.Globalization;
using System.Windows;
using Xunit;

namespace SolteRex.Tests;

/// <summary>
/// The panel's journal (WindowReadJournal), the monitor's refresh cycle (MirevelBkgndIo), the single commands of
/// window.writereadbase (restart, time, guard, outputs), the radio sensor search (window.searchrielta), the Touch Memory
/// key read (Window.SearchTm) and the
/// program write (WindowWriteSbin), against the panel stand-in, through the connections the device model (PanelFixture.Model,
/// as the device list makes it) gives:
/// GetDeviceConnect over TCP, GetDeviceConnectXmodem over RS-232 (the stand-in's pseudo-terminal).
/// </summary>
public class PanelServiceTests : IClassFixture<PanelFixture>
{
    readonly PanelFixture _panel;

    public PanelServiceTests(PanelFixture panel) => _panel = panel;

    /// <summary>
    /// Each call builds a fresh model and opens a connection to it.
    /// </summary>
    MirevelDeviceConnect Connected() => PanelFixture.Connected(_panel.Model());

    MirevelDeviceConnect Xmodem() => _panel.Model(link: DeviceConnectTyp.RS232).GetDeviceConnectXmodem(null);

    static string Text(string key) => Application.Current.FindResource(key).ToString();

    /// <summary>A journal job in the window's worker thread (Russian interface), on the hub's bank 0.</summary>
    Journal JournalJob(Func<Journal, bool> job, int maxEvents = 65535)
    {
        // The connection is opened on the test thread and used by the worker through
        // Journal.Device.
        var device = Connected();
        Journal journal = null;
        bool ok = false;
        var done = new ManualResetEventSlim();
        // The variable is declared before the lambda so the lambda can pass the thread itself to
        // the Journal it creates.
        ModuleThreadBase thread = null;
        thread = new ModuleThreadBase("journal", () =>
        {
            journal = new Journal(0, thread, PanelFixture.Typ) { Device = device, JournalMaxEvents = maxEvents };
            ok = job(journal);
        });
        // The event is set when the worker finishes; the test waits up to 10 seconds for it.
        thread.Finished += (s, e) => done.Set();
        // The culture given here formats the journal's dates and event texts.
        thread.StartThread(new CultureInfo("ru-RU"));
        Assert.True(done.Wait(10000));
        // Checked only after the wait, once the worker has assigned journal and ok; JournalError
        // serves as the failure text.
        Assert.True(ok, journal.JournalError);
        device.Disconnect(false);
        return journal;
    }

    /// <summary>
    /// The typed block that was passed in is returned, not b, so the result is the object ReadDiag
    /// was given.
    /// </summary>
    static T Diag<T>(MirevelDeviceConnect device, T block) where T : MirevelDiagBlockBase
    {
        MirevelDiagBlockBase b = block;
        Assert.True(device.ReadDiag(0, ref b), device.LastError.Message);
        return block;
    }

    [Fact]
    public void ReadsTheJournalThenClearsIt()
    {
        var events = JournalJob(j => j.JournalLoad()).List;
        Assert.True(events.Count >= 4);
        Assert.Equal("31.12.2019 18:02:10", events[0].Time);
        Assert.Equal("Постановка на охрану ключом 1", events[0].Text);
        // The event counter is shown as "1. ".
        Assert.Equal("1. ", events[0].Counter);
        Assert.Equal("Тревога в зоне 3", events[1].Text);

        // Clearing gives an empty list, and the load that follows confirms the journal stays
        // empty.
        Assert.Empty(JournalJob(j => j.JournalClear()).List);
        Assert.Empty(JournalJob(j => j.JournalLoad()).List);
    }

    [Fact]
    public void OneMonitorCycleFillsTheDiagnostics()
    {
        var model = _panel.Model();
        var refreshed = new List<DeviceBaseOperation>();
        // ModelBkIo is set before RefreshCycleStart so the cycle polls this model.
        var io = new MirevelBkgndIo(BkgndIoMode.MonitorTab) { ModelBkIo = model };
        io.CallbackUpdateStatistics += refreshed.Add;
        io.RefreshCycleStart();
        // UpdateInfo stays empty until a cycle has run; the loop polls for up to 10 seconds before
        // the cycle is stopped.
        Assert.True(SpinWait.SpinUntil(() => io.UpdateInfo != "", 10000));
        io.RefreshCycleStop();

        Assert.EndsWith(" - " + Text("ok"), io.UpdateInfo);
        Assert.Contains(DeviceBaseOperation.RefreshShl, refreshed);
        // The cycle writes its readings into the model's own Diag blocks, which are read here
        // after it stops.
        MirevelDeviceDiag diag = model.Diag;
        Assert.Equal(DiagShlState.Break, diag.BlockShls.States[2]);
        Assert.Equal(9100, diag.BlockShls.Resistances[3]);
        Assert.Equal(13800, diag.BlockPower.VoltageMain);
        Assert.Equal("TestNet", diag.BlockModem1.Operator);
        Assert.Equal(235, diag.BlockTemp.Temp);
        Assert.Equal(215, diag.BlockExDs18.Temps[0]);
    }

    [Fact]
    public void SetTimeShowsInTheNextJournalEvent()
    {
        var device = Connected();
        Assert.True(device.SetTime(), device.LastError.Message);
        device.Disconnect(false);

        // With maxEvents 1 the list holds one event only, the one the time command logged.
        var last = JournalJob(j => j.JournalLoad(), 1).List.Single();
        Assert.Equal("Установка времени", last.Text);
        Assert.StartsWith(DateTime.Now.ToString("dd.MM.yyyy"), last.Time); // the panel ran from 01.01.2020 before
    }

    [Fact]
    public void RestartIsLoggedAndSwitchesTheOutputsOff()
    {
        var device = Connected();
        // Relay 3 is switched on first so the outputs read after the restart can show it switched
        // off.
        Assert.True(device.SetRele(3, true), device.LastError.Message);
        Assert.True(device.RemoteRestart(), device.LastError.Message);
        Assert.False(Diag(device, new MirevelDiagBlockOutputs()).IsOn[3]);
        device.Disconnect(false);

        Assert.Equal("Перезапуск по команде", JournalJob(j => j.JournalLoad(), 1).List.Single().Text);
    }

    [Fact]
    public void ArmedAndDisarmedPartitionShowsInThePartitionsState()
    {
        var device = Connected();
        Assert.True(device.SetGuard(2, 1), device.LastError.Message);
        Assert.Equal(1, Diag(device, new MirevelDiagBlockRcd()).GuardStates[2]);
        Assert.True(device.SetGuard(2, 0), device.LastError.Message);
        Assert.Equal(0, Diag(device, new MirevelDiagBlockRcd()).GuardStates[2]);
        device.Disconnect(false);
    }

    [Fact]
    public void PartitionThePanelHasNotIsRefused()
    {
        var device = Connected();
        // The panel has no partition numbered RAZDEL_COUNT and refuses it with RazdelNotPresent.
        Assert.False(device.SetGuard(MirevelDiagBlockRcd.RAZDEL_COUNT, 1));
        Assert.Equal(Text("fromDevice") + " " + MsrvCommand.GetText((MsrvCommandResult)CommandResultType.RazdelNotPresent), device.LastError.Message);
        device.Disconnect(false);
    }

    [Fact]
    public void SwitchedRelayShowsInTheOutputsState()
    {
        var device = Connected();
        Assert.True(device.SetRele(5, true), device.LastError.Message);
        Assert.True(Diag(device, new MirevelDiagBlockOutputs()).IsOn[5]);
        Assert.True(device.SetRele(5, false), device.LastError.Message);
        Assert.False(Diag(device, new MirevelDiagBlockOutputs()).IsOn[5]);
        device.Disconnect(false);
    }

    [Fact]
    public void KeyHeldToTheReaderShowsInTheTouchBlock()
    {
        var model = _panel.Model();
        var device = PanelFixture.Connected(model);
        // Reads into the model's own BlockTouch; IsNewKey and Key are checked after disconnecting.
        var touch = Diag(device, model.Diag.BlockTouch);
        device.Disconnect(false);
        Assert.NotEqual(0, touch.IsNewKey);
        Assert.Equal(PanelFixture.Tm, DallasRomId.KeyToStr(touch.Key.Buffer, 0, 0));
    }

    /// <summary>The window's loop: the panel answers "command executing" while it searches.</summary>
    static T Search<T>(MirevelDeviceConnect device, Func<bool, T> request) where T : class
    {
        T found = null;
        // first is true for the first request only, then false for each poll that follows while
        // the panel is still searching.
        for (bool first = true; found == null; first = false)
        {
            found = request(first);
            if (found == null)
            {
                // Each empty answer must carry the "command executing" text; the loop waits 300 ms
                // before asking again.
                Assert.Contains(Text("devResCmdExe"), device.LastError.Message);
                Thread.Sleep(300);
            }
        }
        return found;
    }

    [Fact]
    public void SearchesRadioSensors()
    {
        var device = Connected();
        // The physical and logical addresses asked for, 5 and 7, come back in the sensor found.
        var rielta = Search(device, first => device.SearchRieltaSensor(0, 5, 7, 60, first));
        Assert.Equal((5, 7), (rielta.AdrPhy, rielta.AdrLog));
        Assert.Equal("Фотон-РК", RieltaSensorsTypes.GetRieltaSensorsByType(rielta.Clver, rielta.Info, rielta.Desc).Title);

        // The same polling loop returns the list of sensors, checked by their serials.
        var livi = Search(device, first => device.LiviSensorGetList(0, first));
        Assert.Equal(new uint[] { 700101, 700102 }, livi.Select(s => s.LSrl));
        device.Disconnect(false);
    }

    /// <summary>
    /// Collects every progress report in order, so Last() is the final one.
    /// </summary>
    sealed class Reports : List<WriteSbinStatus>, IProgress<WriteSbinStatus>
    {
        public void Report(WriteSbinStatus status) => Add(status);
    }

    [Fact]
    public void WritesAProgramByXmodem()
    {
        // With 128-byte XMODEM blocks, 7 full blocks carry 896 bytes and the eighth holds 104
        // bytes plus 24 of padding; the file read back must equal the 1000 bytes.
        var sbin = new byte[1000]; // the last of 8 blocks is padded
        // A fixed seed gives the same program bytes on each run.
        new Random(7).NextBytes(sbin);
        var reports = new Reports();
        var device = Xmodem();
        Assert.True(device.XmodemWrite(0, sbin, reports), device.LastError.Message);
        Assert.Equal(sbin, File.ReadAllBytes(_panel.SbinFile));
        Assert.Equal(100, reports.Last().Progress);
    }

    [Fact]
    public void ProgramForADeviceNotOnTheBusIsCancelled()
    {
        var device = Xmodem();
        Assert.False(device.XmodemWrite(9, new byte[300], null));
        Assert.Equal(_panel.BootloaderPort + ": передача прервана прибором", device.LastError.Message);
    }
}
