/*
 * Shows live monitoring data for one device model in a WPF control, split into collapsible
 * sections. Setting Model runs SetModel, which picks the visible sections from the device type,
 * the protocol and which config blocks are present, and hands the model to each visible child
 * control. A background I/O object runs a refresh cycle; its CallbackUpdateStatistics event lands
 * in _bkgndIo_CallbackUpdateStatistics, which re-pushes Model only to sections that SetModel left
 * visible. Loaded starts the cycle and Unloaded stops it, while a dispatcher timer pauses the
 * cycle after a configured number of minutes and asks the user whether to continue.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SolteRex
{
    /// <summary>
    /// Interaction logic for MonitorPro.Control.xaml
    /// </summary>
    public partial class MonitorProControl : UserControl
    {
        /* Public Properties*/
        #region Properties

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorProControl), new PropertyMetadata(OnModelPropertyChanged));
        /// <summary>
        /// Any assignment, including one from a binding, reaches SetModel through
        /// OnModelPropertyChanged. A null value clears _bkgndIo.ModelBkIo but leaves every
        /// section's visibility as it was.
        /// </summary>
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public MirevelBkgndIo BkgndIo
        {
            get { return _bkgndIo; }
        }

        public string UpdateInfo
        {
            get
            {
                // Falls back to an empty string when _bkgndIo is null; otherwise joins the
                // localized "monTimeAndResult" resource, ": " and the background object's text.
                // The label reads this through DataContext = this and is refreshed by resetting
                // that DataContext.
                return _bkgndIo==null? "" : Application.Current.FindResource("monTimeAndResult").ToString() + ": " + _bkgndIo.UpdateInfo;
            }
        }

        /// <summary>
        /// Read only inside SetModel, where true hides the nets section. It has to be set before
        /// Model is assigned, because changing it alone does not re-run SetModel.
        /// </summary>
        public bool IsOnPkpLevel { get; set; }

        #endregion

        /*Constructor*/
        public MonitorProControl()
        {
            // Created before InitializeComponent because SetModel dereferences _bkgndIo without a
            // null check. It is the only assignment to _bkgndIo, so BkgndIo stays non-null for the
            // life of the control.
            _bkgndIo = new MirevelBkgndIo(BkgndIoMode.MonitorTab);
            _timerRefreshTimeout = null;
            IsOnPkpLevel = false;
            InitializeComponent();
        }

        /*DependencyProperties*/
        #region DependencyProperties

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is null when the property is cleared; SetModel handles that case itself.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            ((MonitorProControl)sender).SetModel(model);
        }

        #endregion

        /*Private functions*/
        #region private functions

        private void SetModel(MirevelDeviceModel model)
        {
            // Assigned before the null check, so the background object also receives a null model.
            _bkgndIo.ModelBkIo = model;
            if (model != null)
            {
                // Блокдин-общие измерения
                if (model.Typ == MirevelDeviceTyp.BlokDin3 ||
                    model.Typ == MirevelDeviceTyp.BlokDin3KM ||
                    model.Typ == MirevelDeviceTyp.SMIU ||
                    model.Typ == MirevelDeviceTyp.BlokDinKM ||
                    model.Typ == MirevelDeviceTyp.Modem ||
                    model.Typ == MirevelDeviceTyp.PKSPIU ||
                    model.Typ == MirevelDeviceTyp.Mars200 ||
                    model.Typ == MirevelDeviceTyp.Mars200_Var2)
                {
                    // For the listed types the common section is hidden and its child keeps
                    // whatever model it had before. Every other type gets the model first and is
                    // then shown.
                    PART_expanderCommon.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PART_monitorCommonControl.Model = model;
                    PART_expanderCommon.Visibility = Visibility.Visible;
                }
                // Блокдин-сети питания
                if (model.Typ == MirevelDeviceTyp.BlokDin3KM ||
                    model.Typ == MirevelDeviceTyp.SMIU ||
                    model.Typ == MirevelDeviceTyp.BlokDinKM ||
                    model.Typ == MirevelDeviceTyp.Modem ||
                    model.Typ == MirevelDeviceTyp.PKS_Var4 ||
                    model.Typ == MirevelDeviceTyp.PKIP_Var01 ||
                    model.Typ == MirevelDeviceTyp.PKIP_Var02 ||
                    model.Typ == MirevelDeviceTyp.SPI_Err ||
                    model.Typ == MirevelDeviceTyp.SPI_Err_2 ||
                    model.Typ == MirevelDeviceTyp.PKSPIU ||
                    model.Typ == MirevelDeviceTyp.Mars200GP)
                {
                    PART_expanderPower.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PART_monitorPowerControl.Model = model;
                    PART_expanderPower.Visibility = Visibility.Visible;
                }
                // Блокдин-сети интерфейсов
                if (IsOnPkpLevel || model.Typ == MirevelDeviceTyp.SV101_0x080176)
                {
                    PART_expanderNets.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The child's _modelLast is cleared only on this path; the refresh callback
                    // assigns Model to the same child without clearing it.
                    PART_monitorNetsControl._modelLast = null;
                    PART_monitorNetsControl.Model = model;
                    PART_expanderNets.Visibility = Visibility.Visible;
                }
                // Блокдин-шлейфы
                if (model.Typ == MirevelDeviceTyp.PAK12_0x05012A ||
                    model.Typ == MirevelDeviceTyp.PAK12_0x050142 ||
                    model.Typ == MirevelDeviceTyp.BlokDin3KM ||
                    model.Typ == MirevelDeviceTyp.SMIU ||
                    model.Typ == MirevelDeviceTyp.BlokDinKM ||
                    model.Typ == MirevelDeviceTyp.Modem ||
                    model.Typ == MirevelDeviceTyp.SPI_Err ||
                    model.Typ == MirevelDeviceTyp.SPI_Err_2 ||
                    model.Typ == MirevelDeviceTyp.PKSPIU ||
                    model.Typ == MirevelDeviceTyp.Mars200 ||
                    model.Typ == MirevelDeviceTyp.Mars200_Var2 ||
                    model.Typ == MirevelDeviceTyp.SVP01)
                {
                    PART_expanderShls.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PART_monitorShlControl.Model = model;
                    PART_expanderShls.Visibility = Visibility.Visible;
                }
                // Блокдин-шлейфы SKP12
                if (model.Typ == MirevelDeviceTyp.BlokDin3V2 || model.Typ == MirevelDeviceTyp.TelemEasy)
                {
                    if (model.Config.BlockDvn.Proto == MirevelProto.Skp12)
                    {
                        // The flag is set before Model, so it is already in place when the child
                        // receives the model.
                        PART_monitorShlSKP12Control.IsForExtensionDevice = true;
                        PART_monitorShlSKP12Control.Model = model;
                        PART_expanderShlsSKP12.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PART_expanderShlsSKP12.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    PART_expanderShlsSKP12.Visibility = Visibility.Collapsed;
                }
                // Блокдин-радиоканальные извещатели
                if (model.Typ == MirevelDeviceTyp.SMIU_2 ||
                    model.Typ == MirevelDeviceTyp.PAK12_0x05012A ||
                    model.Typ == MirevelDeviceTyp.SMIU_3 ||
                    model.Typ == MirevelDeviceTyp.SMIU_4 ||
                    model.Typ == MirevelDeviceTyp.SMIU_5 ||
                    model.Typ == MirevelDeviceTyp.SV101_0x080176 ||
                    model.Typ == MirevelDeviceTyp.SMIU_Chip2_Smiu_2 ||
                    model.Typ == MirevelDeviceTyp.SMIU_6 ||
                    model.Typ == MirevelDeviceTyp.SMIU_7 ||
                    model.Typ == MirevelDeviceTyp.Mars200 ||
                    model.Typ == MirevelDeviceTyp.Mars200_Var2 ||
                    model.Typ == MirevelDeviceTyp.SMIU_8 ||
                    model.Typ == MirevelDeviceTyp.SMIU_9 ||
                    model.Typ == MirevelDeviceTyp.SPI_Err_3 ||
                    model.Typ == MirevelDeviceTyp.SV101_0x080160 ||
                    model.Typ == MirevelDeviceTyp.PKS_P20_Var1 ||
                    model.Typ == MirevelDeviceTyp.SPI_Err ||
                    model.Typ == MirevelDeviceTyp.SPI_Err_2 ||
                    (model.Typ == MirevelDeviceTyp.BlokDin3V2 && model.Config.BlockDvn.Proto == MirevelProto.Skp13) ||
                    model.Typ == MirevelDeviceTyp.PKSPIU ||
                    model.Typ == MirevelDeviceTyp.CPTS ||
                    (model.Typ == MirevelDeviceTyp.TelemEasy && model.Config.BlockDvn.Proto == MirevelProto.Skp15) ||
                    (model.Typ==MirevelDeviceTyp.PKSPIU_Var5 && model.Config.BlockDvn.Proto == MirevelProto.Skp15)
                    )
                {
                    // Passing false skips statistics and bad-level counting; those run only from
                    // the RefreshSensors callback.
                    SetModelForRadioSensors(model, false);
                    PART_expanderRielta.Visibility = Visibility.Visible;
                }
                else
                {
                    PART_expanderRielta.Visibility = Visibility.Collapsed;
                }
                // Блокдин-выходы всех типов
                if(model.Config.BlockOutputs != null || model.Config.BlockOutputs2 != null || model.Config.BlockOutputs2Remote != null || model.Config.BlockOutputsMars != null || model.Typ == MirevelDeviceTyp.Mars200GP)
                {
                    PART_monitorOutputsControl.Model = model;
                    PART_expanderOuts.Visibility = Visibility.Visible;
                }
                else
                {
                    PART_expanderOuts.Visibility = Visibility.Collapsed;
                }                    
                // Блокдин-выходы SKP12
                if (model.Typ == MirevelDeviceTyp.BlokDin3V2 || model.Typ == MirevelDeviceTyp.TelemEasy)
                {
                    if (model.Config.BlockDvn.Proto == MirevelProto.Skp12)
                    {
                        PART_monitorOutputsSKP12Control.IsForExtensionDevice = true;
                        PART_monitorOutputsSKP12Control.Model = model;
                        PART_expanderOutsSKP12.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PART_expanderOutsSKP12.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    PART_expanderOutsSKP12.Visibility = Visibility.Collapsed;
                }
                // Блокдин-дополнительные 
                if (model.Config.BlockDallas != null || (model.Config.BlockTelemEasy != null && model.Config.BlockTelemEasy.IsSupportedByFirmware))
                {
                    PART_monitorTempControl.Model = model;
                    PART_expanderTemp.Visibility = Visibility.Visible;
                    // The header is replaced by the localized "monMeas" text every time this
                    // section is shown.
                    PART_expanderTemp.Header = Application.Current.FindResource("monMeas").ToString();
                }
                else
                {
                    PART_expanderTemp.Visibility = Visibility.Collapsed;
                }
                // Assigning the same object again would not refresh the bindings, so clearing
                // first makes the label re-read UpdateInfo.
                PART_labelUpdateInfo.DataContext = null;
                PART_labelUpdateInfo.DataContext = this;
            }
        }
        /// <summary>
        /// For PKSPIU the radio-sensor control receives model.DeviceSti instead of the device
        /// itself, and statistics are taken from that sub-model too. Only a call with
        /// isUpdatedFromThread true records a statistics sample and updates the bad-level counters
        /// before the model is passed on.
        /// </summary>
        void SetModelForRadioSensors(MirevelDeviceModel model, bool isUpdatedFromThread)
        {
            MirevelDeviceModel modelDevRieltaCoord = model;
            if (model.Typ == MirevelDeviceTyp.PKSPIU)
            {
                modelDevRieltaCoord = model.DeviceSti;
            }
            if (isUpdatedFromThread)
            {
                // Both the sample and the counting are skipped when the sensor block is null or
                // has no entries.
                if (modelDevRieltaCoord.Diag.BlockRielta != null && (modelDevRieltaCoord.Diag.BlockRielta).Count > 0)
                {
                    if (modelDevRieltaCoord.RadioStatIsEnabled)
                    {
                        RadioStatisticSample sample = new RadioStatisticSample();
                        sample.SensorValid = modelDevRieltaCoord.GetDiagRadioSensorsCount();
                        // Caps the sample at 66 entries: with 80 sensors reported, only
                        // Devs[0..65] are copied; with 10, all 10 are copied. The copy loop reads
                        // Devs by index up to SensorValid.
                        if (sample.SensorValid > 66)
                            sample.SensorValid = 66;
                        for (int i = 0; i < sample.SensorValid; i++)
                        {
                            sample.StatisticAdrLog[i] = modelDevRieltaCoord.Diag.BlockRielta.Devs[i].AdrLog;
                            sample.StatisticRssi[i] = modelDevRieltaCoord.Diag.BlockRielta.Devs[i].Rssi;
                        }
                        modelDevRieltaCoord.RadioStatSampleInsert(sample);
                    }
                    // Compares the setting with the exact literal "Да"; any other value turns the
                    // counting off.
                    if (Program.Config.RssiGraphEnable == "Да")
                    {
                        // Iterates over Count rather than the capped SensorValid, so every device
                        // is checked. Each RefreshSensors callback adds one to a device's counter
                        // while its RSSI is judged bad.
                        for (int i = 0; i < modelDevRieltaCoord.Diag.BlockRielta.Count; i++)
                        {
                            //Подсчет частоты плохого уровня извещателей
                            if (modelDevRieltaCoord.Config.BlockDvn.IsRssiBad(modelDevRieltaCoord.Diag.BlockRielta.Devs[i].Rssi))
                            {
                                modelDevRieltaCoord.Diag.BlockRielta.Devs[i].BadLevelCounter++;
                            }
                        }
                    }
                }
            }
            PART_monitorRieltaControl.Model = modelDevRieltaCoord;

        }

        /// <summary>
        /// Subscribed in BkgndIoStart and removed in BkgndIoStop. Each operation refreshes only the
        /// sections whose expanders are visible, for example RefreshZe updates both the loops and
        /// the common section. Nothing happens while Model is null.
        /// </summary>
        private void _bkgndIo_CallbackUpdateStatistics(DeviceBaseOperation oper)
        {
            if (Model != null)
            {
                switch (oper)
                {
                    case DeviceBaseOperation.RefreshTamper://обработка событий вскрытия
                        if (PART_expanderCommon.Visibility == Visibility.Visible)
                        {
                            PART_monitorCommonControl.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshPower:
                        if (PART_expanderPower.Visibility == Visibility.Visible)
                        {
                            PART_monitorPowerControl.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshNets:
                    case DeviceBaseOperation.RefreshBalance:
                    case DeviceBaseOperation.RefreshEth:
                    case DeviceBaseOperation.RefreshWiFi:
                        if (PART_expanderNets.Visibility == Visibility.Visible)
                        {
                            PART_monitorNetsControl.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshShl:
                        if (PART_expanderShls.Visibility == Visibility.Visible)
                        {
                            PART_monitorShlControl.Model = Model;
                        }
                        if (PART_expanderShlsSKP12.Visibility == Visibility.Visible)
                        {
                            PART_monitorShlSKP12Control.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshZe:
                        if (PART_expanderShls.Visibility == Visibility.Visible)
                        {
                            PART_monitorShlControl.Model = Model;
                        }
                        if (PART_expanderCommon.Visibility == Visibility.Visible)
                        {
                            PART_monitorCommonControl.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshSensors:
                        if (PART_expanderRielta.Visibility == Visibility.Visible)
                        {
                            // The only caller passing true, so radio statistics accumulate once
                            // per RefreshSensors callback.
                            SetModelForRadioSensors(Model, true);
                        }
                        if (PART_expanderShlsSKP12.Visibility == Visibility.Visible)
                        {
                            PART_monitorShlSKP12Control.Model = Model;
                        }
                        if (PART_expanderOutsSKP12.Visibility == Visibility.Visible)
                        {
                            PART_monitorOutputsSKP12Control.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshOuts:
                        if (PART_expanderOuts.Visibility == Visibility.Visible)
                        {
                            PART_monitorOutputsControl.Model = Model;
                        }
                        if (PART_expanderOutsSKP12.Visibility == Visibility.Visible)
                        {
                            PART_monitorOutputsSKP12Control.Model = Model;
                        }
                        break;
                    case DeviceBaseOperation.RefreshExDs18:
                    case DeviceBaseOperation.RefreshTemp:
                    case DeviceBaseOperation.ReadTelemExDiag:
                        if (PART_expanderTemp.Visibility == Visibility.Visible)
                        {
                            PART_monitorTempControl.Model = Model;
                        }
                        break;
                    default:
                        break;
                }
                // Runs for every operation, including unmatched ones, so the update-info text is
                // re-read after each callback.
                PART_labelUpdateInfo.DataContext = null;
                PART_labelUpdateInfo.DataContext = this;
            }
        }

        #endregion

        /*Private - code-behind*/
        #region code-behind

        MirevelBkgndIo _bkgndIo;
        /// <summary>
        /// Null whenever no pause timer is running. RefreshTimerStop sets it back to null, so each
        /// start builds a new timer.
        /// </summary>
        private DispatcherTimer _timerRefreshTimeout;
        //Opt control cycle refresh       
        public void BkgndIoStart()
        {
            // Subscribes the handler and starts the cycle only when no refresh is already in
            // progress, which guards against attaching the handler twice.
            if (!_bkgndIo.IsRefreshInProgress)
            {
                _bkgndIo.CallbackUpdateStatistics += _bkgndIo_CallbackUpdateStatistics;
                _bkgndIo.RefreshCycleStart();
            }

            // Stopping first matters because RefreshTimerStart does nothing when a timer exists.
            // This makes every call restart the countdown with the full interval.
            RefreshTimerStop();
            // When mirevel.ini exists in the program directory, no pause timer is started and
            // refreshing continues until the control stops it.
            if (!File.Exists(Program.DirName + "\\mirevel.ini"))
                RefreshTimerStart();
        }

        public void BkgndIoStop()
        {
            // The timer is stopped unconditionally, but the handler is removed only while a
            // refresh is in progress, mirroring the guard in BkgndIoStart.
            RefreshTimerStop();
            if (_bkgndIo.IsRefreshInProgress)
            {
                _bkgndIo.CallbackUpdateStatistics -= _bkgndIo_CallbackUpdateStatistics;
                _bkgndIo.RefreshCycleStop();
            }
        }

        private void RefreshTimerStart()
        {
            if (_timerRefreshTimeout == null)
            {
                _timerRefreshTimeout = new DispatcherTimer();

                // Minutes from the config, with 10 as the default passed to ToIntEx, clamped to
                // 1..60. A value of 0 becomes 1 minute (60 s), and 90 becomes 60 minutes (3600 s).
                // The seconds argument may exceed 59 because TimeSpan normalizes it into minutes
                // and hours.
                int time = ExtensionString.ToIntEx(Program.Config.MonRefreshPeriod, 10);
                if (time < 1) time = 1;
                if (time > 60) time = 60;
                _timerRefreshTimeout.Interval = new TimeSpan(
                   0,   //dayse
                   0,   //hour
                   0,   //minutes
                   60 * time,//seconds
                   0);  //miliseconds
                _timerRefreshTimeout.Tick += OnRefreshTimeout;
                _timerRefreshTimeout.Start();
            }
        }
        private void RefreshTimerStop()
        {
            if (_timerRefreshTimeout != null)
            {
                _timerRefreshTimeout.Stop();
                // Detaching the handler before dropping the reference ensures a stale timer can no
                // longer call OnRefreshTimeout.
                _timerRefreshTimeout.Tick -= OnRefreshTimeout;
                _timerRefreshTimeout = null;
            }
        }

        private void OnRefreshTimeout(object sender, EventArgs e)
        {
            // Stops the cycle and the timer before showing the dialog, so nothing refreshes while
            // the message is open. The refresh restarts only when the result is OK; otherwise it
            // stays stopped until BkgndIoStart is called again.
            BkgndIoStop();
            if (WindowMessageBox.ShowInformation(Application.Current.FindResource("toRefreshMonitor").ToString()) == MessageBoxResult.OK)
            {
                BkgndIoStart();
            }
        }

        private void monitorProControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A control that loads while not visible does not start refreshing; BkgndIoStart is
            // public so a caller can start it later.
            if (this.IsVisible)
            {
                BkgndIoStart();
            }
        }

        private void monitorProControl_Unloaded(object sender, RoutedEventArgs e)
        {
            BkgndIoStop();
        }

        public void ReleaseViewModelsForLanguageChange()
        {            
            // Only raises the IsRefreshLang flag on the background object. The refresh cycle
            // itself keeps running.
            if(_bkgndIo!=null)
            {
                _bkgndIo.IsRefreshLang = true;
            }
        }
        #endregion
    }
}
