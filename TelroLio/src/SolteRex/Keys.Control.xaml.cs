/*
 * Lists a device's keys in an editable grid and keeps the grid and the device model's key data in
 * step. KeysControl receives a MirevelDeviceModel through the Model dependency property, and
 * SetModel fills the bound collection from a fixed pool of 100 KeysViewModel objects. SetModel
 * also shows or hides the partition and partition-mask columns, then restores a pending selection.
 * Buttons clear keys, load or save "id;owner" text files, and read a key through WindowSearchTm.
 * Each of these ends in Refresh, which calls SetModel(null) and then SetModel(model). The text-box
 * handlers keep the real key text in KeysViewModel._textChangedString while the box shows bullets,
 * and the KeyText setter writes it to the model.
 */
using SLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;
using System.Collections.ObjectModel;
using SLib.Network.Dom;

namespace SolteRex
{
    public partial class KeysControl : UserControl
    {
        /// <summary>
        /// The pool of 100 view models is built once and reused for every model; the selected
        /// collection holds the first KeyGetCountEx() of them, so that count must not exceed 100.
        /// </summary>
        ObservableCollection<KeysViewModel> _razdelKeysViewModelAll;    // All keys vm.
        ObservableCollection<KeysViewModel> _razdelKeysViewModelColl;   // Only sel keys vm.
        GridViewColumn _gvcHiddenRazdel;    // Fo avoid spare column while read id partite flag is zero.
        /// <summary>
        /// Position at which the removed partition column is inserted again when it is restored.
        /// </summary>
        int _gvcIndexRazdel;
        GridViewColumn _gvcHiddenRazdelMask;    // Fo avoid spare column while read id partite flag is zero.
        /// <summary>
        /// Starts at 4 and is decremented while the partition column at index 3 is removed, because
        /// the removal shifts later columns one place left.
        /// </summary>
        int _gvcIndexRazdelMask;
        /// <summary>
        /// 1-based key number taken from the Tag of the last text box to get keyboard focus; 0
        /// means no key text box has been focused since the model was set.
        /// </summary>
        int _readKeyIndex;
        /// <summary>
        /// Guards TextBox_TextChanged against itself, because assigning textBox.Text inside that
        /// handler raises TextChanged again.
        /// </summary>
        bool _isTextChangedInProgress;
        /// <summary>
        /// Kept in a field so Refresh can pass the same model back to SetModel after clearing it.
        /// </summary>
        MirevelDeviceModel _model;
#region Dependency properties
        /// <summary>
        /// OnModelPropertyChanged runs on every change of Model, so assigning a model rebuilds the
        /// whole list.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(KeysControl), new PropertyMetadata(OnModelPropertyChanged));
        public MirevelDeviceModel Model { get { return (MirevelDeviceModel)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }
#endregion

        public KeysControl()
        {
            _readKeyIndex = 0;
            _gvcHiddenRazdel = null;
            _gvcIndexRazdel = 3;
            _gvcHiddenRazdelMask = null;
            _gvcIndexRazdelMask = 4;
            InitializeComponent();
            _razdelKeysViewModelAll = new ObservableCollection<KeysViewModel>();
            // Each view model gets a fixed 0-based index; SetModel only attaches a model to them
            // and never creates new ones.
            for (int i = 0; i < 100; i++)
            {
                _razdelKeysViewModelAll.Add(new KeysViewModel(i));
            }
            _razdelKeysViewModelColl = new ObservableCollection<KeysViewModel>();
        }

        /// <summary>
        /// The callback is registered for KeysControl, so sender is the control whose Model
        /// changed, and the new value may be null.
        /// </summary>
        static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as KeysControl).SetModel(model);
        }

