/*
 * Shows a dialog that searches key texts across every model in the device manager and each model's
 * sub-devices, and returns the key the user picks. Searching runs in two passes over the same
 * data: first it keeps keys whose text starts with the query, and only when that finds nothing
 * does it run again for keys containing the query later in the text. Loaded and each key release
 * in the search box clear and rebuild ItemsKeys this way. An empty query leaves the list empty. OK
 * or a double-click stores the single selected row in SelectedKey and sets DialogResult true.
 */
namespace SolteRex {
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Логика взаимодействия для WindowSearchKeysInConf.xaml
    /// </summary>
    public partial class WindowSearchKeysInConf : Window {
        ObservableCollection<WindowSearchKeysInConfItem> _itemsKeys;

        MirevelDeviceManager _deviceManager;

        /// <summary>
        /// Null unless exactly one row was selected when OK or a double-click closed the dialog.
        /// </summary>
        public WindowSearchKeysInConfItem SelectedKey;
        /// <summary>
        /// May be preset by the caller; Loaded copies it into the search box before the first
        /// search.
        /// </summary>
        public string TxtSearch;

        public ObservableCollection<WindowSearchKeysInConfItem> ItemsKeys {
            get { return _itemsKeys; }
        }

        public WindowSearchKeysInConf(MirevelDeviceManager deviceManager) {
            _deviceManager = deviceManager;
            _itemsKeys = new ObservableCollection<WindowSearchKeysInConfItem>();
            TxtSearch = "";
            InitializeComponent();

            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            DataContext = this;
        }

