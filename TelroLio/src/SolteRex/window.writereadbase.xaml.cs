/*
 * Runs one device operation (configuration read or write, restart, factory reset, relay control,
 * status refresh and similar) on a worker thread while a modal progress window shows it. A
 * ModuleThreadBase runs ExecuteThread, which picks a branch by the operation type. Progress
 * reaches the UI only through ExecuteThreadStatusUpdate, and OnThreadCallback turns each
 * DeviceBaseStatus into a log entry, the status text and the progress bar. Full reads and writes
 * follow a fixed order: UpdateMainVersion checks the device, RecursiveBlockOperationSet marks
 * blocks, RecursiveBlockCounter sizes the progress, and RecursiveBlockProcessor does the I/O. The
 * worker reuses one connection in _device and holds the model lock from ModelLockTry until
 * ModelUnlock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SolteRex
{
    /// <summary>
    /// Логика взаимодействия для WindowWriteReadBase.xaml
    /// </summary>
    public partial class WindowWriteReadBase : Window
    {
        // -------------------------------------------------------------------------
        // Members

        private DeviceBaseOperation _oper = DeviceBaseOperation.NULL;
        /// <summary>
        /// Worker that runs ExecuteThread. Its IsRun and IsStop flags are polled between device
        /// calls, so cancellation only takes effect at those checks.
        /// </summary>
        private ModuleThreadBase _thread = null;
        /// <summary>
        /// Connection shared by every stage of a run. Each stage passes the current value back into
        /// GetDeviceConnect, so one link is reused across stages and retries, and it is
        /// disconnected once at the end of ExecuteThread.
        /// </summary>
        private MirevelDeviceConnect _device = null;
        /// <summary>
        /// Device tree being read or written. Sub-devices sit in its Devices list, and its blocks
        /// carry the IsRead, IsWrite and IsDirty flags that drive the work.
        /// </summary>
        private MirevelDeviceModel _model = null;
        /// <summary>
        /// Overall success flag. ExecuteThread sets it to true first and any failed step clears it.
        /// Later stages test it before they start, and the final status, the auto-close and the
        /// Factory warning all depend on it.
        /// </summary>
        private bool _allComplete = false;
        /// <summary>
        /// Denominator for block progress. It counts the blocks marked for the current direction
        /// plus one extra, so it is at least 1 and a value of exactly 1 means nothing is marked.
        /// </summary>
        private int _totalBlocksCount = 0;
        /// <summary>
        /// Running count of blocks handled so far, shared by all recursion levels of
        /// RecursiveBlockProcessor. Callers reset it to 0 before each pass.
        /// </summary>
        private int _totalBlocksIndex = 0;
        /// <summary>
        /// Consecutive connection failures across blocks. It is raised when no link is available or
        /// the connect attempt fails, and reset to 0 whenever a connect succeeds.
        /// RecursiveBlockProcessor stops a pass once it reaches DeviceIOAttempts.
        /// </summary>
        private int _tryCountConnect = 0;
        /// <summary>
        /// Log of status entries shown in the list view. A progress code of -1 writes its message
        /// into the Result of the last entry here instead of adding a new one.
        /// </summary>
        private ObservableCollection<DeviceBaseStatus> _execEventsColl = new ObservableCollection<DeviceBaseStatus>();
        /// <summary>
        /// Battery hour counter. AkbHoursGet fills it by reference and AkbHoursSet sends its
        /// current value.
        /// </summary>
        private int _akbHours = 0;
        /// <summary>
        /// Both analog values are filled by reference during ReadSibAnalogIn or ReadSibAnalogIn2,
        /// and only the first is written by the second of these.
        /// </summary>
        private float _sibAnalogInValue = 0;
        private float _sibAnalogInValueReal = 0;

        /// <summary>
        /// Bound list source for the event log. It is cleared on each StartThread.
        /// </summary>
        public ObservableCollection<DeviceBaseStatus> ExecEventsColl { get { return this._execEventsColl; } }

        // -------------------------------------------------------------------------
        // Properties WPF

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(WindowWriteReadBase), new PropertyMetadata(""));
        /// <summary>
        /// Text of the most recent step. Set from OnThreadCallback for every code except -1.
        /// </summary>
        public string Status
        {
            get { return (string)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// Percent shown by the progress bar. The -2 code resets it to 0, and the final success
        /// status sets it to 100.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(WindowWriteReadBase), new PropertyMetadata(0.0));
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// Result text of the latest finished step, taken from each -1 status.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(string), typeof(WindowWriteReadBase), new PropertyMetadata(""));
        public string Result
        {
            get { return (string)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        // -------------------------------------------------------------------------
        // Properties

        public bool AllComplete { get { return this._allComplete; } }

        /// <summary>
        /// Gives out the worker only while it is running, otherwise null, so callers must check for
        /// null.
        /// </summary>
        public ModuleThreadBase ThreadBase { get { if (this._thread.IsRun) return this._thread; else return null; } }

        /// <summary>
        /// Set once a link password block write has been sent, even if the write then failed. It
        /// stays false when neither password block exists.
        /// </summary>
        public bool IsLinkPassWriteAttempted { get; set; }
        /// <summary>
        /// Output index used by the three relay operations.
        /// </summary>
        public int RelayIndexGlobal { get; set; }
        /// <summary>
        /// Eight-byte buffer that KeysSecretWriteFinalize sends as the secret. The constructor
        /// allocates it filled with zeros.
        /// </summary>
        public byte[] KeysSecret8Bytes { get; set; }
        /// <summary>
        /// Power value passed to DiagKtsVibroTest. The constructor default is 50.
        /// </summary>
        public uint KtsVibroPower { get; set; }
        /// <summary>
        /// Group index for ReadSibAnalogIn2. SibAnalogIn is the input index for both analog read
        /// operations.
        /// </summary>
        public int SibAnalogInGroup { get; set; }
        public int SibAnalogIn { get; set; }
        /// <summary>
        /// Callers set this before AkbHoursSet and read it after AkbHoursGet. The get operation
        /// writes the backing field directly, not through this setter.
        /// </summary>
        public int AkbHours 
        { 
            get { return _akbHours; } 
            set 
            { 
                _akbHours = value; 
            } 
        }
        public float SibAnalogInValue { get { return _sibAnalogInValue; } }
        public float SibAnalogInValueReal { get { return _sibAnalogInValueReal; } }
        /// <summary>
        /// Partition index passed to SetGuard by GuardOn and GuardOff.
        /// </summary>
        public int RazdelIndex { get; set; }
        /// <summary>
        /// Set when a serial block write has been sent. It stays false when BlockSn is null.
        /// </summary>
        public bool IsSerialNumberWriteAttempted { get; set; }

        /// <summary>
        /// Operation performed by ExecuteThread and used to pick the window title. Changing it
        /// after Window_Loaded only affects a later StartThread.
        /// </summary>
        public DeviceBaseOperation Oper
        {
            get { return this._oper; }
            set { this._oper = value; }
        }

        public MirevelDeviceModel Model
        {
            get { return this._model; }
            set { this._model = value; }
        }

        /// <summary>
        /// Scope of a full read or write: -1 means every partition or every device. A positive
        /// value limits the work to that partition or that sub-device address. Both values take
        /// part in deciding whether UpdateMainVersion restricts itself to models with marked
        /// blocks.
        /// </summary>
        public int RWBaseRazdel { get; set; }
        public int RWBasePkp { get; set; }
        /// <summary>
        /// When true, the single-command branch makes exactly one attempt and ignores
        /// DeviceIOAttempts.
        /// </summary>
        public bool IsOneTryOnRefresh { get; set; }
        /// <summary>
        /// Sub-device address used by most single-command operations. 0 addresses the main device.
        /// </summary>
        public int Rs485Adr { get; set; }
        /// <summary>
        /// When true, a GSM link is left open at the end of ExecuteThread. StopThread reads it when
        /// the user cancels.
        /// </summary>
        public bool IsNotDisconnectModemOnFinish { get; set; }
        /// <summary>
        /// Smart mode: a write sends only blocks whose IsDirty is set. If nothing is dirty,
        /// RecursiveBaseRW asks whether to write everything.
        /// </summary>
        public bool IsSmartIO { get; set; }
        /// <summary>
        /// Suppresses the restart warning and the smart-write question. With the question
        /// suppressed its answer counts as No.
        /// </summary>
        public bool IsInvisible { get; set; }
        /// <summary>
        /// Skips the configurator type check that UpdateMainVersion performs for Cobra4.
        /// </summary>
        public bool ResetByAnyTypeOfConfigurator { get; set; }

        // -------------------------------------------------------------------------
        // Constructor

        public WindowWriteReadBase(DeviceBaseOperation oper, MirevelDeviceModel model)
        {
            IsInvisible = false;

            // The thread object and its handlers exist before InitializeComponent, so nothing can
            // start the worker before the Finished and Callback handlers are in place.
            this._thread = new ModuleThreadBase("SolteRex.WriteReadBase", ExecuteThread);
            this._thread.Finished += OnThreadFinished;
            this._thread.Callback += OnThreadCallback;

            // Binding to this window through DataContext lets the XAML read Status, Progress,
            // Result and ExecEventsColl directly.
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            DataContext = this;

            this._oper = oper;
            this._model = model;
            this._device = null;
            this._allComplete = false;
            this.IsOneTryOnRefresh = false;
            this.IsNotDisconnectModemOnFinish = false;

            this._totalBlocksCount = 0;
            this._totalBlocksIndex = 0;
            this.RelayIndexGlobal = 0;
            this.RazdelIndex = 0;
            this.KeysSecret8Bytes = new byte[8];
            this.KtsVibroPower = 50;
            this._tryCountConnect = 0;
            this.IsLinkPassWriteAttempted = false;
            this.IsSerialNumberWriteAttempted = false;
            // Defaults are assigned before the stored preferences are loaded, so Load can replace
            // them. Fields assigned after this call ignore whatever Load set.
            Program.Config.PrefWriteReadBase.Load(this);

            // These are reset after Load on every construction. Callers set them afterwards,
            // before the window is shown, because Window_Loaded starts the worker.
            this.RWBaseRazdel = -1;
            this.RWBasePkp = -1;
            this.Rs485Adr = 0;
            this.IsSmartIO = false;
            this.ResetByAnyTypeOfConfigurator = false;
        }

        // -------------------------------------------------------------------------
        // Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Picks the title from the operation. Most titles are resource lookups, a few are
            // fixed Russian strings, and any operation without a branch gets a generic title.
            if (this._oper == DeviceBaseOperation.Read)
            {
                Title = Application.Current.FindResource("readDeviceConfiguration").ToString();
            }
            else if (this._oper == DeviceBaseOperation.Write)
            {
                Title = Application.Current.FindResource("writeDeviceConfiguration").ToString();
            }
            else if (this._oper == DeviceBaseOperation.Restart)
            {
                Title = Application.Current.FindResource("hubReboot").ToString();
            }
            else if (this._oper == DeviceBaseOperation.Factory)
            {
                Title = Application.Current.FindResource("resetToFactorySettingsTitle").ToString();
            }
            else if (this._oper == DeviceBaseOperation.WriteLinkPass)
            {
                Title = Application.Current.FindResource("writePasswordForCommunication").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RelayActivate)
            {
                Title = Application.Current.FindResource("outAct").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RelayDeactivate)
            {
                Title = Application.Current.FindResource("outDeact").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RelayPulse)
            {
                Title = Application.Current.FindResource("outPulse").ToString();
            }
            else if (this._oper == DeviceBaseOperation.KeysSecretWriteStart)
            {
                Title = Application.Current.FindResource("secrPrep").ToString();
            }
            else if (this._oper == DeviceBaseOperation.KeysSecretWriteFinalize)
            {
                Title = Application.Current.FindResource("secrWr").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshSensors)
            {
                Title = Application.Current.FindResource("updatingTheStatusOfRadioSensors").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshZe)
            {
                Title = Application.Current.FindResource("updatingTheStatusOfZe").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshEth)
            {
                Title = Application.Current.FindResource("updatingTheStatusOfEth").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshWiFi)
            {
                Title = Application.Current.FindResource("updatingTheStatusOfWiFi").ToString();
            }
            else if (this._oper == DeviceBaseOperation.WriteRs485)
            {
                Title = Application.Current.FindResource("interfaceConfigurationEntry").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshVersion)
            {
                Title = Application.Current.FindResource("queryTypVer").ToString();
            }
            else if (this._oper == DeviceBaseOperation.WriteRele)
            {
                Title = Application.Current.FindResource("controlGroupEntry").ToString();
            }
            else if (this._oper == DeviceBaseOperation.Command)
            {
                Title = Application.Current.FindResource("commandExecution").ToString();
            }
            else if (this._oper == DeviceBaseOperation.KtsVibroTest)
            {
                Title = Application.Current.FindResource("testVibro").ToString();
            }
            else if (this._oper == DeviceBaseOperation.WriteLogConfig)
            {
                Title = Application.Current.FindResource("writeConfigurationServiceLog").ToString();
            }
            else if (this._oper == DeviceBaseOperation.ReadSibAnalogIn)
            {
                // Fixed Russian text, so this title is not localized like the resource-based ones.
                Title = "Чтение аналогового входа";
            }
            else if (this._oper == DeviceBaseOperation.GuardOn)
            {
                Title = "Постановка на охрану";
            }
            else if (this._oper == DeviceBaseOperation.GuardOff)
            {
                Title = "Снятие с охраны";
            }
            else if (this._oper == DeviceBaseOperation.WriteSn)
            {
                Title = Application.Current.FindResource("writeSN").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshNets)
            {
                Title = Application.Current.FindResource("queryNet").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshBalance)
            {
                Title = Application.Current.FindResource("querySimBalance").ToString();
            }
            else if (this._oper == DeviceBaseOperation.RefreshStiSrv)
            {
                Title = "Обновление соединения с сервером";
            }
            else if (this._oper == DeviceBaseOperation.RefreshNavi)
            {
                Title = "Обновление GPS/ГЛОНАСС";
            }
            else if (this._oper == DeviceBaseOperation.RefreshRcd)
            {
                Title = "Обновление состояния охраны";
            }
            else if (this._oper == DeviceBaseOperation.RefreshTamper)
            {
                Title = "Обновление состояния тампера";
            }
            else if (this._oper == DeviceBaseOperation.RefreshShl)
            {
                Title = "Обновление состояния шлейфов";
            }
            else if (this._oper == DeviceBaseOperation.RefreshPower)
            {
                Title = "Обновление состояния источников питания";
            }
            else if (this._oper == DeviceBaseOperation.RefreshTemp)
            {
                Title = "Обновление состояния внутреннего термодатчика";
            }
            else if (this._oper == DeviceBaseOperation.RefreshExDs18)
            {
                Title = "Обновление состояния внешних термодатчиков";
            }
            else if (this._oper == DeviceBaseOperation.RefreshIns)
            {
                Title = "Обновление состояния входов";
            }
            else if (this._oper == DeviceBaseOperation.RefreshOuts)
            {
                Title = "Обновление состояния выходов";
            }
            else if (this._oper == DeviceBaseOperation.RefreshLls)
            {
                Title = "Обновление состояния датчиков уровня топлива";
            }
            else if (this._oper == DeviceBaseOperation.RefreshBluetooth)
            {
                Title = "Обновление состояния Bluetooth";
            }
            else if (this._oper == DeviceBaseOperation.RefreshCan)
            {
                Title = "Обновление состояния CAN - шины";
            }
            else if (this._oper == DeviceBaseOperation.RefreshCanlog)
            {
                Title = "Обновление состояния CAN-LOG";
            }
            else if (this._oper == DeviceBaseOperation.ReadSibAnalogIn2)
            {
                Title = "Чтение входа";
            }
            else if (this._oper == DeviceBaseOperation.ReadTelemExDiag)
            {
                Title = "Чтение датчиков температуры";
            }
            else if (this._oper == DeviceBaseOperation.AkbHoursGet)
            {
                Title = "Чтение счетчика работы АКБ";
            }
            else if (this._oper == DeviceBaseOperation.AkbHoursSet)
            {
                Title = "Сброс счетчика работы АКБ";
            }
            else if (this._oper == DeviceBaseOperation.SyncTime)
            {
                Title = Application.Current.FindResource("setTimeInHub").ToString();
            }
            else
            {
                // Fallback for operations without their own branch, such as NULL.
                Title = "Обращение к устройству";
            }

            ((INotifyCollectionChanged)this.PART_listView.Items).CollectionChanged += ListBox_CollectionChanged;

            // The list view subscription above keeps the newest entry visible. The expander state
            // is shared through Program.Config, so it persists across windows.
            this.PART_expander.IsExpanded = Program.Config.IsWriteReadBaseExpanded;

            // The worker starts as soon as the window loads, so every parameter property must
            // already be set.
            StartThread();
        }

        /// <summary>
        /// Stops the worker before the preferences are saved, so a cancelled run still releases its
        /// connection through StopThread.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            StopThread();
            Program.Config.PrefWriteReadBase.Save(this);
        }

        private void ListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Scrolling is deferred at Loaded priority so it runs after WPF has generated and laid
            // out the new item. Scrolling inside the change notification would target an item that
            // has no container yet.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (this.PART_listView.Items.Count > 0)
                {
                    this.PART_listView.ScrollIntoView(this.PART_listView.Items[this.PART_listView.Items.Count - 1]);
                }
            }));
        }

        /// <summary>
        /// Runs when the worker ends, whether it finished, failed or was stopped. The cancel button
        /// turns back into a close button.
        /// </summary>
        private void OnThreadFinished(object sender, object data)
        {
            this.PART_buttonClose.Content = Application.Current.FindResource("close").ToString();

            // The window closes by itself only after a fully successful run with details
            // collapsed, so failures and expanded logs stay visible to the user.
            if (this._allComplete)
            {
                if (!Program.Config.IsWriteReadBaseExpanded) Close();
            }
        }

        /// <summary>
        /// Starts one run. Callers may use it again to repeat the operation after the previous run
        /// has stopped.
        /// </summary>
        public void StartThread()
        {
            // Ignored unless the worker is fully stopped, which prevents two runs sharing _device
            // and the model.
            if (!this._thread.IsStop) return;

            this._execEventsColl.Clear();
            // Passes the UI culture to the worker so that resource strings looked up there match
            // the UI language.
            this._thread.StartThread(Thread.CurrentThread.CurrentUICulture);
            
            this.PART_buttonClose.Content = Application.Current.FindResource("cancel").ToString();
        }

        /// <summary>
        /// Stops the worker and, only if it was running, may disconnect.
        /// </summary>
        public void StopThread()
        {
            bool wasRun = this._thread.IsRun;
            if (wasRun) this._thread.StopThread();

            // Disconnects on cancel only when the keep-open flag is set, the link is GSM and the
            // link is still connected. Other links are left as they are.
            if (wasRun && this._device != null && this.IsNotDisconnectModemOnFinish && this._device.ConnectTyp == DeviceConnectTyp.GSM && this._device.ConnectTyp != DeviceConnectTyp.TCP && this._device.IsConnected)
                this._device.Disconnect(false);
        }

        /// <summary>
        /// The same button cancels a running job or closes the window. After a cancel the user
        /// needs a second click to close.
        /// </summary>
        private void PART_buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (this._thread.IsRun)
            {
                StopThread();
                this.PART_buttonClose.Content = Application.Current.FindResource("close").ToString();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Records the expanded state and lets the window height grow with the details list, then
        /// shows the latest log entry.
        /// </summary>
        private void PART_expander_Expanded(object sender, RoutedEventArgs e)
        {
            Program.Config.IsWriteReadBaseExpanded = true;
            // Re-enabling height sizing makes the window follow the expander instead of keeping a
            // height set earlier.
            SizeToContent = SizeToContent.Height;
            this.PART_expander.Header = Application.Current.FindResource("lessInformation").ToString();

            if (this.PART_listView.Items.Count > 0)
            {
                this.PART_listView.ScrollIntoView(this.PART_listView.Items[this.PART_listView.Items.Count - 1]);
            }
        }

        /// <summary>
        /// The same as Expanded but shrinks the window. The null-conditional means a missing
        /// resource leaves the header null instead of throwing.
        /// </summary>
        private void PART_expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Program.Config.IsWriteReadBaseExpanded = false;
            SizeToContent = SizeToContent.Height;
            this.PART_expander.Header = Application.Current.FindResource("more")?.ToString();
        }

        // -------------------------------------------------------------------------
        // Threads

        private void OnThreadCallback(object sender, object data)
        {
            // Maps the progress code of each worker status to the UI. It sets WPF elements and
            // dependency properties, which WPF allows only on the thread that owns the window.
            DeviceBaseStatus de = (DeviceBaseStatus)data;
            // -1 is the outcome of the step just logged. It is stored on the last entry and in
            // Result, and it adds no new line.
            if (de.Progress == -1)
            {
                if (this._execEventsColl.Count > 0) this._execEventsColl[this._execEventsColl.Count - 1].Result = de.Message;
                this.PART_progressBar.IsIndeterminate = false;
                this.Result = de.Message;
            }
            else if (de.Progress == -2)
            {
                // -2 adds an entry and resets the bar to 0. ExecuteThread uses it for the
                // completed-with-errors summary.
                this._execEventsColl.Add(de);
                this.PART_progressBar.IsIndeterminate = false;
                this.Status = de.Message;
                this.Progress = 0;
            }
            else if (de.Progress == 0)
            {
                // 0 starts a step of unknown length, so the bar switches to indeterminate.
                this._execEventsColl.Add(de);
                this.PART_progressBar.IsIndeterminate = true;
                this.Status = de.Message;
                this.Progress = de.Progress;
            }
            else
            {
                // Any other value is a percentage, for example 37 from block progress or 100 from
                // the final ready status.
                this._execEventsColl.Add(de);
                this.PART_progressBar.IsIndeterminate = false;
                this.Status = de.Message;
                this.Progress = de.Progress;
            }
        }

        /// <summary>
        /// Body of the worker thread. It takes the model lock, runs the branch for _oper, posts the
        /// final status, then disconnects and releases the connection and the model lock.
        /// </summary>
        private void ExecuteThread()
        {
            // Starts optimistic. Each branch clears the flag on failure, and the end of the method
            // reports according to it.
            this._allComplete = true;

            // When another exchange holds the model, the run stops here with a -1 message.
            // Returning early also skips the final ready or error status and the unlock, since the
            // lock was never taken.
            if (!this._model.ModelLockTry())
            {
                ExecuteThreadStatusUpdate(-1, Application.Current.FindResource("dataExInProgr").ToString());
                this._allComplete = false;
                return;
            }

            // Full configuration read or write, with device probing, block marking and block I/O
            // all inside RecursiveBaseRW.
            if (this._oper == DeviceBaseOperation.Read || this._oper == DeviceBaseOperation.Write)
            {
                RecursiveBaseRW(this._oper == DeviceBaseOperation.Read);
            }
            else if (this._oper == DeviceBaseOperation.WriteRs485)
            {
                // The version check comes first. The block pass runs only if the check succeeded,
                // and a failed check leaves _allComplete false.
                if (this._allComplete) this._allComplete = UpdateMainVersion(_model, false, false);
                if (this._allComplete)
                {
                    this._totalBlocksCount = 0;

                    bool isRead = false;

                    // Marks only the RS-485 interface blocks for writing, which limits the pass to
                    // those blocks.
                    RecursiveBlockOperationWriteRs485();

                    // The counter adds to the value reset above, plus one extra. For example,
                    // three RS-485 blocks give a total of 4.
                    RecursiveBlockCounter(isRead);

                    this._totalBlocksIndex = 0;
                    // The pass starts at the top model and visits nested sub-devices recursively.
                    RecursiveBlockProcessor(this._model, isRead);
                }
            }
            else if (this._oper == DeviceBaseOperation.RefreshVersion)
            {
                // Only probes the device. UpdateMainVersion adopts the type the device reports
                // because _oper is RefreshVersion.
                if (this._allComplete) this._allComplete = UpdateMainVersion(_model, false, false);
                if (this._allComplete)
                {
                    this._totalBlocksCount = 0;
                }
            }
            else if (this._oper == DeviceBaseOperation.WriteRele)
            {
                if (this._allComplete) this._allComplete = UpdateMainVersion(_model, false, false);
                if (this._allComplete)
                {
                    this._totalBlocksCount = 0;

                    bool isRead = false;

                    RecursiveBlockOperationWriteRele();

                    RecursiveBlockCounter(isRead);

                    this._totalBlocksIndex = 0;
                    RecursiveBlockProcessor(this._model, isRead);
                }
            }
            else if (this._oper == DeviceBaseOperation.Command)
            {
                // isUseBlockAssigned is true here, so version probing only touches models that
                // already have blocks marked. Block flags are not reset, so the caller's marks
                // decide the work.
                if (this._allComplete) this._allComplete = UpdateMainVersion(_model, false, true);
                if (this._allComplete)
                {
                    this._totalBlocksCount = 0;
                    bool isRead = false;
                    RecursiveBlockCounter(isRead);

                    // A count of 1 is only the extra unit, so the write pass runs only when at
                    // least one block is marked for writing.
                    if (this._totalBlocksCount > 1)
                    {
                        this._totalBlocksIndex = 0;
                        RecursiveBlockProcessor(this._model, isRead);
                    }

                    // A second pass reads whatever blocks are marked for reading, using a fresh
                    // count.
                    this._totalBlocksCount = 0;
                    isRead = true;
                    RecursiveBlockCounter(isRead);

                    if (this._totalBlocksCount > 1)
                    {
                        this._totalBlocksIndex = 0;
                        RecursiveBlockProcessor(this._model, isRead);
                    }
                }
            }
            else if (this._oper == DeviceBaseOperation.Restart || this._oper == DeviceBaseOperation.WriteLinkPass
                || this._oper == DeviceBaseOperation.RelayActivate || this._oper == DeviceBaseOperation.RelayDeactivate || this._oper == DeviceBaseOperation.RelayPulse
                || this._oper == DeviceBaseOperation.KeysSecretWriteStart || this._oper == DeviceBaseOperation.KeysSecretWriteFinalize
                || this._oper == DeviceBaseOperation.RefreshSensors || this._oper == DeviceBaseOperation.RefreshZe || this._oper == DeviceBaseOperation.RefreshEth || this._oper == DeviceBaseOperation.RefreshWiFi
                || this._oper == DeviceBaseOperation.KtsVibroTest || this._oper == DeviceBaseOperation.WriteLogConfig || this._oper == DeviceBaseOperation.ReadSibAnalogIn
                || this._oper == DeviceBaseOperation.GuardOn || this._oper == DeviceBaseOperation.GuardOff || this._oper == DeviceBaseOperation.WriteSn || this._oper == DeviceBaseOperation.RefreshNets || this._oper == DeviceBaseOperation.RefreshBalance
                || this._oper == DeviceBaseOperation.RefreshStiSrv || this._oper == DeviceBaseOperation.RefreshNavi || this._oper == DeviceBaseOperation.RefreshRcd || this._oper == DeviceBaseOperation.RefreshTamper
                || this._oper == DeviceBaseOperation.RefreshShl || this._oper == DeviceBaseOperation.RefreshPower || this._oper == DeviceBaseOperation.RefreshTemp || this._oper == DeviceBaseOperation.RefreshExDs18
                || this._oper == DeviceBaseOperation.RefreshIns || this._oper == DeviceBaseOperation.RefreshOuts || this._oper == DeviceBaseOperation.RefreshLls
                || this._oper == DeviceBaseOperation.RefreshBluetooth || this._oper == DeviceBaseOperation.RefreshCan || this._oper == DeviceBaseOperation.RefreshCanlog
                || this._oper == DeviceBaseOperation.ReadSibAnalogIn2 || this._oper == DeviceBaseOperation.ReadTelemExDiag
                || this._oper == DeviceBaseOperation.AkbHoursGet || this._oper == DeviceBaseOperation.AkbHoursSet
                || this._oper == DeviceBaseOperation.SyncTime)
            {
                // For SIB and SibOpto, these eight operations are skipped entirely: no attempt is
                // made and _allComplete stays true.
                bool sibFlag = false;
                if (this._model.Typ == MirevelDeviceTyp.SIB || this._model.Typ == MirevelDeviceTyp.SibOpto)
                {
                    if (this._oper == DeviceBaseOperation.WriteLogConfig || this._oper == DeviceBaseOperation.SyncTime 
                        || this._oper == DeviceBaseOperation.WriteSn || this._oper == DeviceBaseOperation.GuardOn || this._oper == DeviceBaseOperation.GuardOff
                        || this._oper == DeviceBaseOperation.WriteLinkPass || this._oper == DeviceBaseOperation.KeysSecretWriteStart || this._oper == DeviceBaseOperation.KeysSecretWriteFinalize)
                    {
                        sibFlag = true;
                    }
                }

                // Retry loop for single commands. A success breaks out, and every other path waits
                // and tries again until the attempt limit or a cancel.
                if (!sibFlag)
                {
                    for (int tries = 0; ; tries++)
                    {
                        string message = "";
                        this._allComplete = true;
                        // In single-try mode, the second pass (tries == 1) ends the loop as a
                        // failure.
                        if (this.IsOneTryOnRefresh)
                        {
                            if (tries >= 1)
                            {
                                this._allComplete = false;
                                break;
                            }
                        }
                        else
                        {
                            // A DeviceIOAttempts of -1 means unlimited retries. With 3, tries 0, 1
                            // and 2 run and the loop ends when tries reaches 3.
                            if (tries >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                            {
                                this._allComplete = false;
                                break;
                            }
                        }

                        // A stop request is seen here, between attempts, and not during a device
                        // call.
                        if (!this._thread.IsRun)
                        {
                            ExecuteThreadStatusUpdate(-1, Application.Current.FindResource("operInterrupted").ToString());
                            this._allComplete = false;
                            break;
                        }

                        // Passing the previous connection in lets the model return the same link
                        // while it still fits.
                        this._device = this._model.GetDeviceConnect(this._device);

                        // With no link available, the reason is logged and the loop waits 500 ms.
                        // The retry message below is not printed on this path.
                        if (this._device == null)
                        {
                            ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                            ExecuteThreadStatusUpdate(-1, this._model.GetDeviceConnectNullReason());
                            Thread.Sleep(500);
                        }
                        else
                        {
                            // Connect gets the thread's interrupt event so that a cancel can break
                            // off a pending connection attempt.
                            if (!this._device.IsConnected)
                            {
                                ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                                this._device.Connect(this._model.Typ, this._model.Serial, this._thread.EventInterruptThread);
                            }

                            if (this._device.IsConnected)
                            {
                                // isOk stays false for branches that find nothing to do, such as a
                                // missing sub-model or password block, so those end on the failure
                                // path.
                                bool isOk = false;
                                string passLinkTmp = "";

                                if (this._oper == DeviceBaseOperation.Restart)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("rebootInProgress").ToString() + "...");
                                    isOk = this._device.RemoteRestart();
                                }
                                else if (this._oper == DeviceBaseOperation.WriteLinkPass)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("writePasswordForCommunication").ToString() + "...");

                                    // The current link password is kept so it can be put back in
                                    // the model if the write fails.
                                    passLinkTmp = this._model.LinkPassGet();

                                    // The new password goes into whichever password block the
                                    // model has, checking BlockPass first. The last WriteConfig
                                    // argument is -1, as in other whole-block writes.
                                    if (this._model.Config.BlockPass != null)
                                    {
                                        this._model.Config.BlockPass.Pass = this._model.LinkPassNew;
                                        isOk = this._device.WriteConfig(0, this._model.Config.BlockPass, -1);
                                        IsLinkPassWriteAttempted = true;
                                    }
                                    else if (this._model.Config.BlockPassMars != null)
                                    {
                                        this._model.Config.BlockPassMars.Pass = this._model.LinkPassNew;
                                        isOk = this._device.WriteConfig(0, this._model.Config.BlockPassMars, -1);
                                        IsLinkPassWriteAttempted = true;
                                    }
                                }
                                else if (this._oper == DeviceBaseOperation.RelayActivate)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("outAct").ToString() + "...");
                                    isOk = this._device.SetRele(RelayIndexGlobal, true);
                                }
                                else if (this._oper == DeviceBaseOperation.RelayDeactivate)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("outDeact").ToString() + "...");
                                    isOk = this._device.SetRele(RelayIndexGlobal, false);
                                }
                                else if (this._oper == DeviceBaseOperation.RelayPulse)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("outPulse").ToString() + "...");
                                    // Pulse means on, wait one second, then off. The off command
                                    // is sent only if the on command succeeded.
                                    isOk = this._device.SetRele(RelayIndexGlobal, true);
                                    if (isOk)
                                    {
                                        Thread.Sleep(1000);
                                        isOk = this._device.SetRele(RelayIndexGlobal, false);
                                    }
                                }
                                else if (this._oper == DeviceBaseOperation.KeysSecretWriteStart)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("secrPrep").ToString() + "...");
                                    // Stage 1 of the secret key write sends no data. Finalize
                                    // sends the eight-byte buffer as stage 2.
                                    isOk = this._device.KeysSecretWrite(0, 1, null);
                                }
                                else if (this._oper == DeviceBaseOperation.KeysSecretWriteFinalize)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("secrWr").ToString() + "...");

                                    // Inner retry for the finalize stage, every 300 ms. It ends on
                                    // success, on cancel, or when the error is not the one this
                                    // check matches.
                                    for (int tries0 = 0; ; tries0++)
                                    {
                                        if (!this._thread.IsRun) break;

                                        isOk = this._device.KeysSecretWrite(0, 2, this.KeysSecret8Bytes);
                                        if (isOk) break;
                                        // Continues only while the last error text contains the
                                        // localized devResCmdExe text. Any other error ends the
                                        // inner loop with isOk false.
                                        if(!this._device.LastError.Message.Contains(Application.Current.FindResource("devResCmdExe").ToString())) break;
                                        if (this._thread.WaitEvent(300) == ThreadWaitResult.Cancel) break;
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshSensors)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("updatingTheStatusOfRadioSensors")?.ToString() + "...");

                                    // Rs485Adr picks the sub-device whose radio diagnostics are
                                    // read. If no model has that address, nothing is read and the
                                    // attempt counts as failed.
                                    MirevelDeviceModel sdm = this._model.GetModelByAddr(this.Rs485Adr);
                                    if (sdm != null)
                                    {
                                        MirevelDiagBlockBase tmpDiag = sdm.Diag.BlockRielta;
                                        // MSK-77 diagnostics come in parts. The loop reads part by
                                        // part and stops at the first failed part.
                                        if (sdm.Typ == MirevelDeviceTyp.MSK7701 || sdm.Typ == MirevelDeviceTyp.MSK7702)
                                        {
                                            for (int partIdx = 0; partIdx < tmpDiag.DiagGetPartialParts(); partIdx++)
                                            {
                                                isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag, partIdx);
                                                if (!isOk) break;
                                            }
                                        }
                                        else
                                        {
                                            // Other devices read the first diagnostic block, then
                                            // blocks 2, 3 and 4 in order. Each follow-up runs only
                                            // if it exists and the previous read succeeded.
                                            isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                            if(isOk && sdm.Diag.BlockRielta2 != null)
                                            {
                                                // For MicroSiren the second block is read only when
                                                // the loop block reports Is2Supported.
                                                if (sdm.Typ != MirevelDeviceTyp.MicroSiren || sdm.Config.BlockShlsRemote.Is2Supported)
                                                {
                                                    tmpDiag = sdm.Diag.BlockRielta2;
                                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                                }
                                            }
                                            if (isOk && sdm.Diag.BlockRielta3 != null)
                                            {
                                                tmpDiag = sdm.Diag.BlockRielta3;
                                                isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                            }
                                            if (isOk && sdm.Diag.BlockRielta4 != null)
                                            {
                                                tmpDiag = sdm.Diag.BlockRielta4;
                                                isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                            }
                                        }
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshZe)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("updatingTheStatusOfZe")?.ToString() + "...");

                                    MirevelDeviceModel sdm = this._model.GetModelByAddr(this.Rs485Adr);
                                    // ZE status is read only on a MirajG2 that has the ZE block.
                                    // The ZE address goes into the block, and the read itself goes
                                    // to address 0.
                                    if (sdm != null && sdm.Typ == MirevelDeviceTyp.MirajG2 && sdm.Diag.BlockRielta5_Ze != null)
                                    {
                                        ((MirevelDiagBlockRieltaBase)sdm.Diag.BlockRielta5_Ze).ZeAdr = (byte)this.Rs485Adr;
                                        MirevelDiagBlockBase tmpDiag = sdm.Diag.BlockRielta5_Ze;
                                        isOk = this._device.ReadDiag(0, ref tmpDiag);
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshEth)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("updatingTheStatusOfEth")?.ToString() + "...");

                                    // Ethernet and WiFi status are read into the top model's
                                    // diagnostic blocks, addressed by Rs485Adr.
                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockDiagEth;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                }
                                else if (this._oper == DeviceBaseOperation.RefreshWiFi)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("updatingTheStatusOfWiFi")?.ToString() + "...");

                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockDiagWiFi;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshNets)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("queryNet").ToString() + "...");

                                    // Both modem blocks are read only for Gamma. The second read
                                    // runs only after the first succeeded.
                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockModem1;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                    if (isOk && this._model.Typ == MirevelDeviceTyp.Gamma)
                                    {
                                        tmpDiag = this._model.Diag.BlockModem2;
                                        isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshBalance)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("querySimBalance").ToString() + "...");

                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockBalance;
                                    isOk = this._device.ReadDiag(Rs485Adr, ref tmpDiag);
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshRcd)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния охраны...");

                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockRcd;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshTamper)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния тампера...");

                                    MirevelDeviceModel sdm = this._model.GetModelByAddr(this.Rs485Adr);
                                    if (sdm != null)
                                    {
                                        // DAPOS2 variants answer through a service request given a
                                        // 15000 timeout. Other types use the plain diagnostic read
                                        // of the sub-model's tamper block.
                                        if (sdm.Typ == MirevelDeviceTyp.DAPOS2_M || sdm.Typ == MirevelDeviceTyp.DAPOS2_D || sdm.Typ == MirevelDeviceTyp.DAPOS2)
                                        {
                                            MirevelServiceBlockBase sstmp = new MirevelServiceBlockGetTamperDiag(sdm.Diag.BlockTamper);
                                            isOk = this._device.ReadService(this.Rs485Adr, ref sstmp, 15000);
                                        }
                                        else
                                        {
                                            MirevelDiagBlockBase tmpDiag = sdm.Diag.BlockTamper;
                                            isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                        }
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshShl)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния шлейфов...");

                                    MirevelDeviceModel sdm = this._model.GetModelByAddr(this.Rs485Adr);
                                    if (sdm != null)
                                    {
                                        // The same DAPOS2 service path as tamper. The other types
                                        // read into the top model's BlockShls.
                                        if (sdm.Typ == MirevelDeviceTyp.DAPOS2_M || sdm.Typ == MirevelDeviceTyp.DAPOS2_D || sdm.Typ == MirevelDeviceTyp.DAPOS2)
                                        {
                                            MirevelServiceBlockBase tmpService = new MirevelServiceBlockGetShlsDiag(sdm.Diag.BlockShls);
                                            isOk = this._device.ReadService(this.Rs485Adr, ref tmpService, 15000);
                                        }
                                        else
                                        {
                                            MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockShls;
                                            isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                        }
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshOuts)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния выходов...");

                                    MirevelDeviceModel sdm = this._model.GetModelByAddr(this.Rs485Adr);
                                    if (sdm != null)
                                    {
                                        // MirajG2 outputs are read from address 0 rather than
                                        // Rs485Adr. DAPOS2 variants again use the service request.
                                        if (sdm.Typ == MirevelDeviceTyp.DAPOS2_M || sdm.Typ == MirevelDeviceTyp.DAPOS2_D || sdm.Typ == MirevelDeviceTyp.DAPOS2)
                                        {
                                            MirevelServiceBlockBase tmpService = new MirevelServiceBlockGetOutputsDiag(sdm.Diag.BlockOutputs);
                                            isOk = this._device.ReadService(this.Rs485Adr, ref tmpService, 15000);
                                        }
                                        else if (sdm.Typ == MirevelDeviceTyp.MirajG2)
                                        {
                                            MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockOutputs;
                                            isOk = this._device.ReadDiag(0, ref tmpDiag);
                                        }
                                        else
                                        {
                                            MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockOutputs;
                                            isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                        }
                                    }
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshPower)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния источников питания...");

                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockPower;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshTemp)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния внутреннего термодатчика...");

                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockTemp;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                }

                                else if (this._oper == DeviceBaseOperation.RefreshExDs18)
                                {
                                    ExecuteThreadStatusUpdate(0, "Обновление состояния внешних термодатчиков...");

                                    MirevelDiagBlockBase tmpDiag = this._model.Diag.BlockExDs18;
                                    isOk = this._device.ReadDiag(this.Rs485Adr, ref tmpDiag);
                                }

                                else if (this._oper == DeviceBaseOperation.KtsVibroTest)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("testVibro").ToString() + "...");
                                    isOk = this._device.DiagKtsVibroTest(this.KtsVibroPower);
                                }

                                else if (this._oper == DeviceBaseOperation.WriteLogConfig)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("writeConfigurationServiceLog").ToString() + "...");
                                    isOk = this._device.WriteConfig(0, this._model.Config.BlockLog);
                                }
                                else if (this._oper == DeviceBaseOperation.ReadSibAnalogIn)
                                {
                                    ExecuteThreadStatusUpdate(0, "Чтение аналогового входа...");
                                    // Both analog values are written straight into the backing
                                    // fields, so SibAnalogInValue and SibAnalogInValueReal can be
                                    // read once the run ends.
                                    isOk = this._device.GetSibAnalogIn(this.SibAnalogIn, ref _sibAnalogInValue, ref _sibAnalogInValueReal);
                                }
                                else if (this._oper == DeviceBaseOperation.ReadSibAnalogIn2)
                                {
                                    ExecuteThreadStatusUpdate(0, "Чтение входа...");
                                    isOk = this._device.GetSibAnalogIn2(this.SibAnalogInGroup, this.SibAnalogIn, ref _sibAnalogInValue);
                                }
                                else if (this._oper == DeviceBaseOperation.ReadTelemExDiag)
                                {
                                    ExecuteThreadStatusUpdate(0, "Чтение датчиков температуры...");
                                    // The diagnostic structure is filled in place. The flag
                                    // records that at least one read has succeeded.
                                    isOk = this._device.GetTelemExDiag(ref this._model.Diag.TelemExDiag);
                                    if (isOk) this._model.Diag.TelemExDiagIsReadAtLeastOnce = true;
                                }
                                else if (this._oper == DeviceBaseOperation.SyncTime)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("setTimeInHub").ToString() + "...");
                                    isOk = this._device.SetTime();
                                }
                                else if (this._oper == DeviceBaseOperation.GuardOn)
                                {
                                    ExecuteThreadStatusUpdate(0, "Постановка на охрану...");
                                    isOk = this._device.SetGuard(this.RazdelIndex, 1);
                                }
                                else if (this._oper == DeviceBaseOperation.GuardOff)
                                {
                                    ExecuteThreadStatusUpdate(0, "Снятие с охраны...");
                                    isOk = this._device.SetGuard(this.RazdelIndex, 0);
                                }
                                else if (this._oper == DeviceBaseOperation.WriteSn)
                                {
                                    ExecuteThreadStatusUpdate(0, Application.Current.FindResource("writeSN").ToString() + "...");
                                    // The new serial is copied into BlockSn only at this point. A
                                    // model without BlockSn leaves isOk false and the attempt
                                    // fails.
                                    if (this._model.Config.BlockSn != null)
                                    {
                                        this._model.Config.BlockSn.DeviceSerial = this._model.SerialNew;
                                        isOk = this._device.WriteConfig(0, this._model.Config.BlockSn);
                                        IsSerialNumberWriteAttempted = true;
                                    }
                                }
                                else if (this._oper == DeviceBaseOperation.AkbHoursGet)
                                {
                                    ExecuteThreadStatusUpdate(0, "Чтение счетчика работы АКБ...");
                                    // The count is written into _akbHours by reference, and
                                    // AkbHours returns it afterwards.
                                    isOk = this._device.BatteryHoursGet(this.Rs485Adr, ref this._akbHours);
                                }
                                else if (this._oper == DeviceBaseOperation.AkbHoursSet)
                                {
                                    ExecuteThreadStatusUpdate(0, "Сброс счетчика работы АКБ...");
                                    isOk = this._device.BatteryHoursSet(this.Rs485Adr, this._akbHours);
                                }
                                else
                                {
                                    // Reached only if an operation in the list above has no
                                    // branch. isOk stays false, so it is retried as a failure.
                                    ExecuteThreadStatusUpdate(0, "Execution of unknown operation (error)...");
                                }

                                // Success logs OK and leaves the retry loop with _allComplete
                                // still true.
                                if (isOk)
                                {
                                    ExecuteThreadStatusUpdate(-1, "OK");

                                    // After a restart the user is warned unless the window runs
                                    // invisibly. The dialog is opened from the worker thread.
                                    if (this._oper == DeviceBaseOperation.Restart && !this.IsInvisible)
                                    {
                                        string warn = Application.Current.FindResource("updWarnReboot").ToString() + ".\r\n" + Application.Current.FindResource("updWarnReboot2").ToString() + ".";
                                        // Добавка для USB без микро-контроллера
                                        if (this._device.ConnectTyp == DeviceConnectTyp.USB)
                                        {
                                            // For these three types on a USB link the second
                                            // warning line is added a second time.
                                            if (this._model.Typ == MirevelDeviceTyp.Pulsar_M || this._model.Typ == MirevelDeviceTyp.Pulsar_M2 || this._model.Typ == MirevelDeviceTyp.GammaS)
                                            {
                                                warn += "\r\n" + Application.Current.FindResource("updWarnReboot2").ToString() + ".";
                                            }
                                        }
                                        WindowMessageBox.ShowInformation(warn);
                                    }

                                    // Leaving here skips the retry message and the 500 ms pause.
                                    break;
                                }
                                
                                // A failed command clears success, and a later success sets it
                                // again at the top of the next attempt.
                                this._allComplete = false;

                                // Restores the saved link password so the model does not keep a
                                // password the device never accepted.
                                if (this._oper == DeviceBaseOperation.WriteLinkPass)
                                    this._model.LinkPassSet(passLinkTmp);

                                message = this._device.LastError.Message;
                                // Lets the connection drop itself if the device stopped answering,
                                // so the next attempt connects afresh.
                                this._device.DisconnectIfNotResponding();
                            }
                            else
                            {
                                message = this._device.LastError.Message;
                            }

                            // The first failure logs the bare error. Later ones add the attempt
                            // number, for example ", tries: 3" on the third.
                            if (tries == 0)
                            {
                                ExecuteThreadStatusUpdate(-1, message);
                            }
                            else
                            {
                                ExecuteThreadStatusUpdate(-1, message + ", " + Application.Current.FindResource("tries").ToString() + ": " + (tries + 1));
                            }

                            // Fixed 500 ms pause between attempts.
                            Thread.Sleep(500);
                        }
                    }
                }
            }
            else if (this._oper == DeviceBaseOperation.Factory)
            {
                // Factory reset goes over a direct USB link without encryption and does not use
                // the model's regular connection.
                string lastError = "";

                ExecuteThreadStatusUpdate(0, Application.Current.FindResource("resetStart").ToString() + "...");
                // Every attached USB device is tried in turn. Success is false until one device
                // matches and resets.
                List<string> usbDevicesMirevel = Hardware.GetListMirevelUsb();
                this._allComplete = false;

                foreach (string usbDevice in usbDevicesMirevel)
                {
                    // A temporary connection with undefined type and a fixed literal password. It
                    // exists only for the version query and the reset.
                    MirevelDeviceConnect tmp = new MirevelDeviceConnect(usbDevice, "11111", MirevelDeviceTyp.Undefined, 0);

                    if (tmp.UnencryptedVersion())
                    {
                        // A device that answers but has a different serial or type, or whose reset
                        // fails, is skipped without logging an error.
                        if (tmp.Version.Serial != this._model.Serial || tmp.Version.Typ != this._model.Typ || !tmp.UnencryptedFactory())
                        {
                            continue;
                        }

                        // After the reset the model's link password is set to the same literal the
                        // temporary connection used.
                        this._model.LinkPassSet("11111");

                        ExecuteThreadStatusUpdate(-1, "OK");
                        this._allComplete = true;
                        break;
                    }

                    // Only devices that do not answer the version query record an error. An empty
                    // lastError at the end therefore means none of them failed that way.
                    lastError = tmp.LastError.Message;
                    ExecuteThreadStatusUpdate(-1, lastError);
                }

                bool isUnencryptedUsbUsed = false;

                // If no plain USB device worked, the model's attached combo connection is tried
                // for the reset.
                if (!this._allComplete)
                {
                    MirevelDeviceConnect tmp = this._model.AttachedConnectUsb;
                    if (tmp != null && tmp.ConnectTyp == DeviceConnectTyp.UsbCombo && tmp.UnencryptedFactory())
                    {
                        this._model.LinkPassSet("11111");

                        ExecuteThreadStatusUpdate(-1, "OK");
                        this._allComplete = true;
                        isUnencryptedUsbUsed = true;
                    }
                }

                // When nothing worked and no device reported an error, the user is told no device
                // is connected.
                if (!this._allComplete && lastError == "")
                {
                    ExecuteThreadStatusUpdate(-1, Application.Current.FindResource("deviceNotConnected").ToString());
                }

                // The warning for a successful reset has two lines, plus a third unless the combo
                // path was used.
                if (this._allComplete)
                {
                    string warn = Application.Current.FindResource("resetWarn").ToString() + ".\r\n" + Application.Current.FindResource("resetWarn2").ToString() + ".";
                    if (!isUnencryptedUsbUsed)
                    {
                        warn += "\r\n" + Application.Current.FindResource("resetWarn3").ToString() + ".";
                    }

                    WindowMessageBox.ShowInformation(warn);
                }
            }

            // After a full read or write the model is flagged so its background I/O reloads.
            if (this._oper == DeviceBaseOperation.Read || this._oper == DeviceBaseOperation.Write)
            {
                this._model.IsReloadBkgndIo = true;
            }

            // The last status either fills the bar with 100 or adds a -2 summary entry.
            if (this._allComplete)
            {
                ExecuteThreadStatusUpdate(100, Application.Current.FindResource("ready").ToString());
            }
            else
            {
                ExecuteThreadStatusUpdate(-2, Application.Current.FindResource("attentionCompletedWithErrors").ToString());
            }

            // The link is closed unless it is GSM and the keep-open flag is set. TCP links are
            // never closed here.
            if (this._device != null)
            {
                if (!this.IsNotDisconnectModemOnFinish || this._device.ConnectTyp != DeviceConnectTyp.GSM)
                {
                    if (this._device.ConnectTyp != DeviceConnectTyp.TCP && this._device.IsConnected)
                        this._device.Disconnect(false);
                }

                // Снятие блокировки соединения, если она осталась захваченной
                if (this._device.IsLocked)
                {
                    // If the connection lock is still held, the flag is cleared and the monitor on
                    // its Lock object is released, so the connection is not left locked.
                    this._device.IsLocked = false;
                    Monitor.Exit(this._device.Lock);
                }
            }

            // Releases the model lock taken at the start. Every path that got past ModelLockTry
            // reaches this line.
            this._model.ModelUnlock();
        }

        /// <summary>
        /// Full configuration read or write. It marks blocks, handles smart mode and combo scope,
        /// probes versions, then runs the block pass. It may call itself once after the user agrees
        /// to a full write.
        /// </summary>
        private void RecursiveBaseRW(bool isRead)
        {
            // Does nothing when an earlier step already failed, which also protects the recursive
            // call.
            if (!this._allComplete) return;

            this._totalBlocksCount = 0;

            // Flags are cleared across the model before they are marked again below.
            this._model.RecursiveBlockOperationClear();

            // Before a write, the model's relay settings are brought up to date through SetRelays
            // whenever a relay block exists.
            if (!isRead && this._model.Config.BlockRelays != null) this._model.SetRelays();

            // В случае Партитора провести перераспределение разделов по модулям (после ввода новых разделов в интерфейсе)
            if (!isRead && this._model.Config.BlockPartite != null && this._model.Config.BlockPartite.IsSupportedByFirmware)
                this._model.RazdelsRefill();

            // The scope is saved so it can be restored if smart mode is switched off below.
            int tmpBackRwRazdel = RWBaseRazdel;
            int tmpBackRwPkp = RWBasePkp;

            // A smart write on a link other than combo widens the scope to everything. The saved
            // values come back only if the user confirms a full write.
            if (!isRead && this.IsSmartIO && this._model.ConnectTyp != DeviceConnectTyp.UsbCombo)
            {
                RWBaseRazdel = -1;
                RWBasePkp = -1;
            }

            // Marks blocks in the chosen scope for the current direction. In smart mode only dirty
            // blocks stay marked for writing.
            RecursiveBlockOperationSet(isRead, RWBaseRazdel, RWBasePkp);

            // Если требуется только запись конфигурации на отличия от прочитанной
            if (!isRead && this.IsSmartIO)
            {
                // Counting here only tests for changes. The counter ends at 1 when no block is
                // marked.
                this.RecursiveBlockCounter(isRead);
                // A count of 1 is only the extra unit, so no block has changes and there is
                // nothing to write in smart mode.
                if (this._totalBlocksCount == 1)
                {
                    MessageBoxResult result = MessageBoxResult.No;
                    // In invisible mode the question is skipped and the answer counts as No.
                    if (!this.IsInvisible) result = WindowMessageBox.ShowQuestion(Application.Current.FindResource("confHasNoChanges").ToString() + "\r\n" + Application.Current.FindResource("writeToDevice").ToString());

                    if (result == MessageBoxResult.Yes)
                    {
                        this.IsSmartIO = false;
                        RWBaseRazdel = tmpBackRwRazdel;
                        RWBasePkp = tmpBackRwPkp;
                        // The recursive call runs the full write with smart mode off and the
                        // original scope. _allComplete is still true here, so the guard at the top
                        // lets it through.
                        this.RecursiveBaseRW(isRead);
                    }
                    // Returns either way, so a declined write ends the operation with success and
                    // without device I/O.
                    return;
                }
            }

            // Если у нас комбо-конфигуратор U2K/U2K-2X, то чтение и запись только у указанного раздела или пкп
            MirevelDeviceModel sdm = null;
            // On a combo configurator the scope picks the single model to probe: a positive
            // address or partition selects a sub-model, otherwise the top model.
            if (this._model.ConnectTyp == DeviceConnectTyp.UsbCombo)
            {
                if (this.RWBaseRazdel > 0 || this.RWBasePkp > 0)
                {
                    // An address wins over a partition when both are positive.
                    if (this.RWBasePkp > 0)
                    {
                        sdm = this._model.GetModelByAddr(this.RWBasePkp);
                    }
                    else if (this.RWBaseRazdel > 0)
                    {
                        sdm = this._model.GetModelByRazdel(this.RWBaseRazdel);
                    }

                    // An unknown address or partition ends the method without device I/O and
                    // leaves _allComplete as it was.
                    if (sdm == null)
                    {
                        return;
                    }

                    // A sub-model with serial 0 cannot be addressed, so the user is asked for the
                    // panel number.
                    if (sdm.Serial == 0)
                    {
                        // Нет серийного номера (например после сброса), требуется ввести новый серийный номер

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            WindowPromt wnd = new WindowPromt(Application.Current.FindResource("ekeyEnterPanelNum").ToString(), false, false);
                            // Invoke blocks the worker until the prompt closes on the UI thread. A
                            // cancelled prompt leaves the serial at 0.
                            if (wnd.ShowDialog().GetValueOrDefault())
                            {
                                sdm.Serial = wnd.Text.ToUInt32Ex();
                            }
                        }));

                        // Still 0, so nothing is attempted. _allComplete is not cleared on this
                        // path either.
                        if (sdm.Serial == 0)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    sdm = this._model;
                }
            }
            else
            {
                sdm = this._model;
            }

            // Probes the chosen model. For writes and scoped runs, models without marked blocks
            // are skipped through isUseBlockAssigned.
            this._allComplete = this.UpdateMainVersion(sdm, isRead, !isRead || RWBaseRazdel >= 0 || RWBasePkp >= 0);
            if (this._allComplete)
            {
                // Counter and index were reset by earlier code and here, so progress runs from the
                // first marked block.
                this.RecursiveBlockCounter(isRead);

                this._totalBlocksIndex = 0;
                // The pass always starts at the top model, even when sdm is a sub-model. The scope
                // filter applied by the marking step limits what is touched.
                this.RecursiveBlockProcessor(this._model, isRead);

                // Для чтения - переименование выходов
                if (isRead && this._model.Typ == MirevelDeviceTyp.Cobra3X)
                {
                    // After reading a Cobra3X that uses the Granit protocol, the five remote
                    // outputs get fixed names. The cast assumes BlockDvn is a DeviceBlockDvnBase.
                    DeviceBlockDvnBase dvn = (DeviceBlockDvnBase)this._model.Config.BlockDvn;
                    if (dvn.Proto == MirevelProto.Granit)
                    {
                        // Indices 0 to 4 get R, D, L and two relay names in that order.
                        for (int i = 0; i < 5; i ++) // всего 5 выходов
                        {
                            if (i == 0) this._model.Config.BlockOutputs2Remote.Outputs[i].Name = "R";
                            else if(i == 1) this._model.Config.BlockOutputs2Remote.Outputs[i].Name = "D";
                            else if(i == 2) this._model.Config.BlockOutputs2Remote.Outputs[i].Name = "L";
                            else if(i == 3) this._model.Config.BlockOutputs2Remote.Outputs[i].Name = "Реле 1";
                            else if(i == 4) this._model.Config.BlockOutputs2Remote.Outputs[i].Name = "Реле 2";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears both flags on the top model and its direct sub-devices, then marks their RS-485
        /// blocks for writing. Deeper sub-devices keep their old flags.
        /// </summary>
        private void RecursiveBlockOperationWriteRs485()
        {
            // Подготовка списка операций

            foreach (DeviceBlockBase sblock in this._model.Config.Blocks)
            {
                sblock.IsRead = false;
                sblock.IsWrite = false;

                if (sblock.Typ == DeviceBlockBaseTyp.Rs485)
                {
                    sblock.IsWrite = true;
                }
            }

            // Only direct children are reset here, while RecursiveBlockProcessor recurses through
            // every level.
            foreach (MirevelDeviceModel subDevice in this._model.Devices)
            {
                foreach (DeviceBlockBase sblock in subDevice.Config.Blocks)
                {
                    sblock.IsRead = false;
                    sblock.IsWrite = false;

                    if (sblock.Typ == DeviceBlockBaseTyp.Rs485)
                    {
                        sblock.IsWrite = true;
                    }
                }
            }
        }

        /// <summary>
        /// The same marking pattern as the RS-485 case, selecting Outputs blocks instead.
        /// </summary>
        private void RecursiveBlockOperationWriteRele()
        {
            // Подготовка списка операций

            foreach (DeviceBlockBase sblock in this._model.Config.Blocks)
            {
                sblock.IsRead = false;
                sblock.IsWrite = false;

                if (sblock.Typ == DeviceBlockBaseTyp.Outputs)
                {
                    sblock.IsWrite = true;
                }
            }

            foreach (MirevelDeviceModel subDevice in this._model.Devices)
            {
                foreach (DeviceBlockBase sblock in subDevice.Config.Blocks)
                {
                    sblock.IsRead = false;
                    sblock.IsWrite = false;
                    
                    if (sblock.Typ == DeviceBlockBaseTyp.Outputs)
                    {
                        sblock.IsWrite = true;
                    }
                }
            }
        }

        /// <summary>
        /// Marks blocks for the current direction on the top model and its direct sub-devices whose
        /// partition and address fit the scope. A negative razdel or pkp matches any value.
        /// </summary>
        private void RecursiveBlockOperationSet(bool isRead, int razdel, int pkp)
        {
            // Для основного устройства

            if (razdel < 0 || razdel == this._model.Razdel)
            {
                // The top model must match both filters. For example, with razdel -1 and pkp 3 it
                // is marked only if its Addr is 3.
                if (pkp < 0 || pkp == this._model.Addr)
                {
                    foreach (DeviceBlockBase sblock in this._model.Config.Blocks)
                    {
                        this.RecursiveBlockOperationSetBlock(sblock, isRead);

                        // Блок интерфейса RS-485 основного устройства не читаем
                        if (sblock.Typ == DeviceBlockBaseTyp.Rs485) sblock.IsRead = false;

                        // Для блоков интерфейса RS-485 у MSK-77 - записи нет
                        if (sblock.Typ == DeviceBlockBaseTyp.Rs485)
                        {
                            // The RS-485 block of the main device is never read, and on MSK-77 it
                            // is not written either.
                            if (this._model.Typ == MirevelDeviceTyp.MSK7701 || this._model.Typ == MirevelDeviceTyp.MSK7702)
                            {
                                sblock.IsWrite = false;
                            }
                        }

                        // Блок shls2 читаем и записываем только если его поддерживает модуль
                        if (sblock.Typ == DeviceBlockBaseTyp.Shls2 && this._model.Typ == MirevelDeviceTyp.MicroSiren
                            && !this._model.Config.BlockShlsRemote.Is2Supported)
                        {
                            // MicroSiren handles Shls2 only when the loop block reports
                            // Is2Supported.
                            sblock.IsRead = false;
                            sblock.IsWrite = false;
                        }
                    }
                }
            }

            // Для подустройств

            foreach (MirevelDeviceModel subModel in this._model.Devices)
            {
                // Each direct sub-device is filtered by its own partition and address.
                if (razdel < 0 || razdel == subModel.Razdel)
                {
                    if (pkp < 0 || pkp == subModel.Addr)
                    {
                        foreach (DeviceBlockBase sblock in subModel.Config.Blocks)
                        {
                            this.RecursiveBlockOperationSetBlock(sblock, isRead);

                            // Non-master sub-devices never have their runtime, statistics, version
                            // or serial blocks read or written.
                            if (!subModel.IsMaster)
                            {
                                if (sblock.Typ == DeviceBlockBaseTyp.Runtime || sblock.Typ == DeviceBlockBaseTyp.MStat
                                    || sblock.Typ == DeviceBlockBaseTyp.Version || sblock.Typ == DeviceBlockBaseTyp.Serial)
                                {
                                    sblock.IsRead = false;
                                    sblock.IsWrite = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets one block's flags from the direction, then applies the rules in order. A later rule
        /// can only clear a flag an earlier step set.
        /// </summary>
        private void RecursiveBlockOperationSetBlock(DeviceBlockBase block, bool isRead)
        {
            // Starting point: exactly one of the two flags is set, according to the direction.
            block.IsRead = isRead;
            block.IsWrite = !isRead;

            // Если блок не поддерживается прошивкой - IsRead и IsWrite не выполняем
            if (!block.IsSupportedByFirmware)
            {
                // A block the firmware does not support is never touched.
                block.IsRead = false;
                block.IsWrite = false;
            }

            // !!! Если установлена опция записи только отличных блоков (изменившихся вручную конфигуратором)
            if (this.IsSmartIO && !block.IsDirty) block.IsWrite = false;

            // Для блоков "Лог" - чтение только для MARS-E-04, записи нет
            if (block.Typ == DeviceBlockBaseTyp.Log)
            {
                // Log blocks are readable only on MARSE and are never written.
                if (block.TypDevice != MirevelDeviceTyp.MARSE)
                {
                    block.IsRead = false;
                }

                block.IsWrite = false;
            }

            // Для блока аналогового входа - ни чтения, ни записи
            if (block.Typ == DeviceBlockBaseTyp.AnalogIn)
            {
                // Analog input and archive configuration blocks are excluded from both directions.
                block.IsRead = false;
                block.IsWrite = false;
            }

            // Для блока параметров записи журнала - ни чтения, ни записи
            if (block.Typ == DeviceBlockBaseTyp.ArchiveConfig)
            {
                block.IsRead = false;
                block.IsWrite = false;
            }

            // !!! Для 62х приложений
            if (block.Typ == DeviceBlockBaseTyp.Zone)
            {
                // Zone and Rs485Cfg blocks are read but never written.
                block.IsWrite = false;
            }

            // Для 62х приложений (только чтение)
            if (block.Typ == DeviceBlockBaseTyp.Rs485Cfg)
            {
                block.IsWrite = false;
            }

            // Если команда для операции не указана (0) - чтение или запись не выполняем
            if (isRead)
            {
                // A block with no command code for the direction is excluded, whatever the earlier
                // rules said.
                if (block.CmdRead == MsrvCommandCode.NULL)
                {
                    block.IsRead = false;
                    return;
                }
            }
            else
            {
                if (block.CmdWrite == MsrvCommandCode.NULL)
                {
                    block.IsWrite = false;
                    return;
                }
            }
        }

        /// <summary>
        /// True if any block of the model is marked for either direction. A model with no blocks
        /// gives false.
        /// </summary>
        private bool IsModelHasActiveBlocks(MirevelDeviceModel sdm)
        {
            foreach (DeviceBlockBase sblock in sdm.Config.Blocks)
            {
                if (sblock.IsRead == true)
                {
                    return true;
                }

                if (sblock.IsWrite == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the marked blocks for one direction to _totalBlocksCount without resetting it. It
        /// covers only the top model and its direct sub-devices.
        /// </summary>
        private void RecursiveBlockCounter(bool isRead)
        {
            // Only the flag of the requested direction counts, so a block marked only for reading
            // adds nothing to a write count.
            foreach (DeviceBlockBase sblock in this._model.Config.Blocks)
            {
                if (isRead)
                {
                    if (sblock.IsRead)
                    {
                        this._totalBlocksCount++;
                    }
                }
                else
                {
                    if (sblock.IsWrite)
                    {
                        this._totalBlocksCount++;
                    }
                }
            }

            // Nested sub-devices below the first level are not counted. Their blocks would still
            // raise the index in RecursiveBlockProcessor.
            foreach (MirevelDeviceModel subModel in this._model.Devices)
            {
                foreach (DeviceBlockBase sblock in subModel.Config.Blocks)
                {
                    if (isRead)
                    {
                        if (sblock.IsRead)
                        {
                            this._totalBlocksCount++;
                        }
                    }
                    else
                    {
                        if (sblock.IsWrite)
                        {
                            this._totalBlocksCount++;
                        }
                    }
                }
            }

            // Отсечка (на всякий случай)
            this._totalBlocksCount++; 
        }

        /// <summary>
        /// Reads or writes every marked block of one model, with retries per block and per part,
        /// then recurses into its sub-devices. It shares _totalBlocksIndex, _tryCountConnect and
        /// _device with the other stages.
        /// </summary>
        private void RecursiveBlockProcessor(MirevelDeviceModel subModel, bool isRead)
        {
            // Returns at once only when the worker is stopped and the run has already failed.
            // Otherwise the checks inside the loop handle a stop.
            if (!this._thread.IsRun && !this._allComplete) return;

            // Local to each model's call, so each sub-device can get its own secret key write
            // during a pass.
            bool isKeysSecretDone = false;

            for (int blockIdx = 0; blockIdx < subModel.Config.Blocks.Count; blockIdx++)
            {
                // Too many consecutive connection failures, counted across blocks, abandon the
                // rest of this model. Recursion into sub-devices below still happens.
                if (this._tryCountConnect >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                {
                    this._allComplete = false;
                    break;
                }

                if (!this._thread.IsRun)
                {
                    ExecuteThreadStatusUpdate(-1, Application.Current.FindResource("operInterrupted").ToString());

                    this._allComplete = false;
                    break;
                }

                // The block is read by reference, and ReadConfig may replace it through ref.
                DeviceBlockBase block = subModel.Config.Blocks[blockIdx];
                if (!block.IsSupportedByFirmware) continue;

                if (isRead)
                {
                    // A read skips unmarked blocks, and MARSE logs even if marked.
                    if (!block.IsRead) continue;

                    // не считываем лог у MARS-E-04
                    if (block.Typ == DeviceBlockBaseTyp.Log && subModel.Typ == MirevelDeviceTyp.MARSE) continue;
                }
                else
                {
                    // A write skips unmarked blocks, and no block at all is written to SIB or
                    // SibOpto.
                    if (!block.IsWrite) continue;

                    // не пишем конфигурацию в SIB и SibOpto
                    if (subModel.Typ == MirevelDeviceTyp.SIB || subModel.Typ == MirevelDeviceTyp.SibOpto) continue;
                }

                // !!! Добавление - статус
                this._totalBlocksIndex += 1;
                // Integer division before conversion: the 3rd block of a count of 8 gives 300/8 =
                // 37, which becomes 37.0. Because of the extra unit the last block stays below
                // 100.
                double progress = (this._totalBlocksIndex * 100) / this._totalBlocksCount;
                string status = MirevelDevices.GetDesc(subModel.Typ) + ", " + Application.Current.FindResource("adr").ToString() + " " + subModel.Addr + ". ";
                // On Sib3, addresses 129 and 130 are shown as slots 1 and 2 instead of as
                // addresses.
                if (subModel.Addr == 129 && this._model.Typ == MirevelDeviceTyp.Sib3)
                    status = MirevelDevices.GetDesc(subModel.Typ) + ", slot 1. ";
                else if (subModel.Addr == 130 && this._model.Typ == MirevelDeviceTyp.Sib3)
                    status = MirevelDevices.GetDesc(subModel.Typ) + ", slot 2. ";

                // Most blocks move in one piece. MSK-77 and MARSE sub-devices, extended RS-485
                // blocks on such links, and Shls and Dvn2 blocks are moved in parts.
                int partsCount = 1;
                // Для MSK-77 или запись/чтение на всех группах MARS
                if ((subModel.Typ == MirevelDeviceTyp.MSK7701 && subModel.Addr > 0) 
                    || (subModel.Typ == MirevelDeviceTyp.MSK7702 && subModel.Addr > 0) 
                    || (subModel.Typ == MirevelDeviceTyp.MARSE && subModel.Addr > 0) 
                    || (block.Typ == DeviceBlockBaseTyp.Rs485Ext && subModel.ConnectTyp == DeviceConnectTyp.Rs485Ext) 
                    || block.Typ == DeviceBlockBaseTyp.Shls || block.Typ == DeviceBlockBaseTyp.Dvn2
                   )
                {
                    partsCount = block.GetPartialParts();
                }
                
                bool isBlockOk = true;

                // Each part is retried on its own. The part index is passed only when there is
                // more than one part, otherwise -1.
                for (int partsIndex = 0; partsIndex < partsCount; partsIndex++)
                {
                    string statusTmp = status;
                    if (partsCount > 1)
                        statusTmp = statusTmp + Application.Current.FindResource("part").ToString() + " " + (partsIndex + 1) +
                                    " " + Application.Current.FindResource("of").ToString() + " " + partsCount + ". ";

                    // Retry loop for one part, bounded by DeviceIOAttempts where -1 means
                    // unlimited.
                    for (int tries = 0; ; tries++)
                    {
                        string message = "";

                        if (tries >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                        {
                            this._allComplete = false;
                            break;
                        }

                        // Если тип устройства по запросу версии не подтверждён - повторы не выполняем
                        if(tries > 0 && subModel.DeviceProbeByVersionRequest != 1)
                        {
                            // A model whose type was not confirmed by the version probe gets one
                            // attempt only.
                            this._allComplete = false;
                            break;
                        }

                        if (!this._thread.IsRun)
                        {
                            this._allComplete = false;
                            break;
                        }

                        // A combo sub-device with a non-zero address uses its own connection.
                        // Everything else goes through the top model's link.
                        if (subModel.Addr > 0 && subModel.ConnectTyp == DeviceConnectTyp.UsbCombo)
                        {
                            this._device = subModel.GetDeviceConnect(this._device);
                        }
                        else
                        {
                            this._device = this._model.GetDeviceConnect(this._device);
                        }

                        // A missing link raises the shared connection failure counter and is
                        // retried after 500 ms.
                        if (this._device == null)
                        {
                            _tryCountConnect++;

                            ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                            ExecuteThreadStatusUpdate(-1, this._model.GetDeviceConnectNullReason());
                            Thread.Sleep(500);
                        }
                        else
                        {
                            if (!this._device.IsConnected)
                            {
                                ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                                this._device.Connect(this._model.Typ, this._model.Serial, this._thread.EventInterruptThread);
                            }

                            if (this._device.IsConnected)
                            {
                                // A working connection clears the failure counter, and the block
                                // result starts as success.
                                this._tryCountConnect = 0;
                                isBlockOk = true;

                                if (isRead)
                                {
                                    ExecuteThreadStatusUpdate(progress, statusTmp + Application.Current.FindResource("read").ToString() + " '" + block.Desc + "'...");

                                    // Only models confirmed by the version probe are read. Others
                                    // fail right away with a message chosen from their probe
                                    // state.
                                    if (subModel.DeviceProbeByVersionRequest == 1)
                                    {
                                        isBlockOk = this._device.ReadConfig(subModel.Addr, ref block, partsCount > 1 ? partsIndex : -1);
                                    }
                                    else
                                    {
                                        isBlockOk = false;
                                    }

                                    // Для чтения - переименование выходов
                                    if (isBlockOk && block.Typ == DeviceBlockBaseTyp.Zes)
                                    {
                                        // After a ZE block is read, the remote outputs it refers
                                        // to are named R, D and L. Output numbers are absolute, so
                                        // the main device's output count is subtracted.
                                        int outCount = MirevelDeviceModelConst.GetOutputsCount(this._model.Typ);

                                        DeviceBlockDvnZe blockDvnZe = block as DeviceBlockDvnZe;
                                        for (int zein = 0; zein < 15; zein ++) // всего 15 зон
                                        {
                                            // For example, with outCount 4 an index of 6 names
                                            // Outputs[2]. Index 0 means the output is not
                                            // assigned.
                                            int index = blockDvnZe.Ze.Zes[zein].Out2RIdxR;
                                            if (index != 0)
                                            {
                                                this._model.Config.BlockOutputs2Remote.Outputs[index - outCount].Name = "R";
                                            }

                                            index = blockDvnZe.Ze.Zes[zein].Out2RIdxD;
                                            if (index != 0)
                                            {
                                                this._model.Config.BlockOutputs2Remote.Outputs[index - outCount].Name = "D";
                                            }

                                            index = blockDvnZe.Ze.Zes[zein].Out2RIdxL;
                                            if (index != 0)
                                            {
                                                this._model.Config.BlockOutputs2Remote.Outputs[index - outCount].Name = "L";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For DAPOS2, and for DAPOS2_D whose known version is not
                                    // below 1, 0, 1, the secret key is written before the first
                                    // block of this model. This happens when the top model's Rcd
                                    // block supports secret keys.
                                    if (subModel.Addr != 0 && subModel.Config.BlockVersion != null && subModel.Config.BlockVersion.IsVerKnown())
                                    {
                                        if (subModel.Typ == MirevelDeviceTyp.DAPOS2_D && !subModel.Config.BlockVersion.IsVerBelow(1, 0, 1)
                                         || subModel.Typ == MirevelDeviceTyp.DAPOS2)
                                        {
                                            // Секретный ключ записываем один раз за проход
                                            if (!isKeysSecretDone && this._model.Config.BlockRcd != null
                                                 && this._model.Config.BlockRcd.IsVerKnown() && this._model.Config.BlockRcd.IsKeysSecretSupported())
                                            {
                                                // The key is written only if this sub-device's key
                                                // block is marked for writing.
                                                if (subModel.Config.BlockKeysMars != null && subModel.Config.BlockKeysMars.IsWrite)
                                                {
                                                    ExecuteThreadStatusUpdate(progress, statusTmp + Application.Current.FindResource("secrWr").ToString() + "...");
                                                    if (subModel.DeviceProbeByVersionRequest == 1)
                                                    {
                                                        isBlockOk = this._device.KeysSecretWrite(subModel.Addr, 0, this._model.Config.BlockRcd.TokenSecret.Buffer);
                                                        if (isBlockOk)
                                                        {
                                                            ExecuteThreadStatusUpdate(-1, "OK");
                                                            isKeysSecretDone = true;
                                                            // tries is reset so that the block write after a
                                                            // successful key write gets the full number of
                                                            // attempts. If the key write fails, isBlockOk stays
                                                            // false and the block write is skipped on this try.
                                                            tries = 0;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An unconfirmed sub-device is not written. The key
                                                        // step counts as done so it is not tried again on
                                                        // this model.
                                                        isBlockOk = false;
                                                        isKeysSecretDone = true;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The block is written only if the key step, when it ran, did
                                    // not fail.
                                    if (isBlockOk)
                                    {
                                        ExecuteThreadStatusUpdate(progress, statusTmp + Application.Current.FindResource("write").ToString() + " '" + block.Desc + "'...");

                                        // Для записи Shls2 - копирование полей Proto
                                        if (block.Typ == DeviceBlockBaseTyp.Shls2)
                                        {
                                            ((DeviceBlockDvnBase)subModel.Config.BlockDvn2).Proto = ((DeviceBlockDvnBase)subModel.Config.BlockDvn).Proto;
                                        }
                                        // Для записи SibAContactPd - копирование полей Proto
                                        if (block.Typ == DeviceBlockBaseTyp.SibAContactPd)
                                        {
                                            ((DeviceBlockDvnBase)subModel.Config.BlockDvn3).Proto = ((DeviceBlockDvnBase)subModel.Config.BlockDvn).Proto;
                                        }

                                        if (block.Typ == DeviceBlockBaseTyp.SibAContactL)
                                        {
                                            ((DeviceBlockDvnBase)subModel.Config.BlockDvn4).Proto = ((DeviceBlockDvnBase)subModel.Config.BlockDvn).Proto;
                                        }

                                        // As with reads, only confirmed models are written.
                                        if (subModel.DeviceProbeByVersionRequest == 1)
                                        {
                                            isBlockOk = this._device.WriteConfig(subModel.Addr, block, partsCount > 1 ? partsIndex : -1);
                                        }
                                        else
                                        {
                                            isBlockOk = false;
                                        }
                                    }
                                }

                                // Success clears IsDirty so a later smart write skips the block,
                                // then leaves the retry loop.
                                if (isBlockOk)
                                {
                                    ExecuteThreadStatusUpdate(-1, "OK");

                                    // Для записи - простановка флага записи блока для отличных (IsDirty)
                                    block.IsDirty = false;

                                    break; // Выход из цикла попыток
                                }

                                // For a sub-device, a RESULT_ERROR reply, bare or with the
                                // fromDevice prefix, marks it unconfirmed. That ends its retries
                                // and makes its later blocks fail at once.
                                if (subModel.Addr != 0)
                                {
                                    // Для подустройств: ответ RESULT_ERROR - прекращаем обращение к подустройству
                                    string resultErrorText = MsrvCommand.GetText(MsrvCommandResult.RESULT_ERROR);
                                    if (resultErrorText == this._device.LastError.Message || (Application.Current.FindResource("fromDevice").ToString() + " " + resultErrorText) == this._device.LastError.Message)
                                    {
                                        subModel.DeviceProbeByVersionRequest = 0;
                                    }
                                }

                                // The failure text depends on the probe state: 1 gives the device
                                // error, 0 the RESULT_ERROR text, 2 a type mismatch, and anything
                                // else means no version information.
                                if (subModel.DeviceProbeByVersionRequest == 1)
                                {
                                    message = this._device.LastError.Message;
                                    this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшими прошивками
                                }
                                else if (subModel.DeviceProbeByVersionRequest == 0)
                                {
                                    message = MsrvCommand.GetText(MsrvCommandResult.RESULT_ERROR); // Для устаревших прошивок
                                }
                                else if (subModel.DeviceProbeByVersionRequest == 2)
                                {
                                    message = Application.Current.FindResource("typeDevOnRs485Diff").ToString();
                                }
                                else
                                {
                                    message = Application.Current.FindResource("noInfoAboutVer").ToString();
                                }
                            }
                            else
                            {
                                this._tryCountConnect++;
                                message = this._device.LastError.Message;
                            }

                            if (tries == 0)
                            {
                                ExecuteThreadStatusUpdate(-1, message);
                            }
                            else
                            {
                                ExecuteThreadStatusUpdate(-1, message + ", " + Application.Current.FindResource("tries").ToString() + ": " + (tries + 1));
                            }

                            // Only confirmed devices wait 500 ms. Others are not retried, so no
                            // pause is needed.
                            if (subModel.DeviceProbeByVersionRequest == 1)
                            {
                                Thread.Sleep(500);
                            }
                        }
                    }

                    // Either break leaves only the parts loop. The next block is still tried, and
                    // the checks at the top of the block loop decide whether the pass goes on.
                    if (!this._allComplete) break;
                    if (!isBlockOk) break;
                }
            }

            // Depth-first recursion through the sub-device tree, with the shared index carried
            // along.
            foreach (MirevelDeviceModel subModel1 in subModel.Devices)
                this.RecursiveBlockProcessor(subModel1, isRead);
        }

        /// <summary>
        /// Checks which module sits in a Siberia slot at address 129 or 130. It reads the slot's
        /// version block and replaces the module model when the reported type differs. Returns true
        /// once the version block was read.
        /// </summary>
        private bool UpdateModuleTyp(int adr)
        {
            // Only Siberia devices and the two slot addresses qualify. Anything else returns false
            // without I/O.
            if (!MirevelDevices.IsSiberia(this._model.Typ)) return false;

            if (adr != 129 && adr != 130) return false;

            if (!this._thread.IsRun && !this._allComplete) return false;

            //
            // 1. Определение типа

            MirevelDeviceModel sdmSub = this._model.GetModelByModule(adr);
            // No model for that slot means nothing to probe.
            if (sdmSub == null)
            {
                return false;
            }

            DeviceBlockBase block = sdmSub.Config.BlockVersion;
            string status = MirevelDevices.GetDesc(sdmSub.Typ) + ", " + Application.Current.FindResource("adr").ToString() + " " + sdmSub.Addr + ". ";
            // Slot addresses 129 and 130 are shown as slot 1 and slot 2.
            if (sdmSub.Addr == 129)
                status = MirevelDevices.GetDesc(sdmSub.Typ) + ", slot 1. ";
            else if (sdmSub.Addr == 130)
                status = MirevelDevices.GetDesc(sdmSub.Typ) + ", slot 2. ";

            bool retVal = false;
            // The same retry pattern as the other stages: attempt limit, cancel check, link
            // lookup, connect, then one read.
            for (int tries = 0; ; tries++)
            {
                string message = "";

                if (tries >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                {
                    this._allComplete = false;
                    break;
                }

                if (!this._thread.IsRun)
                {
                    this._allComplete = false;
                    break;
                }

                this._device = this._model.GetDeviceConnect(this._device);

                if (this._device == null)
                {
                    _tryCountConnect++;

                    ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                    ExecuteThreadStatusUpdate(-1, this._model.GetDeviceConnectNullReason());
                    Thread.Sleep(500);
                }
                else
                {
                    if (!this._device.IsConnected)
                    {
                        ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                        this._device.Connect(this._model.Typ, this._model.Serial, this._thread.EventInterruptThread);
                    }

                    if (this._device.IsConnected)
                    {
                        this._tryCountConnect = 0;

                        ExecuteThreadStatusUpdate(0, status + Application.Current.FindResource("read").ToString() + " '" + block.Desc + "'...");

                        // Попытка считывания Блока версии по адресу для подустройства
                        if (this._device.ReadConfig(sdmSub.Addr, ref block))
                        {
                            ExecuteThreadStatusUpdate(-1, "OK");
                            // The version block says which device answered in the slot.
                            DeviceBlockVersion blockVersion = block as DeviceBlockVersion;

                            // Если тип изменился (при старте и подмене после ввода номера без старта прибора)
                            if (blockVersion.DeviceTyp != sdmSub.Typ)
                            {
                                // Slot number used in messages: address 129 gives 0 and 130 gives
                                // 1.
                                int i = sdmSub.Addr - 129;
                                MirevelDeviceModel sdmTmp = null;
                                // A Sib3 answer on the slot address counts as an empty slot, so a
                                // NullSupports model is put in its place.
                                if (blockVersion.DeviceTyp == MirevelDeviceTyp.Sib3)
                                {
                                    if (sdmSub.Typ == MirevelDeviceTyp.NullSupports)
                                    {
                                        message = "Модуль " + i + " - не подключен";
                                    }
                                    else
                                    {
                                        message = "Модуль " + i + " - отключен " + MirevelDevices.GetDesc(sdmSub.Typ);
                                    }
                                    // Подключение модулей без рестарта устройства 
                                    sdmTmp = this._model.AddOrReplaceModule(MirevelDeviceTyp.NullSupports, sdmSub.Addr);
                                }
                                else if (blockVersion.DeviceTyp == MirevelDeviceTyp.MS3_R || blockVersion.DeviceTyp == MirevelDeviceTyp.MS2 || blockVersion.DeviceTyp == MirevelDeviceTyp.MS3
                                      || blockVersion.DeviceTyp == MirevelDeviceTyp.MS4 || blockVersion.DeviceTyp == MirevelDeviceTyp.MS5 || blockVersion.DeviceTyp == MirevelDeviceTyp.MS6
                                      || blockVersion.DeviceTyp == MirevelDeviceTyp.Bagira)
                                {
                                    // A supported module type replaces the slot model with one of
                                    // that type, without a device restart.
                                    if (sdmSub.Typ == MirevelDeviceTyp.NullSupports)
                                    {
                                        message = "Модуль " + i + " - подключен " + MirevelDevices.GetDesc(blockVersion.DeviceTyp);
                                    }
                                    else
                                    {
                                        message = "Модуль " + i + " - изменение типа: " + MirevelDevices.GetDesc(sdmSub.Typ) + " -> " + MirevelDevices.GetDesc(blockVersion.DeviceTyp);
                                    }
                                    // Подключение модулей без рестарта устройства 
                                    sdmTmp = this._model.AddOrReplaceModule(blockVersion.DeviceTyp, sdmSub.Addr);
                                }
                                else // Неподдерживаемый тип модуля
                                {
                                    // Any other reported type also leaves the slot as
                                    // NullSupports.
                                    if (sdmSub.Typ == MirevelDeviceTyp.NullSupports)
                                    {
                                        message = "Модуль " + i + " - ошибочное подключение " + MirevelDevices.GetDesc(blockVersion.DeviceTyp) + " - не поддерживается.";
                                    }
                                    else
                                    {
                                        message = "Модуль " + i + " - ошибочное изменение типа: " + MirevelDevices.GetDesc(sdmSub.Typ) + " -> " + MirevelDevices.GetDesc(blockVersion.DeviceTyp) + " - не поддерживается.";
                                    }
                                    // Подключение модулей без рестарта устройства 
                                    sdmTmp = this._model.AddOrReplaceModule(MirevelDeviceTyp.NullSupports, sdmSub.Addr);
                                }

                                if (sdmTmp != null)
                                {
                                    // The new model takes over the version block just read and
                                    // counts as confirmed, so the block pass can address it.
                                    sdmTmp.Config.BlockVersion = blockVersion;
                                    sdmTmp.DeviceProbeByVersionRequest = 1;
                                }
                            }

                            // Есть подчиненный модуль - сбросим NeverRead, а то при подключении к модели прибора (не модели модуля) не перечитается версия прошивки при повторном подключении
                            MirevelDeviceModel sdmTmp1 = this._model.GetModelByModule(adr);
                            // Clears VersionWasNeverRead on whichever model now sits at the slot
                            // address.
                            if(sdmTmp1 != null)
                                sdmTmp1.VersionWasNeverRead = false;
                            retVal = true;
                            break;
                        }

                        message = this._device.LastError.Message;
                        this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшими прошивками
                    }
                    else
                    {
                        this._tryCountConnect++;
                        message = this._device.LastError.Message;
                    }

                    if (tries == 0)
                    {
                        ExecuteThreadStatusUpdate(-1, message);
                    }
                    else
                    {
                        ExecuteThreadStatusUpdate(-1, message + ", " + Application.Current.FindResource("tries").ToString() + ": " + (tries + 1));
                    }

                    Thread.Sleep(500);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Probes a device before block I/O in stages: version, the Cobra4 configurator check,
        /// DvnZe write, RS-485 read, then sub-device versions. Each retry resumes at the first
        /// unfinished stage. Returns true only when every tracked stage is done.
        /// </summary>
        private bool UpdateMainVersion(MirevelDeviceModel model, bool isRead, bool isUseBlockAssigned)
        {
            if (model == null) return false;

            bool retVal = false;

            // Returns false without I/O only when the worker has stopped and the run has already
            // failed.
            if (!this._thread.IsRun && !this._allComplete) return false;

            //
            // 1. Определение типа родительского устройства с обновлением списка типов подустройств

            DeviceBlockBase block;
            string status = MirevelDevices.GetDesc(model.Typ) + ", " + Application.Current.FindResource("adr").ToString() + " " + model.Addr + ". ";
            // For RefreshVersion the status prefix is blank, since the model type may still
            // change.
            if (this._oper == DeviceBaseOperation.RefreshVersion) status = "";

            // Stage flags stay set across retries, so a failure in a later stage does not repeat
            // stages already done.
            bool isVerDone = false; // Чтение версии
            bool isDvnOutDone = false; // Запись DVN Outputs
            bool isRsDone = false; // Чтение interface config
            bool isStrDone = false; // Проверка типа конфигуратора
            bool isSubDone = false; // Чтение версий подустройств
            // Bounds how many times a RESULT_ERROR from a sub-device after a DvnZe write is
            // treated as waiting rather than as a final answer.
            byte dvnOutWriteFailCounter = 10;
            bool isDvnOutWasWritten = false;
            // -1 means not probed yet. The probe result is stored as 1 confirmed, 2 wrong type or
            // 3 wrong configurator.
            model.DeviceProbeByVersionRequest = -1;

            // The attempt budget applies to consecutive failures. Each successful stage sets tries
            // to 0, so any progress starts a fresh budget.
            for (int tries = 0; ; tries++)
            {
                string message = "";

                if (tries >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                {
                    this._allComplete = false;
                    break;
                }

                if (!this._thread.IsRun)
                {
                    this._allComplete = false;
                    break;
                }

                // The link comes from the probed model, which may be a combo sub-model with its
                // own connection.
                this._device = model.GetDeviceConnect(this._device);

                if (this._device == null)
                {
                    _tryCountConnect++;

                    ExecuteThreadStatusUpdate(0, model.ConnectTypStrLocalized + "...");
                    ExecuteThreadStatusUpdate(-1, model.GetDeviceConnectNullReason());
                    Thread.Sleep(500);
                }
                else
                {
                    if (!this._device.IsConnected)
                    {
                        ExecuteThreadStatusUpdate(0, this._model.ConnectTypStrLocalized + "...");
                        this._device.Connect(model.Typ, model.Serial, this._thread.EventInterruptThread);
                    }

                    if (this._device.IsConnected)
                    {
                        this._tryCountConnect = 0;
                        bool isActionOk = true;

                        // !!! Если установлена опция - работать с устройством только если есть отмеченные для чтения/записи блоки
                        if(isUseBlockAssigned && !this.IsModelHasActiveBlocks(model))
                        {
                            // In restricted mode a model without marked blocks skips the version
                            // and RS-485 stages, and its sub-devices are marked unprobed.
                            isVerDone = true;
                            isRsDone = true;
                            foreach (MirevelDeviceModel subModel in model.Devices)
                            {
                                subModel.DeviceProbeByVersionRequest = -1;
                            }
                        }

                        if (isActionOk && !isVerDone)
                        {
                            // Считывание Блока версии по адресу
                            block = model.Config.BlockVersion;

                            // Предыдущая версия для отслеживания её изменения
                            byte hiOld = block.VerHi;
                            // The old version bytes let the code notice when the firmware version
                            // changes.
                            byte loOld = block.VerLo;
                            byte litOld = block.VerLit;
                            byte hwRevOld = block.VerHwRev;
                            byte swRevOld = block.VerSwRev;
                            byte procRevOld = block.VerProcRev;

                            ExecuteThreadStatusUpdate(0, status + Application.Current.FindResource("read").ToString() + " '" + block.Desc + "'...");
                            // The version block is read at the model's own address.
                            isActionOk = this._device.ReadConfig(model.Addr, ref block);

                            if (isActionOk)
                            {
                                // Reset after success, so the next failure gets the full number of
                                // attempts.
                                tries = 0;
                                DeviceBlockVersion blockVersion = block as DeviceBlockVersion;
                                // !!! Обновление типа из подключенного по ответу оборудования
                                if (this._oper == DeviceBaseOperation.RefreshVersion)
                                {
                                    // For RefreshVersion the model takes the type the device
                                    // reports, unless it is Undefined.
                                    if (blockVersion.DeviceTyp != MirevelDeviceTyp.Undefined)
                                        model.Typ = blockVersion.DeviceTyp;
                                }

                                // A matching type pushes the reported version into every block of
                                // the model.
                                if (blockVersion.DeviceTyp == model.Typ)
                                {
                                    foreach (DeviceBlockBase block2 in model.Config.Blocks)
                                    {
                                        block2.SetVerDevice(blockVersion.Hi,
                                                            blockVersion.Lo,
                                                            blockVersion.Lit,
                                                            blockVersion.HwRev,
                                                            blockVersion.SwRev,
                                                            blockVersion.ProcRev);
                                    }

                                    // Следить за изменением версии
                                    if (hiOld != blockVersion.Hi || loOld != blockVersion.Lo || litOld != blockVersion.Lit || hwRevOld != blockVersion.HwRev
                                     || swRevOld != blockVersion.SwRev || procRevOld != blockVersion.ProcRev)
                                    {
                                        // Если идёт чтение или запись - перезаписать операции с блоками
                                        if (this._oper == DeviceBaseOperation.Write || this._oper == DeviceBaseOperation.Read)
                                        {
                                            // When the version changed during a read or write, the
                                            // flags are rebuilt so the marking rules run again
                                            // with blocks that carry the new version.
                                            this._model.RecursiveBlockOperationClear();
                                            this.RecursiveBlockOperationSet(isRead, this.RWBaseRazdel, this.RWBasePkp);
                                        }
                                    }

                                    ExecuteThreadStatusUpdate(-1, "OK");
                                    model.DeviceProbeByVersionRequest = 1;
                                }
                                else
                                {
                                    message = Application.Current.FindResource("wrongType").ToString() + " [" + model.Addr + "] - " + MirevelDevices.GetDesc(model.Typ) + ", " + Application.Current.FindResource("connected").ToString() + " " + MirevelDevices.GetDesc(blockVersion.DeviceTyp);
                                    ExecuteThreadStatusUpdate(-1, message);

                                    // A type mismatch is final: probe 2, the run fails, and the
                                    // method returns false without retrying.
                                    model.DeviceProbeByVersionRequest = 2;
                                    isActionOk = false;

                                    this._allComplete = false;
                                    break;
                                }

                                isVerDone = true;
                            }
                            else
                            {
                                message = this._device.LastError.Message;
                                this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшей прошивкой
                            }
                        }

                        // Проверка типа конфигуратора
                        if (isActionOk && !isStrDone && !this.ResetByAnyTypeOfConfigurator && model.Typ == MirevelDeviceTyp.Cobra4)
                        {
                            // For Cobra4, unless turned off, a strings block stamped with the
                            // device's type and version is read to check which kind of
                            // configurator is connected.
                            block = new DeviceBlockStrings();
                            block.SetTypDevice(model.Typ);
                            DeviceBlockVersion versionBlock = model.Config.BlockVersion;
                            block.SetVerDevice(versionBlock.Hi,
                                               versionBlock.Lo,
                                               versionBlock.Lit,
                                               versionBlock.HwRev,
                                               versionBlock.SwRev,
                                               versionBlock.ProcRev);

                            ExecuteThreadStatusUpdate(0, status + Application.Current.FindResource("readConfType").ToString() + " ...");
                            isActionOk = this._device.ReadConfig(model.Addr, ref block);

                            if (isActionOk)
                            {
                                tries = 0;
                                // A configurator type that fails the check ends the probe as final
                                // with state 3. This stage is not part of the completion test at
                                // the end.
                                if ((block as DeviceBlockStrings).ConfiguratorTypeIsOk())
                                {
                                    ExecuteThreadStatusUpdate(-1, "OK");
                                }
                                else
                                {
                                    message = Application.Current.FindResource("wrongConfType").ToString();
                                    ExecuteThreadStatusUpdate(-1, message);

                                    // Probe state 3 makes RecursiveBlockProcessor report missing
                                    // version information for this model.
                                    model.DeviceProbeByVersionRequest = 3;
                                    isActionOk = false;

                                    this._allComplete = false;
                                    break;
                                }

                                isStrDone = true;
                            }
                            else
                            {
                                message = this._device.LastError.Message;
                                this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшей прошивкой
                            }
                        }

                        // DvnZe stage: on writes the block goes out here, before sub-device
                        // versions are read. Reads and models without the block pass this stage
                        // straight away.
                        if (isActionOk && !isDvnOutDone)
                        {
                            if (!isRead)
                            {
                                if (model.Config.BlockDvnZe != null)
                                {
                                    // Written when marked, and always during WriteRs485.
                                    if (model.Config.BlockDvnZe.IsWrite || this._oper == DeviceBaseOperation.WriteRs485)
                                    {
                                        block = model.Config.BlockDvnZe;
                                        ExecuteThreadStatusUpdate(0, status + Application.Current.FindResource("write").ToString() + " '" + block.Desc + "'...");
                                        isActionOk = this._device.WriteConfig(model.Addr, block);
                                        if (isActionOk)
                                        {
                                            isDvnOutDone = true;

                                            // Для записи - простановка флага записи блока для отличных (IsDirty)
                                            block.IsDirty = false;

                                            tries = 0;
                                            ExecuteThreadStatusUpdate(-1, "OK");

                                            // Unmarked after the write so the block pass does not
                                            // send it again. isDvnOutWasWritten makes the
                                            // sub-device stage wait for the ZE modules.
                                            block.IsWrite = false;
                                            isDvnOutWasWritten = true;
                                        }
                                        else
                                        {
                                            message = this._device.LastError.Message;
                                            this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшей прошивкой
                                        }
                                    }
                                    else
                                    {
                                        isDvnOutDone = true;
                                    }
                                }
                                else
                                {
                                    isDvnOutDone = true;
                                }
                            }
                            else
                            {
                                isDvnOutDone = true;
                            }
                        }

                        // The RS-485 stage applies only to top-level devices other than MSK-77 and
                        // MARSE.
                        if (model.Typ == MirevelDeviceTyp.MSK7701 || model.Typ == MirevelDeviceTyp.MSK7702 || model.Typ == MirevelDeviceTyp.MARSE || model.Addr > 0)
                            isRsDone = true;

                        if (isActionOk && !isRsDone)
                        {
                            // On reads, the RS-485 block is read and the sub-device tree is
                            // rebuilt from it with SetDevices. Writes just finish the stage.
                            if (isRead && model.Config.BlockRs485 != null)
                            {
                                block = model.Config.BlockRs485;
                                ExecuteThreadStatusUpdate(0, status + Application.Current.FindResource("read").ToString() + " '" + block.Desc + "'...");
                                isActionOk = this._device.ReadConfig(model.Addr, ref block);
                                if (isActionOk)
                                {
                                    // Для чтения - простановка флага для отличных (IsDirty)
                                    block.IsDirty = false;
                                    tries = 0;
                                    ExecuteThreadStatusUpdate(-1, "OK");

                                    // Определение информации о строении модели
                                    model.SetDevices();
                                    // The tree may have changed, so block flags are rebuilt for
                                    // the new sub-devices.
                                    isRsDone = true;

                                    this._model.RecursiveBlockOperationClear();
                                    this.RecursiveBlockOperationSet(isRead, this.RWBaseRazdel, this.RWBasePkp);
                                }
                                else
                                {
                                    message = this._device.LastError.Message;
                                    this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшей прошивкой
                                }
                            }
                            else
                            {
                                isRsDone = true;
                            }

                            // Whenever this stage runs, every sub-device goes back to unprobed so
                            // the next stage reads their versions.
                            foreach (MirevelDeviceModel subModel in model.Devices)
                            {
                                subModel.DeviceProbeByVersionRequest = -1;
                            }
                        }

                        // Sub-device versions are read only for the top-level device.
                        if (model.Addr > 0)
                            isSubDone = true;

                        if (isActionOk && !isSubDone)
                        {
                            // The stage is set done up front. A failure that needs a retry clears
                            // it again.
                            isSubDone = true;
                            // Для составных изделий - считывание версий их компонентов
                            foreach (MirevelDeviceModel subModel in model.Devices)
                            {
                                if (subModel.Config.BlockVersion != null)
                                {
                                    // Only sub-devices still unprobed are read, so a retry skips
                                    // those already settled.
                                    if (subModel.DeviceProbeByVersionRequest == -1)
                                    {
                                        // MirajG2 is always probed. Other sub-devices are probed
                                        // only if the mode is unrestricted or they have marked
                                        // blocks.
                                        if (subModel.Typ == MirevelDeviceTyp.MirajG2
                                         || !isUseBlockAssigned || this.IsModelHasActiveBlocks(subModel))
                                        {
                                            block = subModel.Config.BlockVersion;
                                            status = MirevelDevices.GetDesc(subModel.Typ) + ", " + Application.Current.FindResource("adr").ToString() + " " + subModel.Addr + ". ";
                                            ExecuteThreadStatusUpdate(0, status + Application.Current.FindResource("read").ToString() + " '" + block.Desc + "'...");
                                            // The version block is read at the sub-device's own
                                            // address.
                                            isActionOk = this._device.ReadConfig(subModel.Addr, ref block);

                                            if (isActionOk)
                                            {
                                                tries = 0;
                                                DeviceBlockVersion blockVersion = block as DeviceBlockVersion;
                                                // A match confirms the sub-device, stamps its blocks
                                                // with the version and takes its serial from the
                                                // reply.
                                                if (blockVersion.DeviceTyp == subModel.Typ)
                                                {
                                                    foreach (DeviceBlockBase block2 in subModel.Config.Blocks)
                                                    {
                                                        block2.SetVerDevice(blockVersion.Hi,
                                                                            blockVersion.Lo,
                                                                            blockVersion.Lit,
                                                                            blockVersion.HwRev,
                                                                            blockVersion.SwRev,
                                                                            blockVersion.ProcRev);
                                                    }

                                                    ExecuteThreadStatusUpdate(-1, "OK");
                                                    // Confirmed sub-devices are the only ones
                                                    // RecursiveBlockProcessor reads or writes.
                                                    subModel.DeviceProbeByVersionRequest = 1;
                                                    subModel.Serial = blockVersion.Serial;
                                                }
                                                else
                                                {
                                                    message = Application.Current.FindResource("wrongType").ToString() + " [" + subModel.Addr + "] - " + MirevelDevices.GetDesc(subModel.Typ) + ", " + Application.Current.FindResource("connected").ToString() + " " + MirevelDevices.GetDesc(blockVersion.DeviceTyp);
                                                    ExecuteThreadStatusUpdate(-1, message);

                                                    // A wrong type marks the sub-device with probe state
                                                    // 2 and lets the run go on. Its blocks are then
                                                    // skipped with a type mismatch message.
                                                    subModel.DeviceProbeByVersionRequest = 2;
                                                }
                                            }
                                            else
                                            {
                                                // ZE-03 не отвечает пока не считает Диагностику ОВ
                                                // возможен ответ NAK от устройства - try again or update firmware
                                                string resultErrorText = MsrvCommand.GetText(MsrvCommandResult.RESULT_ERROR);
                                                // An error other than RESULT_ERROR stops the
                                                // sub-device loop and retries the stage. This
                                                // sub-device is still unprobed.
                                                if (resultErrorText != this._device.LastError.Message && (Application.Current.FindResource("fromDevice").ToString() + " " + resultErrorText) != this._device.LastError.Message)
                                                {
                                                    message = this._device.LastError.Message;
                                                    this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшей прошивкой
                                                    isSubDone = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Right after a DvnZe write, RESULT_ERROR means the
                                                    // ZE modules are not ready yet. The stage is retried
                                                    // without using up attempts, at most 10 times.
                                                    if (isDvnOutWasWritten)
                                                    {
                                                        // Ждём обновления Диагностики ОВ
                                                        tries = 0;
                                                        message = Application.Current.FindResource("waitZeVerQuery").ToString() + "...";
                                                        ExecuteThreadStatusUpdate(-1, message);
                                                        this._device.DisconnectIfNotResponding(); // Для совместимости с устаревшей прошивкой
                                                        isSubDone = false;
                                                        // After ten such waits RESULT_ERROR is no longer
                                                        // treated as waiting and becomes final.
                                                        dvnOutWriteFailCounter--;
                                                        if (dvnOutWriteFailCounter <= 0)
                                                            isDvnOutWasWritten = false;
                                                    }
                                                    else
                                                    {
                                                        // Otherwise RESULT_ERROR is final: the sub-device
                                                        // gets probe state 0, its blocks fail later without
                                                        // retries, and the stage goes on.
                                                        tries = 0;
                                                        message = MsrvCommand.GetText(MsrvCommandResult.RESULT_ERROR);
                                                        ExecuteThreadStatusUpdate(-1, message);
                                                        subModel.DeviceProbeByVersionRequest = 0;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Completion needs the version, DvnZe, RS-485 and sub-device stages. The
                        // configurator check is not part of this test.
                        if (isVerDone && isDvnOutDone && isRsDone && isSubDone)
                        {
                            // Если все шаги прошли успешно
                            retVal = true;
                            break;
                        }
                    }
                    else
                    {
                        this._tryCountConnect++;
                        message = this._device.LastError.Message;
                    }

                    // Logs the error of this attempt, with the attempt number after the first try.
                    if (tries == 0)
                    {
                        ExecuteThreadStatusUpdate(-1, message);
                    }
                    else
                    {
                        ExecuteThreadStatusUpdate(-1, message + ", " + Application.Current.FindResource("tries").ToString() + ": " + (tries + 1));
                    }

                    // Waits 500 ms before the next attempt, including after partial progress.
                    Thread.Sleep(500);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Packs a progress code and message into a DeviceBaseStatus and raises it through the
        /// worker's asynchronous callback. OnThreadCallback reads -1 as a result, -2 as a summary
        /// entry, 0 as a step of unknown length and other values as a percentage.
        /// </summary>
        private void ExecuteThreadStatusUpdate(double progress, string message)
        {
            this._thread.RaiseCallbackAsync(new DeviceBaseStatus(progress, message));
        }
    }
}