        /// <summary>
        /// Resets state and clears the bound list, then, for a non-null model, attaches the first
        /// keysCount pooled view models, adjusts the columns, binds the list and applies any
        /// pending selection.
        /// </summary>
        void SetModel(MirevelDeviceModel model)
        {
            _model = model;
            // A new model invalidates the focused key number, so the Read Key button asks for a
            // selection again.
            _readKeyIndex = 0;
            // Clearing DataContext first means the assignment at the end is a real change of
            // value, so bindings re-read every view model even when the same collection is bound
            // again.
            DataContext = null;
            _razdelKeysViewModelColl.Clear();
            if (model != null)
            {
                int keysCount = model.KeyGetCountEx();
                for (int i = 0; i < keysCount; i++)
                {
                    // Reattaches the model so the pooled view model reads this device's data and
                    // rebuilds its mask list.
                    _razdelKeysViewModelAll[i].ApplyViewModel(model);
                    _razdelKeysViewModelColl.Add(_razdelKeysViewModelAll[i]);
                }
                // The partition column is shown only when partitions are visible and
                // IsZeExistWithRazTmSpecified is false. The mask column is shown only when
                // IsZeExistWithRazTmSpecified is true, so at most one of the two appears.
                bool isPartitionsEnabled = model.IsPartitionsVisible();
                bool isZeExistWithRazTmSpecified = false;
                if (model.IsZeExistWithRazTmSpecified())
                {
                    isPartitionsEnabled = false;
                    isZeExistWithRazTmSpecified = true;
                }
                if (!isPartitionsEnabled)
                {
                    // The column is removed only once and kept in _gvcHiddenRazdel; the Count
                    // check skips grids that have no columns.
                    if (_gvcHiddenRazdel == null && PART_gridViewKeys.Columns.Count > 0)
                    {
                        _gvcHiddenRazdel = PART_gridViewKeys.Columns[_gvcIndexRazdel];
                        PART_gridViewKeys.Columns.Remove(_gvcHiddenRazdel);
                        _gvcIndexRazdelMask--;
                    }
                } else
                {
                    // Puts the saved column back at index 3 and moves the mask index back from 3
                    // to 4.
                    if (_gvcHiddenRazdel != null)
                    {
                        PART_gridViewKeys.Columns.Insert(_gvcIndexRazdel, _gvcHiddenRazdel);
                        _gvcHiddenRazdel = null;
                        _gvcIndexRazdelMask++;
                    }
                }
                if (!isZeExistWithRazTmSpecified)
                {
                    // Uses the index as adjusted above, so with the partition column hidden the
                    // mask column is taken from index 3.
                    if (_gvcHiddenRazdelMask == null && PART_gridViewKeys.Columns.Count > 0)
                    {
                        _gvcHiddenRazdelMask = PART_gridViewKeys.Columns[_gvcIndexRazdelMask];
                        PART_gridViewKeys.Columns.Remove(_gvcHiddenRazdelMask);
                    }
                }
                else
                {
                    if (_gvcHiddenRazdelMask != null)
                    {
                        PART_gridViewKeys.Columns.Insert(_gvcIndexRazdelMask, _gvcHiddenRazdelMask);
                        _gvcHiddenRazdelMask = null;
                    }
                }
                // Binding happens after all columns are settled and the view models are attached.
                DataContext = _razdelKeysViewModelColl;
                RefreshButtonReadKey();
                // KeySelected is a one-shot request: the key is selected and scrolled into view,
                // then the request is reset to -1 so a later Refresh does not apply it again.
                if(model.KeySelected>= 0)
                {
                    PART_listViewRazdelKeys.SelectedIndex = model.KeySelected;
                    PART_listViewRazdelKeys.ScrollIntoView(PART_listViewRazdelKeys.Items[0]);
                    PART_listViewRazdelKeys.ScrollIntoView(PART_listViewRazdelKeys.Items[model.KeySelected]);
                    model.KeySelected = -1;
                }
            }
        }

