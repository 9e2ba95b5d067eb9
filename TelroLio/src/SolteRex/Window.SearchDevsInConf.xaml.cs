/*
 * Shows a dialog listing the devices held by the device manager, filtered by the text typed into
 * the search box, and lets the user pick one. The constructor sets the window as its own
 * DataContext so the XAML can bind to ItemsDevs. Loaded copies any preset TxtSearch into the box
 * and fills the list, and every key release clears the list and refills it. OK or a double-click
 * stores the single selected row in SelectedDev and closes with DialogResult true; Cancel or
 * Escape closes with false.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace SolteRex {
    /// <summary>
    /// Логика взаимодействия для WindowSearchDevsInConf.xaml
    /// </summary>
    public partial class WindowSearchDevsInConf : Window {
        ObservableCollection<WindowSearchDevsInConfItem> _itemsDevs;
        MirevelDeviceManager _deviceManager;

        /// <summary>
        /// Set by FillSelection when OK or a double-click closes the dialog; null unless exactly
        /// one row was selected.
        /// </summary>
        public WindowSearchDevsInConfItem SelectedDev;
        /// <summary>
        /// The caller may set this before showing the dialog so the search box starts prefilled;
        /// Loaded copies it into the box.
        /// </summary>
        public string TxtSearch;

        public ObservableCollection<WindowSearchDevsInConfItem> ItemsDevs {
            get { return _itemsDevs; }
        }

        public WindowSearchDevsInConf(MirevelDeviceManager deviceManager) {
            _deviceManager = deviceManager;
            _itemsDevs = new ObservableCollection<WindowSearchDevsInConfItem>();
            TxtSearch = "";
            InitializeComponent();

            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            DataContext = this;
        }

        private void windowSearchDevsInConf_Loaded(object sender, RoutedEventArgs e) {
            PART_textEditSearch.Text = TxtSearch;
            UpdateDevFoundList();
            PART_textEditSearch.Focus();
        }

        private void OkClick(object sender, RoutedEventArgs e) {
            FillSelection();
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                DialogResult = false;
            }
        }

        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            FillSelection();
            DialogResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// Clears the previous choice first, so no selection or a multi-row selection leaves
        /// SelectedDev null.
        /// </summary>
        void FillSelection() {
            SelectedDev = null;
            if (listView1.SelectedItems.Count == 1) {
                SelectedDev = listView1.SelectedItems[0] as WindowSearchDevsInConfItem;
            }
        }

        /// <summary>
        /// Appends matches to _itemsDevs without clearing it, so callers clear the list first. With
        /// non-empty text, each device is added at most once: either through the serial-prefix test
        /// or through the name test.
        /// </summary>
        void UpdateDevFoundList() {
            if (TxtSearch != null && TxtSearch.Length > 0) {
                foreach (var i in _deviceManager.Models) {
                    // The text is treated as a serial number only when converting it with
                    // ToUInt32Ex in base 10 and back to a string gives the same text.
                    if (ExtensionString.ToUInt32Ex(TxtSearch, 10).ToString() == TxtSearch) {
                        // The serial must start with the text; on a match, continue skips the name
                        // test so the device is not added twice.
                        if (i.Serial.ToString().IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase) == 0) {
                            _itemsDevs.Add(new WindowSearchDevsInConfItem(i.Serial, i.ObjName, i.Desc));
                            continue;
                        }
                    }
                    // Otherwise the device matches if its object name contains the text anywhere,
                    // ignoring case.
                    if (i.ObjName.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase) > -1) {
                        _itemsDevs.Add(new WindowSearchDevsInConfItem(i.Serial, i.ObjName, i.Desc));
                    }
                }
            }
            else {
                // Null or empty search text lists every device.
                foreach (var i in _deviceManager.Models) {
                    _itemsDevs.Add(new WindowSearchDevsInConfItem(i.Serial, i.ObjName, i.Desc));
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch on each key release so results always follow the current
        /// text.
        /// </summary>
        private void PART_textEditSearch_KeyUp(object sender, KeyEventArgs e) {
            _itemsDevs.Clear();
            TxtSearch = PART_textEditSearch.Text;
            UpdateDevFoundList();
        }
    }

    public class WindowSearchDevsInConfItem {
        private string _objName;
        private string _modelName;

        public uint Sn { get; set; }

        /// <summary>
        /// With an object name the text is "Name [serial]"; with an empty name it falls back to the
        /// model, e.g. serial 1042 and model "X" give "[1042] - X " with a trailing space.
        /// </summary>
        public string DevName {
            get {
                if (_objName != "")
                    return _objName + " [" + Sn.ToString() + "]";
                else
                    return string.Format("[{0}] - {1} ", Sn, _modelName);
            }
        }

        public string DevTyp {
            get {
                return _modelName;
            }
        }

        public WindowSearchDevsInConfItem() {
        }

        public WindowSearchDevsInConfItem(uint serial, string objName, string modelName) {
            Sn = serial;
            _objName = objName;
            _modelName = modelName;
        }
    }
}
