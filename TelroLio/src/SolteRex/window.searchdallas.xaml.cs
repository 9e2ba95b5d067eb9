/*
 * Shows a dialog for choosing a temperature sensor that the model does not use yet. The
 * constructor records the sensor IDs already assigned to slots 1 to 31. On load, models with
 * BlockTelemEasy, or BlockTelemEx without BlockDallas, get only their radio sensors listed; every
 * other model starts a background search over the device connection. The worker thread fills
 * _foundDs, and the UI thread then rebuilds ItemsDs, marking each found sensor with the slot that
 * already uses it. Choosing a free sensor sets SelectedRomId and SelectedGid, and the caller reads
 * AllComplete after closing to learn whether the choice succeeded. UseSensorTitleConverter turns
 * UseSensor into the row's display values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteRex {
    /// <summary>
    /// Logica di interazione per WindowSearchDallas.xaml
    /// </summary>
    public partial class WindowSearchDallas : Window {
        /// <summary>
        /// Bound list shown to the user, rebuilt from _foundDs by ItemsDsListRebuild.
        /// </summary>
        ObservableCollection<WindowSearchDallasItem> _itemsDs;

        /// <summary>
        /// Датчики, найденные Поиском
        /// </summary>
        List<WindowSearchDallasItem> _foundDs;

        /// <summary>
        /// Датчики, используемые в проекте
        /// </summary>
        List<WindowSearchDallasItem> _currentDs;

        /// <summary>
        /// Non-null only while a search thread runs; StartThread uses this to refuse a second
        /// search.
        /// </summary>
        ModuleThreadBase _thread;
        MirevelDeviceModel _model;
        MirevelDeviceConnect _device;

        /// <summary>
        /// Set when a search or the radio listing succeeds and cleared on cancel, Escape, a
        /// rejected selection, or any close not made through a valid selection.
        /// </summary>
        bool _allComplete;
        /// <summary>
        /// Set only when a free sensor was chosen; Window_Closing keeps _allComplete only if this
        /// is true.
        /// </summary>
        bool _allCompleteByOk;

        public ObservableCollection<WindowSearchDallasItem> ItemsDs {
            get { return _itemsDs; }
        }

        public bool AllComplete {
            get { return _allComplete; }
        }

        /// <summary>
        /// Zero, along with SelectedGid, unless a sensor not yet in use was chosen.
        /// </summary>
        public UInt64 SelectedRomId;
        public byte SelectedGid;

        /// <summary>
        /// Each non-empty sensor ID in slots 1 to 31 becomes an entry with Index set to its slot
        /// number. ItemsDsListRebuild later matches found sensors against these by their ID
        /// strings.
        /// </summary>
        public WindowSearchDallas(MirevelDeviceModel model) {
            _currentDs = new List<WindowSearchDallasItem>();
            _allComplete = false;
            _allCompleteByOk = false;

            _model = model;
            if (_model != null) {
                for (int i = 1; i < 32; i++) {
                    string str = _model.TemperatureSensorGetID(i);
                    if (str != "")
                        _currentDs.Add(new WindowSearchDallasItem(i, 0, 0, 0, str));
                    }
                }

            _thread = null;
            _device = null;
            _itemsDs = new ObservableCollection<WindowSearchDallasItem>();
            _foundDs = new List<WindowSearchDallasItem>();
            InitializeComponent();

            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (_model != null) {
                // These configurations have no wired-sensor search, so the search controls are
                // hidden and only sensors from AppendLiviSensorsToFoundDs are offered, with the
                // result marked complete at once.
                if (_model.Config.BlockTelemEasy != null || (_model.Config.BlockTelemEx != null && _model.Config.BlockDallas == null)) {
                    buttonSearch.Visibility = Visibility.Collapsed;
                    progressBarSearch.Visibility = Visibility.Collapsed;
                    AppendLiviSensorsToFoundDs();
                    ItemsDsListRebuild();
                    _allComplete = true;
                    return;
                }
            }
            StartThread();
        }

        /// <summary>
        /// Stops any running search. Unless a valid selection set _allCompleteByOk, the dialog
        /// reports failure however it was closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            StopThread();
            if (_allCompleteByOk == false) {
                _allComplete = false;
            }
        }

        void StartThread() {
            if (_thread == null) {
                _thread = new ModuleThreadBase("ReadDallasSensors", ExecuteThread);
                _thread.Finished += OnThreadFinished;
                _thread.Callback += OnThreadCallback;
                // The thread is given the UI culture so that resource strings it looks up and the
                // messages it raises match the window's language; the button stays disabled until
                // the thread finishes or is stopped.
                _thread.StartThread(System.Threading.Thread.CurrentThread.CurrentUICulture);
                progressBarSearch.IsIndeterminate = true;
                buttonSearch.IsEnabled = false;
                buttonSearch.Content = "Идет поиск...";
            }
        }

        void StopThread() {
            if (_thread != null) {
                // Detaches Finished before stopping so OnThreadFinished is not called for a thread
                // the window has already dropped.
                _thread.Finished -= OnThreadFinished;
                _thread.StopThread();
                _thread = null;
                progressBarSearch.IsIndeterminate = false;
                buttonSearch.IsEnabled = true;
                buttonSearch.Content = Application.Current.FindResource("search")?.ToString();
            }
        }

        /// <summary>
        /// Only string payloads are treated as error text to show to the user; other data is
        /// ignored.
        /// </summary>
        void OnThreadCallback(object sender, object data) {
            string s = data as string;
            if (s != null) {
                WindowMessageBox.ShowError(s);
            }
        }

        void OnThreadFinished(object sender, object data) {
            _thread = null;
            progressBarSearch.IsIndeterminate = false;
            buttonSearch.IsEnabled = true;
            buttonSearch.Content = Application.Current.FindResource("search")?.ToString();
        }

        /// <summary>
        /// Runs on the search thread. It gets or reuses a connection, connects with the thread's
        /// interrupt event so connecting can be aborted, then polls SearchTemperatureSensors every
        /// 300 ms until it returns data, a real error occurs, or the thread is stopped or
        /// interrupted. Afterwards it fills _foundDs and has the UI thread rebuild the list.
        /// </summary>
        void ExecuteThread() {
            _allComplete = false;
            DallasRomId[] di = null;

            // The current connection is passed in, so a later search can reuse the connection it
            // returns.
            _device = _model.GetDeviceConnect(_device);
            if (_device == null) {
                _thread.RaiseCallbackAsync(_model.GetDeviceConnectNullReason());
                return;
            }
            if (_device.IsConnected == false) {
                _device.Connect(_model.Typ, _model.Serial, _thread.EventInterruptThread);
            }

            if (_device.IsConnected) {
                int n = 0;
                while (_thread.IsRun) {
                    di = _device.SearchTemperatureSensors();
                    if (di != null) {
                        break;
                    } else {
                        // A failure whose message equals the "devResCmdExe" resource is retried
                        // after the wait. A message containing the "modResOperCancel" text ends
                        // the loop quietly, and any other message is reported to the user before
                        // the loop ends.
                        if (_device.LastError.Message != Application.Current.FindResource("devResCmdExe").ToString()) {
                            if (_device.LastError.Message.Contains(Application.Current.FindResource("modResOperCancel").ToString())) {
                                break;
                            } else {
                                _thread.RaiseCallbackAsync(_device.LastError.Message);
                                break;
                            }
                        }
                    }
                    // Waits 300 ms between attempts; the wait ending because of the interrupt
                    // event stops the search.
                    if (_thread.WaitEvent(300) == ThreadWaitResult.Event)
                        break;
                    n++;
                }
                if (di != null) {
                    // The result is accepted only as exactly eight entries; zero entries are
                    // skipped and each remaining one becomes a found sensor tagged with the Air
                    // group.
                    if (di.Length == 8) {
                        _allComplete = true;
                        _foundDs.Clear();
                        for (int i = 0; i < 8; i++) {
                            if (di[i].Value64 != 0) {
                                _foundDs.Add(new WindowSearchDallasItem(0, di[i].Value64, 0, (byte)MirevelDeviceModelConst.KeysTipsIndex.Air, _model.TemperatureSensorGetStrDallas(di[i].Value64)));
                            }
                        }
                        // Radio sensors are added after the wired ones, so they appear last in the
                        // list.
                        AppendLiviSensorsToFoundDs();
                        // ItemsDs is bound to the UI, so the list is rebuilt through the
                        // dispatcher rather than from this worker thread.
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            ItemsDsListRebuild();
                        }));
                    } else {
                        _thread.RaiseCallbackAsync("Неправильный формат датчиков температуры");
                    }
                }
            }
            else {
                // Connection failures are reported unless the message shows the operation was
                // cancelled.
                if (!_device.LastError.Message.Contains(Application.Current.FindResource("modResOperCancel").ToString())) {
                    _thread.RaiseCallbackAsync(_device.LastError.Message);
                }
            }
            if (_device != null) {
                // Connections other than USB are closed after the search; USB connections stay
                // open.
                if (_device.ConnectTyp != DeviceConnectTyp.USB && _device.IsConnected)
                    _device.Disconnect(false);
                // If the connection is marked locked, the flag is cleared and its Lock monitor is
                // released.
                if (_device.IsLocked) {
                    _device.IsLocked = false;
                    Monitor.Exit(_device.Lock);
                }
            }
        }

        /// <summary>
        /// Добавить в список найденных датчиков температуры, датчики, созданные по радио [С-Лайв]. Модели [Телеметрия-EX/Телеметрия-М]
        /// </summary>
        void AppendLiviSensorsToFoundDs() {
            // Only BlockTelemEx or BlockTelemEasy models have radio sensors to add.
            if (_model.Config.BlockTelemEx != null || _model.Config.BlockTelemEasy != null) {
                int count = _model.GetRadioSensorsAbsoluteCount();
                for (int i = 0; i < count; i++) {
                    // Builds an ID from the radio sensor number shifted into the second byte, with
                    // low byte 3, 4 or 5; for sensor 2 the first ID is 0x203. IDs ending in 4 and
                    // 5 are tried only when the one ending in 3 has a non-empty string.
                    UInt64 rom = (UInt64)(i << 8) | 0x03;
                    string s = _model.TemperatureSensorGetStrLivi(rom);
                    if (s != "") {
                        _foundDs.Add(new WindowSearchDallasItem(0, rom, 0, (byte)MirevelDeviceModelConst.KeysTipsIndex.TelemEx, s));

                        rom = (UInt64)(i << 8) | 0x04;
                        s = _model.TemperatureSensorGetStrLivi(rom);
                        if (s != "")
                            _foundDs.Add(new WindowSearchDallasItem(0, rom, 0, (byte)MirevelDeviceModelConst.KeysTipsIndex.TelemEx, s));

                        rom = (UInt64)(i << 8) | 0x05;
                        s = _model.TemperatureSensorGetStrLivi(rom);
                        if (s != "")
                            _foundDs.Add(new WindowSearchDallasItem(0, rom, 0, (byte)MirevelDeviceModelConst.KeysTipsIndex.TelemEx, s));
                    }
                }
            }
        }

        /// <summary>
        /// For each found sensor, a linear search through _currentDs compares non-empty ID strings;
        /// on a match, UseSensor becomes that slot number, otherwise it stays -1. Rows are
        /// renumbered from 1 in found order, so the third found sensor gets Index 3.
        /// </summary>
        void ItemsDsListRebuild() {
            _itemsDs.Clear();

            int addIndex = 0;
            for (int i = 0; i < _foundDs.Count; i++) {
                WindowSearchDallasItem f1 = _foundDs[i];
                int useSensor = -1;
                for (int j = 0; j < _currentDs.Count; j++) {
                    WindowSearchDallasItem f2 = _currentDs[j];
                    if (f2.RomIdStr != "" && f2.RomIdStr == f1.RomIdStr) {
                        useSensor = f2.Index;
                        break;
                    }
                }
                _itemsDs.Add(new WindowSearchDallasItem(++addIndex, f1.RomId.Value64, useSensor, f1.GidOfSensor, f1.RomIdStr));
            }
        }

        /// <summary>
        /// A sensor already in use causes a warning and closes the dialog as failed. With no row or
        /// several rows selected, the dialog closes without setting _allCompleteByOk, so
        /// Window_Closing reports failure. Only a single free sensor sets the selection and keeps
        /// AllComplete.
        /// </summary>
        void ItemsDsApplySelection() {
            SelectedRomId = 0;
            SelectedGid = 0;

            if (listView1.SelectedItems.Count == 1) {
                WindowSearchDallasItem i = listView1.SelectedItems[0] as WindowSearchDallasItem;
                if (i != null) {
                    if (i.UseSensor == -1) {
                        SelectedRomId = i.RomId.Value64;
                        SelectedGid = i.GidOfSensor;
                    } else {
                        WindowMessageBox.ShowWarning("Ошибка добавления, выбранный датчик уже используется.");
                        _allComplete = false;
                        Close();
                        return;
                    }
                    _allCompleteByOk = true;
                }
            }
            Close();
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e) {
            StartThread();
        }

        private void OkClick(object sender, RoutedEventArgs e) {
            ItemsDsApplySelection();
        }

        private void CancelClick(object sender, RoutedEventArgs e) {
            _allComplete = false;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                _allComplete = false;
                Close();
            }
        }

        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            ItemsDsApplySelection();
            e.Handled = true;
        }
    }

    /// <summary>
    /// One row of the sensor list. UseSensor is -1 for a free sensor or otherwise the slot number
    /// already using it.
    /// </summary>
    public class WindowSearchDallasItem {
        public int Index { get; set; }

        public DallasRomId RomId { get; set; }

        public int UseSensor { get; set; }

        public byte GidOfSensor { get; set; }

        public string RomIdStr { get; set; }

        public WindowSearchDallasItem() {
        }

        public WindowSearchDallasItem(int index, UInt64 romId, int useSensor, byte gidOfSensor, string romIdStr) {
            Index = index;
            RomId = new DallasRomId(romId);
            UseSensor = useSensor;
            GidOfSensor = gidOfSensor;
            RomIdStr = romIdStr;
        }
    }



    /// <summary>
    /// ConverterParameter selects the result: "0" gives the "used" label text, "1" a bool, "2" a
    /// Visibility, "3" a brush, "4" a font weight and "5" a font style, each depending on whether
    /// the value is -1 (free). Any other parameter yields null.
    /// </summary>
    public class UseSensorTitleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string s = (string)parameter;
            int i = (int)value;

            if (s == "0") {
                if (i != -1) {
                    // For slot 3 this gives the "added" resource, " (", the "measurementSmall"
                    // resource and "3)"; free sensors get an empty label.
                    return Application.Current.FindResource("added")?.ToString() + " (" + Application.Current.FindResource("measurementSmall")?.ToString() + i.ToString() + ")";
                } else {
                    return "";
                }
            } else if (s == "1") {
                if (i == -1)
                    return true;
                else
                    return false;
            } else if (s == "2") {
                if (i == -1)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            } else if (s == "3") {
                if (i == -1)
                    return Brushes.Black;
                else
                    return Brushes.Gray;
            }
            else if (s == "4") {
                if (i == -1)
                    return System.Windows.FontWeights.Bold;
                else
                    return System.Windows.FontWeights.Normal;
            } else if (s == "5") {
                if (i == -1)
                    return System.Windows.FontStyles.Normal;
                else
                    return System.Windows.FontStyles.Italic;
            }
            return null;
        }
        /// <summary>
        /// Binding back from the view is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

    }
}
