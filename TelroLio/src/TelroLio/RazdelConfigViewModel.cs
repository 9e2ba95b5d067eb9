using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using SolteRex;

namespace TelroLio
{
    /// <summary>
    /// Вкладка "Конфигурация" раздела: общие параметры раздела и строка на каждый раздел
    /// блока разделов 2.
    /// </summary>
    public class RazdelConfigViewModel : ModuleNotifyBase
    {
        private readonly RazdelConfigControl _master;
        private MirevelDeviceModel _model;
        private readonly ObservableCollection<ConfgListItem> _partiteViewModelColl;
        private readonly ObservableCollection<Partite2ViewModel> _partite2ViewModelColl;
        private readonly ComboBox _comboBoxSelfNumber;
        private readonly ConfgListItem _listItem_comboBoxPartite_SelfNumber;
        private readonly ConfgListItem _listItem_textBoxShls_TimeEntry;

        public ObservableCollection<ConfgListItem> PartiteViewModelColl
        {
            get { return _partiteViewModelColl; }
        }

        public ObservableCollection<Partite2ViewModel> Partite2ViewModelColl
        {
            get { return _partite2ViewModelColl; }
        }

        /// <summary>
        /// The device's own partition (0 or 1 for the two types that let it be chosen). A change
        /// renumbers the keys, outputs and loops of the device, so the owner redraws the tree.
        /// </summary>
        public string Partite_SelfNumber
        {
            get { return _model == null ? "" : _model.PartiteGetSelfNumber().ToString(); }
            set
            {
                if (value == null || _model == null || value == Partite_SelfNumber)
                    return;
                _model.PartiteSetSelfNumber(_model.Typ, value.ToIntEx());
                _master.OnCallbackSelfRazdelChanged();
            }
        }

        /// <summary>
        /// Entry delay of the device's loops, seconds.
        /// </summary>
        public string Shls_TimeEntry
        {
            get
            {
                if (_model == null || _model.Config.BlockShls == null)
                    return "";
                return _model.Config.BlockShls.TimeEntry.ToString();
            }
            set
            {
                if (value == null || _model == null || _model.Config.BlockShls == null)
                    return;
                ushort time = value.ToUInt16Ex();
                if (_model.Config.BlockShls.TimeEntry != time)
                {
                    _model.Config.BlockShls.TimeEntry = time;
                    _model.Config.BlockShls.IsDirty = true;
                }
            }
        }

        public RazdelConfigViewModel(RazdelConfigControl master)
        {
            _master = master;
            _partiteViewModelColl = new ObservableCollection<ConfgListItem>();
            _partite2ViewModelColl = new ObservableCollection<Partite2ViewModel>();

            _comboBoxSelfNumber = new ComboBox();
            _comboBoxSelfNumber.Items.Add("0");
            _comboBoxSelfNumber.Items.Add("1");
            _comboBoxSelfNumber.SetBinding(ComboBox.SelectedItemProperty, new Binding("Partite_SelfNumber") { Source = this });
            _listItem_comboBoxPartite_SelfNumber = new ConfgListItem("Раздел", "Номер собственного раздела", _comboBoxSelfNumber);

            TextBox textBox = new TextBox();
            textBox.MaxLength = 5;
            textBox.SetBinding(TextBox.TextProperty, new Binding("Shls_TimeEntry") { Source = this });
            _listItem_textBoxShls_TimeEntry = new ConfgListItem("Раздел", "Задержка на вход, с", textBox);
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _partiteViewModelColl.Clear();
            _partite2ViewModelColl.Clear();
            _model = model;
            if (model == null)
                return;

            // Only Mk1 and ASPTK keep a chosen own partition; an SKP at the address may forbid
            // changing it.
            if (model.Typ == MirevelDeviceTyp.Mk1 || model.Typ == MirevelDeviceTyp.ASPTK)
            {
                _comboBoxSelfNumber.IsEnabled = !model.IsSkpProhibitsSelfRazdelChange();
                _partiteViewModelColl.Add(_listItem_comboBoxPartite_SelfNumber);
                OnPropertyChanged("Partite_SelfNumber");
            }
            if (model.Config.BlockShls != null)
            {
                _partiteViewModelColl.Add(_listItem_textBoxShls_TimeEntry);
                OnPropertyChanged("Shls_TimeEntry");
            }

            if (model.Config.BlockPartite2 != null && ((DeviceBlockBase)model.Config.BlockPartite2).IsSupportedByFirmware)
            {
                for (int i = 0; i < DeviceBlockPartite2.RAZDELS_COUNT; i++)
                    _partite2ViewModelColl.Add(new Partite2ViewModel(i, model));
            }
        }
    }

    /// <summary>
    /// Строка раздела блока разделов 2: совместная постановка/снятие и число попыток ввода кода.
    /// </summary>
    public class Partite2ViewModel : ModuleNotifyBase
    {
        private readonly int _index;
        private readonly MirevelDeviceModel _model;

        /// <summary>
        /// Zero-based partition number; the schedule button passes it on.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// The partition is armed and disarmed together with the start partition: its bit in
        /// both joint masks of the partitions block.
        /// </summary>
        public bool IsJointOnOff
        {
            get
            {
                DeviceBlockPartite partite = _model.Config.BlockPartite;
                return partite != null && (partite.ParentOnAll & (1 << _index)) != 0 && (partite.ParentOffAll & (1 << _index)) != 0;
            }
            set
            {
                DeviceBlockPartite partite = _model.Config.BlockPartite;
                if (partite == null || value == IsJointOnOff)
                    return;
                ushort bit = (ushort)(1 << _index);
                if (value)
                {
                    partite.ParentOnAll |= bit;
                    partite.ParentOffAll |= bit;
                }
                else
                {
                    partite.ParentOnAll &= (ushort)~bit;
                    partite.ParentOffAll &= (ushort)~bit;
                }
                partite.IsDirty = true;
            }
        }

        public string TryCount2
        {
            get { return _model.Config.BlockPartite2.TryCount2[_index].ToString(); }
        }

        public Partite2ViewModel(int index, MirevelDeviceModel model)
        {
            _index = index;
            _model = model;
        }

        /// <summary>
        /// The joint masks can change from the guard on/off selection of another row, so the
        /// check box reads them again.
        /// </summary>
        public void OnSelectionChangedRazdelGuardOnOff()
        {
            OnPropertyChanged("IsJointOnOff");
        }
    }
}