        /// <summary>
        /// Clears the selected keys, or every listed key when nothing is selected, after a
        /// confirmation whose wording depends on the count.
        /// </summary>
        private void PART_buttonClean_Click(object sender, RoutedEventArgs e)
        {
            List<KeysViewModel> keysList = new List<KeysViewModel>();
            // Selected items are copied into a list so the loop below works on a fixed set.
            foreach (KeysViewModel item in PART_listViewRazdelKeys.SelectedItems)
            {
                keysList.Add(item);
            }
            MessageBoxResult answer = MessageBoxResult.No;
            if (keysList.Count > 0)
            {
                if (Model == null)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                    return;
                }
                if (keysList.Count > 1)
                {
                    answer = WindowMessageBox.ShowQuestion(Application.Current.FindResource("clearKeys").ToString());
                }
                else
                {
                    answer = WindowMessageBox.ShowQuestion(Application.Current.FindResource("clearKey").ToString());
                }
            }
            else
            {
                // With no selection the whole list is cleared, and keys are collected only after
                // the user confirms.
                answer = WindowMessageBox.ShowQuestion(Application.Current.FindResource("clearKeysAll").ToString());
                if (answer == MessageBoxResult.Yes)
                {
                    foreach (KeysViewModel item in _razdelKeysViewModelColl)
                    {
                        keysList.Add(item);
                    }
                }
            }
            if (answer == MessageBoxResult.Yes)
            {
                for (int i = 0; i < keysList.Count; i++)
                {
                    // The KeyText setter ignores its value and writes _textChangedString to the
                    // model, so the empty string must be placed there first for the key to be
                    // cleared.
                    keysList[i]._textChangedString = "";
                    keysList[i].KeyText = "";
                    keysList[i].KeyOwner = "";
                    if (keysList[i].RazdelItems.Count > 0)
                    {
                        // The partition is reset to the first available entry; keys with no
                        // entries keep their partition.
                        keysList[i].RazdelItemSelected = keysList[i].RazdelItems[0];
                    }
                }
                // Rebuilds the list so the cleared values are read back from the model.
                Refresh();
            }
        }

        /// <summary>
        /// Reads up to KeyGetCountEx() lines, one per key in order, each shaped "id;owner". The id
        /// is 16 characters or empty, and a line may be at most 67 characters. At the first bad
        /// line an error is shown and reading stops, and keys already written stay changed.
        /// </summary>
        private void PART_buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            if (Model == null)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("deviceNotSel").ToString());
                return;
            }
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.FileName = "";
            fileDialog.Filter =
            Application.Current.FindResource("docsTxt").ToString() + " (*.txt)|*.txt|" +
            Application.Current.FindResource("docsAll").ToString() + " (*.*)|*.*";
            fileDialog.InitialDirectory = Program.GetInitialFolderOrDefault((uint)ConfigFolderPathKind.Keys);
            fileDialog.Title = Application.Current.FindResource("load").ToString();
            if (fileDialog.ShowDialog(Program.CurrentWindow) == true)
            {
                try
                {
                    // Stores the chosen folder under the Keys kind so the next load dialog opens
                    // there.
                    Program.Config.FolderPaths[(int)ConfigFolderPathKind.Keys] = Path.GetDirectoryName(fileDialog.FileName);
                    StreamReader sr = new StreamReader(fileDialog.FileName, System.Text.Encoding.Default);
                    string str;
                    // i holds the key count and j is both the line index and the key index; lines
                    // beyond the count are not read.
                    for (int i = Model.KeyGetCountEx(), j = 0; j < i; j++)
                    {
                        str = sr.ReadLine();
                        // A file shorter than the key count leaves the remaining keys unchanged.
                        if (str == null)
                        {
                            break;
                        }
                        if (str.Length > 67)
                        {
                            Program.TraceMod(DebugLevel.ERR, "App", $"OnLoad Ошибка загрузки файла ключей в строке {j + 1}, превышение длины строки {str.Length}");
                            WindowMessageBox.ShowError(Application.Current.FindResource("loadFileErr").ToString() + $", string {j + 1}, too long {str.Length}");
                            break;
                        }
                        string[] strParts = str.Split(';');
                        if (strParts.Length != 2)
                        {
                            Program.TraceMod(DebugLevel.ERR, "App", $"OnLoad Ошибка загрузки файла ключей в строке {j + 1}, выделено {strParts.Length} части(ей) вместо 2-х");
                            WindowMessageBox.ShowError(Application.Current.FindResource("loadFileErr").ToString() + $", string {j + 1}, extracted {strParts.Length} part(s) instead of 2");
                            break;
                        }
                        string keyIdStr = strParts[0];
                        if (keyIdStr.Length == 0)
                        {
                            // An empty id becomes sixteen '0' characters, matching Save, which
                            // writes such an id as an empty field.
                            keyIdStr = "0000000000000000";
                        }
                        if (keyIdStr.Length != 16)
                        {
                            Program.TraceMod(DebugLevel.ERR, "App", $"OnLoad Ошибка загрузки файла ключей в строке {j + 1}, длина номера ключа {keyIdStr.Length} цифр вместо 16");
                            WindowMessageBox.ShowError(Application.Current.FindResource("loadFileErr").ToString() + $", string {j + 1}, length {keyIdStr.Length} instead of 16");
                            break;
                        }
                        // Keys outside the listed range are not written, though their lines are
                        // still checked.
                        if (j < _razdelKeysViewModelColl.Count)
                        {
                            // The parsed id goes through KeySaveBufferAvoidDuplicates, and the
                            // owner text is stored as it appears after the separator.
                            Model.KeySaveBufferAvoidDuplicates(j, DallasRomId.TextToKey(keyIdStr));
                            Model.KeyOwners[j] = strParts[1];
                        }
                    }
                    sr.Close();
                    // Refresh runs only when no exception occurs. After a validation break the
                    // reader is still closed and the list refreshed.
                    Refresh();
                }
                catch (Exception exc)
                {
                    Program.TraceMod(DebugLevel.ERR, "App", $"OnLoad Ошибка загрузки файла ключей Exception: {exc.Message}");
                    WindowMessageBox.ShowError(Application.Current.FindResource("loadFileErr").ToString() + $", {exc.Message}");
                }
            }
        }

        /// <summary>
        /// Writes one "id;owner" line per key. The id is taken from the config key blocks, with the
        /// first 32 keys in BlockKeys and keys 32 to 99 in BlockKeys2 when firmware supports it.
        /// BlockKeysMars replaces either value when present.
        /// </summary>
        private void PART_buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (Model == null)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("deviceNotSel").ToString());
                return;
            }
            MirevelDeviceConfig conf = Model.Config;
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.FileName = Application.Current.FindResource("keyBase").ToString();
            fileDialog.Filter =
            Application.Current.FindResource("docsTxt").ToString() + " (*.txt)|*.txt|" +
            Application.Current.FindResource("docsAll").ToString() + " (*.*)|*.*";
            // Save uses the Default folder kind, while Load uses the Keys kind.
            fileDialog.InitialDirectory = Program.GetInitialFolderOrDefault((uint)ConfigFolderPathKind.Default);
            fileDialog.Title = Application.Current.FindResource("save").ToString();
            if (fileDialog.ShowDialog(Program.CurrentWindow) == true)
            {
                try
                {
                    Program.Config.FolderPaths[(int)ConfigFolderPathKind.Default] = Path.GetDirectoryName(fileDialog.FileName);
                    StreamWriter sw = new StreamWriter(fileDialog.FileName, false, System.Text.Encoding.Default);
                    for (int i = Model.KeyGetCountEx(), j = 0; j < i; j++)
                    {
                        // Keys past the listed range are written as a bare ";" with empty id and
                        // owner.
                        string keyIdStr = "";
                        string keyOwner = "";
                        if (j < _razdelKeysViewModelColl.Count)
                        {
                            string tmKey = "";
                            if (conf.BlockKeys != null)
                            {
                                // For example, key j = 40 reads BlockKeys2.Keys2[8]; with
                                // BlockKeys2 absent or unsupported tmKey stays empty and fails the
                                // length check below.
                                if (j < 32)
                                {
                                    tmKey = DallasRomId.KeyToStr(conf.BlockKeys.Keys[j].Buffer, 0, 0);
                                }
                                else if (j < 100)
                                {
                                    if(conf.BlockKeys2 != null && conf.BlockKeys2.IsSupportedByFirmware)
                                        tmKey = DallasRomId.KeyToStr(conf.BlockKeys2.Keys2[j - 32].Buffer, 0, 0);
                                }
                            }
                            if(conf.BlockKeysMars != null)
                            {
                                // Assigned after the other blocks, so when BlockKeysMars exists
                                // its id is the one written.
                                tmKey = DallasRomId.KeyToStr(conf.BlockKeysMars.Keys[j].Buffer, 0, 0);
                            }
                            // A wrong-length id stops the loop; the lines already written stay in
                            // the file because the writer is still closed.
                            if(tmKey.Length != 16)
                            {
                                Program.TraceMod(DebugLevel.ERR, "App", $"OnSave Ошибка сохранения в файл ключей в строке {j + 1}, длина номера ключа {tmKey.Length} цифр вместо 16");
                                WindowMessageBox.ShowError(Application.Current.FindResource("saveFileErr").ToString() + $", string {j + 1}, length {tmKey.Length} digits instead of 16");
                                break;
                            }
                            keyIdStr = tmKey;
                            keyOwner = Model.KeyOwners[j];
                        }
                        // An all-zero id is written as an empty field, e.g. ";owner", which Load
                        // reads back as zeros.
                        if (keyIdStr == "0000000000000000")
                        {
                            keyIdStr = "";
                        }
                        sw.WriteLine(keyIdStr + ";" + keyOwner);
                    }
                    sw.Close();
                }
                catch (Exception exc)
                {
                    Program.TraceMod(DebugLevel.ERR, "App", $"OnSave Ошибка сохранения в файл ключей Exception: {exc.Message}");
                    WindowMessageBox.ShowError(Application.Current.FindResource("saveFileErr").ToString() + $", {exc.Message}");
                }
            }
        }

        /// <summary>
        /// Rebuilds everything by passing through a null model, which clears the list, then
        /// reapplying the same model so every binding is read again.
        /// </summary>
        public void Refresh()
        {
            var model = _model;
            SetModel(null);
            SetModel(model);
        }

        /// <summary>
        /// Enables reading when the device type is marked readable. Three specific types are also
        /// allowed when their BlockRcdMars reports service code support.
        /// </summary>
        public void RefreshButtonReadKey()
        {
            var model = Model;
            bool isTmReadEnabled = false;
            if (model != null)
            {
                isTmReadEnabled = MirevelDeviceModelConst.GetKeysReadable(model.Typ);
                if(!isTmReadEnabled)
                {
                    if (model.Typ == MirevelDeviceTyp.Pulsar9_10 || model.Typ == MirevelDeviceTyp.Pulsar9_20 || model.Typ == MirevelDeviceTyp.MirajBleto2_20)
                    {
                        if (model.Config.BlockRcdMars.IsServiceCodeSupported)
                            isTmReadEnabled = true;
                    }
                }
            }
            PART_buttonReadKey.IsEnabled = isTmReadEnabled;
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads a key into the last focused row; _readKeyIndex is 1-based, so row 5 writes buffer
        /// index 4.
        /// </summary>
        private void PART_buttonReadKey_Click(object sender, RoutedEventArgs e)
        {
            int readKeyIndex = _readKeyIndex;
            // Zero means no key text box has been focused since the model was set.
            if (readKeyIndex == 0)
            {
                WindowMessageBox.ShowInformation(Application.Current.FindResource("keyReadFirstSelect").ToString());
                return;
            }
            var model = Model;
            if (model != null)
            {
                var window = new WindowSearchTm(model);
                window.Title = Application.Current.FindResource("ekeyReading").ToString() + " " + readKeyIndex;
                window.ShowDialog();
                // Nothing is stored unless the search window reports completion. A read key is
                // stored only when some key block exists, but the list is refreshed in either
                // case.
                if(window.AllComplete)
                {
                    if (model.Config.BlockKeys != null || model.Config.BlockKeysMars != null)
                    {
                        model.KeySaveBufferAvoidDuplicates(readKeyIndex - 1, window.TmKey);
                    }
                    Refresh();
                }
            }
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // The text box Tag carries the row's 1-based number, the same value as
                // KeysViewModel.Index.
                _readKeyIndex = (int)textBox.Tag.ToUInt32Ex();
            }
        }

        /// <summary>
        /// When keys are hidden, rebuilds the real text from what the user typed and redisplays it
        /// as bullets (U+2022). Every bullet at position i stands for the stored character i, and
        /// any other character is new input. For example, stored "AB" with box text "••C" gives
        /// "ABC", shown as "•••". The result waits in _textChangedString until the KeyText setter
        /// writes it.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Tag is 1-based, so subtracting 1 gives the index into the selected collection
                // and the model.
                int keyIndex = (int)textBox.Tag.ToUInt32Ex() - 1;
                var model = Model;
                if(textBox.Text == null || model == null)
                {
                    return;
                }
                if (_isTextChangedInProgress == true)
                {
                    return;
                }
                _isTextChangedInProgress = true;
                string changedString = "";
                KeysViewModel vm = _razdelKeysViewModelColl[keyIndex];
                // On the first edit since the last write, the real text is seeded from the model
                // so bullets can be mapped back.
                if (vm._textChangedString == null)
                {
                    vm._textChangedString = model.KeyTextGet(keyIndex);
                }
                // With HideKeys set to "Нет" the box already shows real text, so it is taken as
                // typed.
                if (Program.Config.HideKeys == "Нет")
                {
                    vm._textChangedString = textBox.Text;
                }
                else
                {
                    for (int i = 0; i < textBox.Text.Length; i++)
                    {
                        if (textBox.Text[i] != 0x2022)
                        {
                            changedString += textBox.Text[i];
                        }
                        else
                        {
                            // A bullet beyond the stored length has no real character behind it
                            // and is dropped.
                            if (i < vm._textChangedString.Length)
                            {
                                changedString += vm._textChangedString[i];
                            }
                        }
                    }
                    vm._textChangedString = changedString;
                    string replaceStr = "";
                    for (int i = 0; i < changedString.Length; i++)
                    {
                        replaceStr += (char)0x2022;
                    }
                    textBox.Text = replaceStr;
                    // Replacing Text moves the caret, so it is put back at the end for further
                    // typing.
                    textBox.CaretIndex = textBox.Text.Length + 1;
                }
                _isTextChangedInProgress = false;
            }
        }

        /// <summary>
        /// After the checkbox combo changes, every listed key recomputes its mask and first
        /// partition from its own checkboxes.
        /// </summary>
        void ComboWithCheckboxes_OnUpdateComboWithCheckboxes(object sender)
		{
            foreach (KeysViewModel item in _razdelKeysViewModelColl)
            {
                item.OnRazdelMaskSelectionChanged();
            }
        }
    }

    /// <summary>
    /// Binds one key slot, fixed by its 0-based index, to the attached model. Values are read from
    /// and written into the model and its config blocks, and each changed block is marked IsDirty.
    /// </summary>
    public class KeysViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Fixed at construction; it selects the key in the model and chooses between the block for
        /// keys 0 to 31 and the block for keys 32 to 99.
        /// </summary>
        int _idx;   // Index from 0.
        MirevelDeviceModel _model;
        MirevelDeviceConfig _confRazdel;
        /// <summary>
        /// Holds the unmasked text typed into the key box; null means no edit is pending and the
        /// model value is current.
        /// </summary>
        public string _textChangedString;

        public int Index
        {
            // 1-based number for display, e.g. index 0 shows as 1.
            get { return _idx + 1; }
        }

        public string KeyText
        {
            get
            {
                if(_model == null)
                {
                    return "";
                }
                // When hiding is on, only the length is exposed, as one bullet per character of
                // the stored text.
                string key= _model.KeyTextGet(_idx);
                if (Program.Config.HideKeys == "Нет")
                {
                    return key;
                }
                string res = "";
                for (int i = 0; i < key.Length; i++)
                {
                    res += (char)0x2022;
                }
                return res;
            }
            set
            {
                if (_model == null || value == null)
                {
                    return;
                }
                // The bound value is ignored because it may be bullets; only the pending real text
                // is written, then cleared so the next edit reseeds from the model.
                if(_textChangedString != null)
                {
                    _model.KeyTextSet(_idx, _textChangedString);
                    _textChangedString = null;
                }
            }
        }

        public string KeyOwner
        {
            get
            {
                // Missing or null owners show as empty text.
                if(_model == null || _model.KeyOwners[_idx] == null || _idx >= _model.KeyOwners.Length)
                {
                    return "";
                }
                return _model.KeyOwners[_idx];
            }
            set
            {
                if(_model == null || value == null || _idx >= _model.KeyOwners.Length)
                {
                    return;
                }
                _model.KeyOwners[_idx] = value;
            }
        }

        /// <summary>
        /// Lists partition numbers 0 to 15 whose bit is set in SelfRazdelMask; e.g. mask 0x0005
        /// gives "0" and "2". The list is empty when the partition block is missing or unsupported.
        /// </summary>
        public List<string> RazdelItems
        {
            get
            {
                List<string> result = new List<string>();
                if (_model.Config.BlockPartite != null && _model.Config.BlockPartite.IsSupportedByFirmware)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        if ((_model.Config.BlockPartite.SelfRazdelMask & (1 << i)) != 0)
                        {
                            result.Add(i.ToString());
                        }
                    }
                }
                return result;
            }
        }

        public string RazdelItemSelected
        {
            get
            {
                // Keys 0 to 31 read BlockPartite.Keys, and keys 32 to 99 read BlockPartite2 at
                // index - 32; an empty string means no value.
                if (_idx < 32)
                {
                    if (_model.Config.BlockPartite != null && _model.Config.BlockPartite.IsSupportedByFirmware)
                    {
                        return _model.Config.BlockPartite.Keys[_idx].Razdel.ToString();
                    }
                }
                else if (_idx < 100)
                {
                    if (_model.Config.BlockPartite2 != null && _model.Config.BlockKeys2 != null && _model.Config.BlockKeys2.IsSupportedByFirmware)
                    {
                        return _model.Config.BlockPartite2.RazdelKeys2[_idx - 32].ToString();
                    }
                }
                return "";
            }
            set
            {
                // Writes the chosen partition for this key unless IsSkpProhibitsSelfRazdelChange
                // refuses a change away from the self partition.
                if (_model.Config.BlockPartite != null && _model.Config.BlockPartite.IsSupportedByFirmware)
                {
                    int selfNumber = _model.PartiteGetSelfNumber();
                    // Set to self if given unreal.
                    byte razdel = (value.ToByteEx() < selfNumber || value.ToByteEx() >= 16) ? (byte)selfNumber : value.ToByteEx();
                    bool isConfChanged = false;
                    if (_idx < 32)
                    {
                        bool isSkp = _model.IsSkpProhibitsSelfRazdelChange();
                        if (razdel != _model.Config.BlockPartite.Keys[_idx].Razdel)
                        {
                            // A refused change shows a warning and leaves the config untouched;
                            // the timer re-raises the property change 100 ms later so the combo
                            // shows the stored value again.
                            if (isSkp && razdel != _model.PartiteGetSelfNumber())
                            {
                                WindowMessageBox.ShowWarning(Application.Current.FindResource("warnPartitChange").ToString());
                                DispatcherTimer timer = new DispatcherTimer();  // Avoid reentrance.
                                timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                timer.Tick += OnTimer;
                                timer.Start();
                            }
                            else
                            {
                                _model.Config.BlockPartite.Keys[_idx].Razdel = razdel;
                                _model.Config.BlockPartite.IsDirty = true;
                                isConfChanged = true;
                            }
                        }
                    }
                    else if (_idx < 100)
                    {
                        bool isSkp = _model.IsSkpProhibitsSelfRazdelChange();
                        if (_model.Config.BlockPartite2 != null && _model.Config.BlockKeys2 != null && _model.Config.BlockKeys2.IsSupportedByFirmware && razdel != _model.Config.BlockPartite2.RazdelKeys2[_idx - 32])
                        {
                            if (isSkp && razdel != _model.PartiteGetSelfNumber())
                            {
                                WindowMessageBox.ShowWarning(Application.Current.FindResource("warnPartitChange").ToString());
                                DispatcherTimer timer = new DispatcherTimer();  // Avoid reentrance.
                                timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                timer.Tick += OnTimer;
                                timer.Start();
                            }
                            else
                            {
                                _model.Config.BlockPartite2.RazdelKeys2[_idx - 32] = razdel;
                                _model.Config.BlockPartite2.IsDirty = true;
                                isConfChanged = true;
                            }
                        }
                    }
                    // A key moved to another partition loses its extra-partition mask, so a key
                    // does not keep a mask from its previous partition.
                    if (isConfChanged == true)
                    {
                        // Avoid duplicating tm masters while changing razdel ownership.
                        if (_model.Config.BlockPartite3 != null && _model.Config.BlockPartite3.MaskRazKeys[_idx] != 0)
                        {
                            _model.Config.BlockPartite3.MaskRazKeys[_idx] = 0;
                            _model.Config.BlockPartite3.IsDirty = true;
                        }
                    }
                }
            }
        }

        public ComboWithCheckboxesNodeList RazdelItemsMask { get; set; }

        /// <summary>
        /// The mask list exists from construction so bindings have an object before a model is
        /// attached.
        /// </summary>
        public KeysViewModel(int idx)
        {
            _idx = idx;
            RazdelItemsMask = new ComboWithCheckboxesNodeList();
        }

        /// <summary>
        /// Attaches the model and rebuilds the mask checkboxes. There is one checkbox for each
        /// partition in SelfRazdelMask, and a box is checked when its bit is set in MaskRazKeys or
        /// it is the key's own partition. Change notifications are then raised so the row updates.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;
            _confRazdel = model.Config;

            RazdelItemsMask.Clear();
            if (model != null)
            {
                if (model.IsZeExistWithRazTmSpecified())
                {
                    byte selfRazdel = 0;
                    // Keys 0 to 31 keep their partition in BlockPartite.Keys, and higher keys keep
                    // it in BlockPartite2 at index - 32.
                    if (_idx < 32)
                    {
                        selfRazdel = model.Config.BlockPartite.Keys[_idx].Razdel;
                    }
                    else
                    {
                        selfRazdel = model.Config.BlockPartite2.RazdelKeys2[_idx - 32];
                    }
                    for (int i = 0; i < 16; i++)
                    {
                        if ((model.Config.BlockPartite.SelfRazdelMask & (1 << i)) !=0)
                        {
                            bool isSelected = (model.Config.BlockPartite3.MaskRazKeys[_idx] & (1 << i)) != 0;
                            if(i == selfRazdel)
                            {
                                isSelected = true;
                            }
                            RazdelItemsMask.Add(new ComboWithCheckboxesNode(i.ToString(), isSelected));
                        }
                    }
                }
                OnPropertyChanged(nameof(KeyText));
                OnPropertyChanged(nameof(KeyOwner));
                OnPropertyChanged(nameof(RazdelItemsMask));
            }
        }
 
        public void Refresh()
        {
            OnPropertyChanged(nameof(KeyText));
            OnPropertyChanged(nameof(KeyOwner));
            OnPropertyChanged(nameof(RazdelItemSelected));
            OnPropertyChanged(nameof(RazdelItemsMask));
        }

        /// <summary>
        /// One-shot: the timer stops and unhooks itself on the first tick, then tells bindings to
        /// re-read the stored partition.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            timer.Stop();
            timer.Tick -= OnTimer;
            OnPropertyChanged(nameof(RazdelItemSelected));
        }

        /// <summary>
        /// Turns the checked mask boxes into MaskRazKeys and makes the first checked box the key's
        /// own partition. For example, with boxes 1 and 3 checked the mask is 0x000A and the
        /// partition is 1. With none checked, both become 0. Blocks are marked dirty only when a
        /// value changes, and the result is false when the mask mode is off.
        /// </summary>
        public bool OnRazdelMaskSelectionChanged()
        {
            MirevelDeviceModel model = _model;
            if (model.IsZeExistWithRazTmSpecified())
            {
                ushort mask = 0;
                byte firstSelectedRazdel = 0; // Keep number of razdel for first selected box.
                foreach (ComboWithCheckboxesNode node in RazdelItemsMask)
                {
                    if (node.IsSelected)
                    {
                        // Nodes are in ascending partition order, so the first checked node is the
                        // lowest checked partition.
                        if (mask == 0)
                        {
                            firstSelectedRazdel = node.Title.ToByteEx();
                        }
                        mask |= (ushort)(1 << node.Title.ToIntEx());
                    }
                }
                if (model.Config.BlockPartite3.MaskRazKeys[_idx] != mask)
                {
                    model.Config.BlockPartite3.MaskRazKeys[_idx] = mask;
                    model.Config.BlockPartite3.IsDirty = true;
                }
                if (_idx < 32)
                {
                    if (model.Config.BlockPartite.Keys[_idx].Razdel != firstSelectedRazdel)
                    {
                        model.Config.BlockPartite.Keys[_idx].Razdel = firstSelectedRazdel;
                        model.Config.BlockPartite.IsDirty = true;
                    }
                }
                else
                {
                    if (model.Config.BlockPartite2.RazdelKeys2[_idx - 32] != firstSelectedRazdel)
                    {
                        model.Config.BlockPartite2.RazdelKeys2[_idx - 32] = firstSelectedRazdel;
                        model.Config.BlockPartite2.IsDirty = true;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
