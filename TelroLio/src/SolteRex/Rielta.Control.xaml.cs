/*
 * Edits the radio-sensor part of the device's loop block: a protocol combo listing None plus every
 * protocol whose sensor table the block holds, and a list with one row per sensor index the block
 * reports. Assigning Model calls SetModel, which refills both. Each user edit writes into
 * model.Config.BlockDvn, marks it dirty, calls SetModel again and raises CallbackProtoChanged or
 * CallbackTacticChanged so the host can refresh dependent tabs. Adding sensors and deleting LiVi
 * sensors run modal windows that exchange with the device, and the configuration is touched only
 * after such a window reports AllComplete.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Интерфейс ШЛС": протокол радиоканала (блок ДВН) и его радиодатчики; добавление
    /// через окно поиска датчиков, настройка брелока и маршрут через ретранслятор в их окнах. Смена протокола меняет выходы
    /// и реле (CallbackProtoChanged), добавление и удаление датчика - реле (CallbackTacticChanged).
    /// </summary>
    public partial class RieltaControl : UserControl
    {
        /// <summary>
        /// The radio protocols whose sensor table the loop block carries, with that table.
        /// </summary>
        private static readonly MirevelProto[] _protos =
        {
            MirevelProto.Rielta, MirevelProto.Livi, MirevelProto.Leo, MirevelProto.AstraM, MirevelProto.Astra,
            MirevelProto.Strelec, MirevelProto.Bolid, MirevelProto.ContactID, MirevelProto.Slan, MirevelProto.Rubezh, MirevelProto.Ze
        };

        /// <summary>
        /// One instance for the control's whole life; SetModel clears and refills it rather than
        /// replacing it, so anything bound through RieltaViewModelColl keeps working.
        /// </summary>
        private readonly ObservableCollection<RieltaSensorViewModel> _rieltaViewModelColl;
        /// <summary>
        /// True while SetModel refills the combo; clearing it and setting SelectedItem raise
        /// SelectionChanged, which must not write a protocol back into the model.
        /// </summary>
        private bool _isProtoUpdating;

        public ObservableCollection<RieltaSensorViewModel> RieltaViewModelColl
        {
            get { return _rieltaViewModelColl; }
        }

        /// <summary>
        /// Raised after the user switches protocol and the tab has been rebuilt.
        /// </summary>
        public event RieltaControlProtoChangedHandler CallbackProtoChanged;
        public event OutControlTacticChangedHandler CallbackTacticChanged;

        /// <summary>
        /// A dependency property's callback runs only when the value actually changes, so the
        /// handlers below call SetModel directly after editing the same model.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(RieltaControl),
            new PropertyMetadata(OnModelPropertyChanged));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public RieltaControl()
        {
            // Created before InitializeComponent because the RieltaViewModelColl getter returns
            // the field without a null check.
            _rieltaViewModelColl = new ObservableCollection<RieltaSensorViewModel>();
            InitializeComponent();
            // Each button gets a new Image that only borrows the icon's Source, since one Image
            // element cannot be the content of two parents.
            Image img = new Image();
            img.Source = GuiImages.IconAdd.Source;
            PART_buttonAdd.Content = img;
            img = new Image();
            img.Source = GuiImages.IconDelete.Source;
            PART_buttonDel.Content = img;
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RieltaControl)sender).SetModel((MirevelDeviceModel)e.NewValue);
        }

        private void SetModel(MirevelDeviceModel model)
        {
            _isProtoUpdating = true;
            PART_comboBoxProto.Items.Clear();
            _rieltaViewModelColl.Clear();
            // Without a model or a loop block both the combo and the list stay empty.
            if (model != null && model.Config.BlockDvn != null)
            {
                DeviceBlockDvnBase dvn = model.Config.BlockDvn;
                // None always comes first, then the held protocols in _protos order; a block
                // holding only the Rielta and LiVi tables yields three items: None, Rielta, LiVi.
                PART_comboBoxProto.Items.Add(MirevelProto.None.ToText());
                foreach (MirevelProto proto in _protos)
                {
                    if (IsProtoTableHeld(dvn, proto))
                        PART_comboBoxProto.Items.Add(proto.ToText());
                }
                // Selection is matched by display text, the same text the SelectionChanged handler
                // maps back to a protocol.
                PART_comboBoxProto.SelectedItem = dvn.Proto.ToText();

                // Rows keep only the model and the index and read everything else from the model
                // on demand.
                foreach (int idx in dvn.GetRadioSensorsList())
                    _rieltaViewModelColl.Add(new RieltaSensorViewModel(model, idx));
            }
            _isProtoUpdating = false;
        }

        /// <summary>
        /// ContactID is held in the Pstn table; the default branch serves Ze and every protocol not
        /// named above.
        /// </summary>
        private static bool IsProtoTableHeld(DeviceBlockDvnBase dvn, MirevelProto proto)
        {
            switch (proto)
            {
                case MirevelProto.Rielta: return dvn.Rielta != null;
                case MirevelProto.Livi: return dvn.Livi != null;
                case MirevelProto.Leo: return dvn.Leo != null;
                case MirevelProto.AstraM: return dvn.AstraM != null;
                case MirevelProto.Astra: return dvn.Astra != null;
                case MirevelProto.Strelec: return dvn.Strelec != null;
                case MirevelProto.Bolid: return dvn.Bolid != null;
                case MirevelProto.ContactID: return dvn.Pstn != null;
                case MirevelProto.Slan: return dvn.Slan != null;
                case MirevelProto.Rubezh: return dvn.Rubezh != null;
                default: return dvn.Ze != null;
            }
        }

        private void PART_comboBoxProto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MirevelDeviceModel model = Model;
            // Also skips the SelectionChanged raised with no selection while the combo is cleared.
            if (_isProtoUpdating || model == null || model.Config.BlockDvn == null || PART_comboBoxProto.SelectedItem == null)
                return;
            string text = PART_comboBoxProto.SelectedItem.ToString();
            MirevelProto proto = MirevelProto.None;
            // The text is mapped back by comparing ToText; None is not in _protos, so picking the
            // None item leaves proto at None.
            foreach (MirevelProto p in _protos)
            {
                if (p.ToText() == text)
                    proto = p;
            }
            // Reselecting the current protocol marks nothing dirty and raises no event.
            if (proto == model.Config.BlockDvn.Proto)
                return;
            model.Config.BlockDvn.Proto = proto;
            model.Config.BlockDvn.IsDirty = true;
            // The sensor list depends on the protocol, so the rows are rebuilt; Model is
            // unchanged, so its callback would not do this.
            SetModel(model);
            if (CallbackProtoChanged != null)
                CallbackProtoChanged(this);
        }

        /// <summary>
        /// LiVi sensors are searched for and bound by the search window itself; other sensors are
        /// searched for one at a time into the first free slot (physical and logical address
        /// being the slot's number) and copied in on success.
        /// </summary>
        private void PART_buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = Model;
            if (model == null || model.Config.BlockDvn == null)
                return;
            DeviceBlockDvnBase dvn = model.Config.BlockDvn;
            WindowSearchRielta window = new WindowSearchRielta(model);
            // Stays -1 for LiVi; later decides whether a found Rielta sensor is copied into a
            // slot.
            int idx = -1;
            if (dvn.Proto == MirevelProto.Livi)
            {
                window.OpCode = RadioSensorOpCode.LiviSearch;
            }
            else if (dvn.Proto == MirevelProto.Rielta && dvn.Rielta != null)
            {
                // The free slot is the first with Clver 0; with slots 0 and 1 in use it is 2, and
                // the window gets physical and logical address 3.
                int max = dvn.GetRadioSensorsMaxCount();
                for (int i = 0; i < max && idx == -1; i++)
                {
                    if (dvn.Rielta.Sensors[i].Clver == 0)
                        idx = i;
                }
                if (idx == -1)
                {
                    WindowMessageBox.ShowWarning(Application.Current.FindResource("cantAddMore").ToString() + " " + max + " " + Application.Current.FindResource("snsrs").ToString());
                    return;
                }
                window.OpCode = RadioSensorOpCode.RieltaSearch;
                window.SensorIndex = idx;
                window.RieltaAddrPhy = idx + 1;
                window.RieltaAddrLog = idx + 1;
            }
            else
            {
                // No window is shown for any other protocol.
                return;
            }
            window.ShowDialog();
            // A cancelled or failed search leaves the configuration and the list as they were and
            // raises no event.
            if (!window.AllComplete)
                return;
            if (idx != -1 && window.SensorRieltaFound != null)
            {
                dvn.Rielta.Sensors[idx].Buffer = window.SensorRieltaFound.Buffer;
                dvn.IsDirty = true;
            }
            // The window is started with LiviSearch and this check expects it to have moved its
            // OpCode to LiviBind; only then are its records copied.
            if (window.OpCode == RadioSensorOpCode.LiviBind && window.SensorLiviList != null)
                AddBoundLiviSensors(model, window);
            // The rows are rebuilt and CallbackTacticChanged raised after any completed window,
            // even when nothing was copied.
            SetModel(model);
            OnCallbackTacticChanged();
        }

        /// <summary>
        /// The search window binds each picked sensor in the device and keeps the device's record
        /// of it; the records go into the slots the window chose for them. A channel of a
        /// multichannel sensor goes in with its bound main channel, and a key fob's button channel
        /// into the slot the window held back for it.
        /// </summary>
        private static void AddBoundLiviSensors(MirevelDeviceModel model, WindowSearchRielta window)
        {
            // Counts entries of LiviBusyListInvisible already used, so key fobs take the reserved
            // slots in list order.
            int hidden = 0;
            foreach (LiviSearchInfo info in window.SensorLiviList)
            {
                LiviSearchInfo main = null;
                // The main channel is the entry with the same LSrl and channel 0; an entry on
                // channel 0 is its own main, and the last match wins.
                foreach (LiviSearchInfo o in window.SensorLiviList)
                {
                    if (o.LSrl == info.LSrl && o.LNumCh == 0)
                        main = o;
                }
                // A main channel the window bound is no longer enabled for adding.
                if (!info.SelectedToAdd || info.IndexAfterAdd < 0 || main == null || !main.SelectedToAdd || main.EnabledToAdd)
                    continue;
                // Each record goes to its absolute slot, and only that slot is marked dirty.
                model.GetRadioSensorAbsolute(info.IndexAfterAdd).Buffer = info.DblSensor.Buffer;
                model.SetDirtyRadioSensorAbsolute(info.IndexAfterAdd);
                // Only a key fob's main channel takes a reserved slot, and only while reserved
                // slots remain.
                if (info.DblSensor.LiviIsKeyFob && info.LNumCh == 0 && hidden < window.LiviBusyListInvisible.Count)
                {
                    int slot = window.LiviBusyListInvisible[hidden++];
                    DeviceBlockLiviSensor buttons = model.GetRadioSensorAbsolute(slot);
                    buttons.Buffer = info.DblSensor.Buffer;
                    // The button slot holds a copy of the fob's record with its channel number set
                    // to WOrtUpr.ORT.
                    buttons.LNumCh = (byte)WOrtUpr.ORT;
                    model.SetDirtyRadioSensorAbsolute(slot);
                }
            }
        }

        /// <summary>
        /// A LiVi sensor is first unbound in the device (already absent counts as done); the
        /// slots of all its channels are then cleared and their partitions reset.
        /// </summary>
        private void PART_buttonDel_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = Model;
            // A fixed copy of the selection; its Count also chooses singular or plural wording in
            // the question.
            var selected = new List<RieltaSensorViewModel>();
            foreach (RieltaSensorViewModel item in PART_listView.SelectedItems)
                selected.Add(item);
            // The hint is shown also when there is no model or loop block.
            if (model == null || model.Config.BlockDvn == null || selected.Count == 0)
            {
                WindowMessageBox.ShowInformation(Application.Current.FindResource("toRemoveOneOrMoreSensorsMakeSelectionFromListThenClickDelete").ToString());
                return;
            }
            string question = Application.Current.FindResource(selected.Count > 1 ? "removeSensors" : "removeSensor").ToString() + "?";
            if (WindowMessageBox.ShowQuestion(question) != MessageBoxResult.Yes)
                return;

            DeviceBlockDvnBase dvn = model.Config.BlockDvn;
            // A radio slot's absolute sensor number is shlsCount plus the slot index; with a count
            // of 8, slot 0 becomes 8.
            int shlsCount = MirevelDeviceModelConst.GetShlsCount(model.Typ);
            foreach (RieltaSensorViewModel item in selected)
            {
                // Each LiVi sensor gets its own delete window; the first not completed stops the
                // loop, while sensors already removed stay removed and are still refreshed below.
                if (dvn.Proto == MirevelProto.Livi)
                {
                    WindowSearchRielta window = new WindowSearchRielta(model);
                    window.OpCode = RadioSensorOpCode.LiviDelete;
                    window.SensorCategory = (int)RadioSensorOpCode.LiviDelete;
                    window.SensorIndex = item.Index;
                    window.ShowDialog();
                    if (!window.AllComplete)
                        break;
                    // Every slot with the same nonzero serial, such as other channels or a key
                    // fob's button slot, is cleared along with the chosen one; a zero serial
                    // clears only the chosen slot.
                    uint serial = dvn.Livi.Sensors[item.Index].LSrl;
                    for (int i = 0; i < dvn.GetRadioSensorsMaxCount(); i++)
                    {
                        if (i == item.Index || (serial != 0 && dvn.Livi.Sensors[i].LSrl == serial))
                        {
                            dvn.Livi.Sensors[i].Factory();
                            model.ResetPartitionAndFlexIndexForDeletedSensor(shlsCount + i);
                        }
                    }
                }
                else if (dvn.Proto == MirevelProto.Rielta)
                {
                    // Rielta sensors are cleared in the configuration only, with no exchange with
                    // the device.
                    dvn.Rielta.Sensors[item.Index].Factory();
                    model.ResetPartitionAndFlexIndexForDeletedSensor(shlsCount + item.Index);
                }
                dvn.IsDirty = true;
            }
            // Runs also after the loop stops early, so deletions already made are shown and
            // reported.
            SetModel(model);
            OnCallbackTacticChanged();
        }

        private void PART_buttonKeyFob_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the row's slot index.
            WindowKeyFob window = new WindowKeyFob((int)((Button)sender).Tag, Model);
            window.ShowDialog();
        }

        /// <summary>
        /// A Rielta sensor is routed through a repeater, one of the other sensors: the route is
        /// added, or with "No" removed, by the device (by physical addresses).
        /// </summary>
        private void PART_buttonRoute_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = Model;
            int idx = (int)((Button)sender).Tag;
            DeviceBlockDvnBase dvn = model.Config.BlockDvn;
            WindowPromt promt = new WindowPromt("Ретранслятор датчика " + (idx + 1));
            var routers = new List<int>();
            // Every listed sensor except the one being routed can be a repeater; routers maps the
            // combo position back to a slot index.
            foreach (int i in dvn.GetRadioSensorsList())
            {
                if (i == idx)
                    continue;
                routers.Add(i);
                promt.PART_comboBox.Items.Add((i + 1) + " - " + dvn.GetRadioSensorsTypeStr(i));
            }
            // Nothing happens when there is no other sensor, the prompt is cancelled or nothing is
            // picked.
            if (routers.Count == 0 || promt.ShowDialog() != true || promt.PART_comboBox.SelectedIndex < 0)
                return;
            int router = routers[promt.PART_comboBox.SelectedIndex];
            // Any answer other than Yes means the route is removed.
            bool isAdd = WindowMessageBox.ShowQuestion("Добавить маршрут через ретранслятор? («Нет» - убрать маршрут)") == MessageBoxResult.Yes;
            WindowRouteRielta window = new WindowRouteRielta(model, dvn.Rielta.Sensors[idx].AdrPhy, dvn.Rielta.Sensors[router].AdrPhy, isAdd);
            window.ShowDialog();
            // The device's route result is reported only when the exchange completed.
            if (window.AllComplete)
                WindowMessageBox.ShowInformation(window.RouteResult.ToText());
        }

        private void OnCallbackTacticChanged()
        {
            if (CallbackTacticChanged != null)
                CallbackTacticChanged(this);
        }
    }

    /// <summary>
    /// Строка радиодатчика вкладки "Интерфейс ШЛС".
    /// </summary>
    public class RieltaSensorViewModel
    {
        private readonly MirevelDeviceModel _model;

        /// <summary>
        /// Slot of the sensor in the loop block's sensor table.
        /// </summary>
        public int Index { get; private set; }

        public string Number
        {
            get { return (Index + 1).ToString(); }
        }

        /// <summary>
        /// Rows raise no change notifications; they show new data only by being recreated in
        /// SetModel.
        /// </summary>
        public string TypStr
        {
            get { return _model.Config.BlockDvn.GetRadioSensorsTypeStr(Index); }
        }

        /// <summary>
        /// The key fob button appears only for LiVi sensors whose record is marked as a key fob.
        /// </summary>
        public Visibility KeyFobVisibility
        {
            get
            {
                DeviceBlockDvnBase dvn = _model.Config.BlockDvn;
                return dvn.Proto == MirevelProto.Livi && dvn.Livi.Sensors[Index].LiviIsKeyFob ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Under Rielta every row gets a route button.
        /// </summary>
        public Visibility RouteVisibility
        {
            get { return _model.Config.BlockDvn.Proto == MirevelProto.Rielta ? Visibility.Visible : Visibility.Collapsed; }
        }

        public RieltaSensorViewModel(MirevelDeviceModel model, int index)
        {
            _model = model;
            Index = index;
        }
    }
}