        /// <summary>
        /// Prefix pass first; the containment pass runs only when the prefix pass found no key at
        /// all.
        /// </summary>
        private void windowSearchKeysInConf_Loaded(object sender, RoutedEventArgs e) {
            PART_textEditSearch.Text = TxtSearch;
            UpdateKeyFoundList(true);
            if (_itemsKeys.Count == 0) {
                UpdateKeyFoundList(false);
            }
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
        /// Clears any earlier choice so zero or several selected rows leave SelectedKey null.
        /// </summary>
        void FillSelection() {
            SelectedKey = null;
            if (listView1.SelectedItems.Count == 1) {
                SelectedKey = listView1.SelectedItems[0] as WindowSearchKeysInConfItem;
            }
        }

        /// <summary>
        /// Appends matches to _itemsKeys without clearing it. With isFromBeg true only a match at
        /// position 0 is kept; with false only a match after the start (index above 0) is kept. For
        /// the query "door", "Door 1" is found in the first pass (case is ignored) and "Back door"
        /// only in the second.
        /// </summary>
        void UpdateKeyFoundList(bool isFromBeg) {
            if (TxtSearch != null && TxtSearch.Length > 0) {
                int findIndex;
                foreach (var i in _deviceManager.Models) {
                    // Scans key slots 0 to GetKeysCount-1 for the model's type; slots with empty
                    // text are skipped.
                    for (int j = 0; j < MirevelDeviceModelConst.GetKeysCount(i.Typ); j++) {
                        string keyText = i.KeyTextGet(j);
                        if (keyText.Length == 0)
                            continue;
                        findIndex = keyText.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase);
                        if (isFromBeg) {
                            if (findIndex != 0)
                                continue;
                        } else {
                            if (findIndex <= 0)
                                continue;
                        }
                        // A null owner becomes an empty string. The section name is looked up in
                        // the model's tree by its Razdel, and PartiteGetSelfNumber supplies the
                        // offset added to the section number when it is displayed.
                        _itemsKeys.Add(new WindowSearchKeysInConfItem(j, keyText, i.KeyOwners[j] != null ? i.KeyOwners[j] : "", i.Serial, i.Razdel, i.PartiteGetSelfNumber(), i.ObjName, i.Desc, i.TreeStructure.ObjNameRazdel[i.Razdel]));
                    }
                    // Slots 32 to 99 are scanned only when the model has a BlockKeys2 block that
                    // the firmware supports and a BlockPartite2 block is present.
                    if (i.Config.BlockKeys2 != null && i.Config.BlockKeys2.IsSupportedByFirmware) {
                        if (i.Config.BlockPartite2 != null) {
                            for (int j = 32; j < 100; j++) {
                                string keyText = i.KeyTextGet(j);
                                if (keyText.Length == 0)
                                    continue;
                                findIndex = keyText.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase);
                                if (isFromBeg) {
                                    if (findIndex != 0)
                                        continue;
                                }
                                else {
                                    if (findIndex <= 0)
                                        continue;
                                }
                                _itemsKeys.Add(new WindowSearchKeysInConfItem(j, keyText, i.KeyOwners[j] != null ? i.KeyOwners[j] : "", i.Serial, i.Razdel, i.PartiteGetSelfNumber(), i.ObjName, i.Desc, i.TreeStructure.ObjNameRazdel[i.Razdel]));
                            }
                        }
                    }

                    // Sub-device keys take their text, owner and section from the sub-device, but
                    // the serial, section offset, object name and model description from the
                    // parent, so each result is shown under the parent device.
                    foreach (MirevelDeviceModel k in i.Devices) {
                        for (int j = 0; j < MirevelDeviceModelConst.GetKeysCount(k.Typ); j++) {
                            string keyText = k.KeyTextGet(j);
                            if (keyText.Length == 0)
                                continue;
                            findIndex = keyText.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase);
                            if (isFromBeg) {
                                if (findIndex != 0)
                                    continue;
                            } else {
                                if (findIndex <= 0)
                                    continue;
                            }
                            _itemsKeys.Add(new WindowSearchKeysInConfItem(j, keyText, k.KeyOwners[j] != null ? k.KeyOwners[j] : "", i.Serial, k.Razdel, i.PartiteGetSelfNumber(), i.ObjName, i.Desc, i.TreeStructure.ObjNameRazdel[k.Razdel]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same order as Loaded: clear, read the new text, prefix pass, then the containment pass
        /// only when the prefix pass found nothing.
        /// </summary>
        private void PART_textEditSearch_KeyUp(object sender, KeyEventArgs e) {
            _itemsKeys.Clear();
            TxtSearch = PART_textEditSearch.Text;
            UpdateKeyFoundList(true);
            if (_itemsKeys.Count == 0) {
                UpdateKeyFoundList(false);
            }
        }
    }

    /// <summary>
    /// One row of search results; KeyDevice combines the stored device and section data into the
    /// text shown for the row.
    /// </summary>
    public class WindowSearchKeysInConfItem {
        private string _objName;

        private string _modelName;

        private string _razdelName;

        private int _razdelStart;

        #region Prop

        public int Index { get; set; }

        /// <summary>
        /// One-based number for display: Index 0 shows as 1.
        /// </summary>
        public int KeyIndex {
            get { return Index + 1; }
        }

        public string KeyText { get; set; }

        public string KeyOwner { get; set; }

        /// <summary>
        /// Builds "device -&gt; section". Example: object name "Office", serial 500, Razdel 2,
        /// section offset 10 and an empty section name give "Office [500] -&gt; " followed by the
        /// "raz" resource and " 12".
        /// </summary>
        public string KeyDevice {
            get {
                string deviceName;
                if (_objName != "")
                    deviceName = _objName + " [" + Serial.ToString() + "]";
                else
                    deviceName = string.Format("[{0}] - {1} ", Serial, _modelName);
                // Razdel is offset by the number from PartiteGetSelfNumber so the section is shown
                // in the device's own numbering.
                int razNumber = Razdel + _razdelStart;
                string razName = (_razdelName != "" ? _razdelName + " [" + razNumber.ToString() + "]" : Application.Current.FindResource("raz").ToString() + " " + razNumber.ToString());
                return deviceName + " -> " + razName;
            }
        }

        public uint Serial { get; set; }

        public int Razdel { get; set; }
        #endregion

        public WindowSearchKeysInConfItem() {
        }

        public WindowSearchKeysInConfItem(int index, string keyText, string keyOwner, uint serial, int razdel, int razdelStart, string objName, string modelName, string razdelName) {
            Index = index;
            KeyText = keyText;
            KeyOwner = keyOwner;
            Serial = serial;
            Razdel = razdel;
            _objName = objName;
            _modelName = modelName;
            _razdelName = razdelName;
            _razdelStart = razdelStart;
        }
    }
}
