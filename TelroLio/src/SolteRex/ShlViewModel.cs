using System.Collections.ObjectModel;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Шлейфы": номер первого шлейфа прибора и строка на каждый его шлейф.
    /// </summary>
    public class ShlViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model;
        private readonly ObservableCollection<ShlItemViewModel> _shlViewModelColl;

        public ObservableCollection<ShlItemViewModel> ShlViewModelColl
        {
            get { return _shlViewModelColl; }
        }

        /// <summary>
        /// Номер первого шлейфа прибора, с 1 (в блоке хранится с 0). Пусто, если у прибора нет
        /// блока шлейфов.
        /// </summary>
        public string ShlIndex
        {
            get
            {
                if (_model == null || _model.Config.BlockShls == null)
                    return "";
                return (_model.Config.BlockShls.Index + 1).ToString();
            }
            set
            {
                if (value == null || _model == null || _model.Config.BlockShls == null)
                    return;
                int index = value.ToIntEx() - 1;
                // A number that does not parse gives -1 here and is ignored.
                if (index < 0 || index == _model.Config.BlockShls.Index)
                    return;
                _model.Config.BlockShls.Index = (byte)index;
                _model.Config.BlockShls.IsDirty = true;
                OnPropertyChanged("ShlIndex");
            }
        }

        public ShlViewModel()
        {
            _shlViewModelColl = new ObservableCollection<ShlItemViewModel>();
        }

        /// <summary>
        /// One row per loop of the device type; a loop without a block (e.g. a Ze not yet bound
        /// to its parent) gets no row. A null model leaves the list empty.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model, bool isForExtensionDevice)
        {
            _shlViewModelColl.Clear();
            _model = model;
            if (model != null)
            {
                int count = MirevelDeviceModelConst.GetShlsCount(model.Typ);
                for (int i = 0; i < count; i++)
                {
                    if (model.ShlCommonBlockGet(i) != null)
                        _shlViewModelColl.Add(new ShlItemViewModel(model, i));
                }
            }
            OnPropertyChanged("ShlIndex");
        }

        /// <summary>
        /// A loop has one fire policy, so switching one fire icon on turns the others off; the
        /// icons of every row are read again from the loop blocks after a click.
        /// </summary>
        public void ShlUpdateFire()
        {
            foreach (ShlItemViewModel item in _shlViewModelColl)
                item.Refresh();
        }
    }

    /// <summary>
    /// Строка шлейфа: режимы и тип показываются непрозрачностью значков (1 - включено, 0.3 -
    /// выключено), как их переключает ShlControl.
    /// </summary>
    public class ShlItemViewModel : ModuleNotifyBase
    {
        private const double On = 1.0;
        private const double Off = 0.3;

        private readonly MirevelDeviceModel _model;
        private readonly int _ix;

        /// <summary>
        /// Position of the loop in the device's loop block (as ShlCommonBlockGet takes it).
        /// </summary>
        public int Ix
        {
            get { return _ix; }
        }

        /// <summary>
        /// The loop's number can be reassigned (ShlControl's link in the "№" column) only where the
        /// device keeps flexible sensor numbers; elsewhere there is no table to write it to.
        /// </summary>
        public bool IsNumberFlexible
        {
            get { return _model.IsSensorNumbersFlexible(); }
        }

        /// <summary>
        /// Раздел шлейфа в сквозной нумерации (со смещением собственного раздела прибора).
        /// </summary>
        public string RazdelItemSelected
        {
            get
            {
                MirevelDeviceModel device = _model.DeviceSti == null ? _model : _model.DeviceSti;
                int number = Shl.Index - 1;
                // The main device keeps a partition per loop (numbers already offset); a
                // sub-device's loops belong to its own partition.
                if (_model.DeviceSti == null && device.Config.BlockPartite != null && number >= 0 && number < DeviceBlockPartite.SHLS_COUNT)
                    return device.Config.BlockPartite.Shls[number].Razdel.ToString();
                return (_model.Razdel + device.PartiteGetSelfNumber()).ToString();
            }
        }

        public double QuickOpacity { get { return Shl.Quick ? On : Off; } set { SetFlag(value, (shl, on) => shl.Quick = on); } }
        public double PauseOpacity { get { return Shl.Pause ? On : Off; } set { SetFlag(value, (shl, on) => shl.Pause = on); } }
        public double AutoOpacity { get { return Shl.Auto ? On : Off; } set { SetFlag(value, (shl, on) => shl.Auto = on); } }
        public double AlwaysOpacity { get { return Shl.Always ? On : Off; } set { SetFlag(value, (shl, on) => shl.Always = on); } }
        public double QuietOpacity { get { return Shl.Quiet ? On : Off; } set { SetFlag(value, (shl, on) => shl.Quiet = on); } }
        public double InvertOpacity { get { return Shl.Invert ? On : Off; } set { SetFlag(value, (shl, on) => shl.Invert = on); } }

        // The four fire icons follow the order of MirevelShlPolicyL, which is the order of the
        // loop's fire policies.
        public double FireTwoSmokeOpacity { get { return PolicyOpacity(MirevelShlPolicyL.TwoSmoke); } set { SetPolicy(value, MirevelShlPolicyL.TwoSmoke); } }
        public double FireOneSmokeOpacity { get { return PolicyOpacity(MirevelShlPolicyL.OneSmoke); } set { SetPolicy(value, MirevelShlPolicyL.OneSmoke); } }
        public double FireTwoHotOpacity { get { return PolicyOpacity(MirevelShlPolicyL.TwoHot); } set { SetPolicy(value, MirevelShlPolicyL.TwoHot); } }
        public double FireOneOpacity { get { return PolicyOpacity(MirevelShlPolicyL.One); } set { SetPolicy(value, MirevelShlPolicyL.One); } }

        public ShlItemViewModel(MirevelDeviceModel model, int ix)
        {
            _model = model;
            _ix = ix;
        }

        private DeviceBlockShl Shl
        {
            get { return _model.ShlCommonBlockGet(_ix); }
        }

        private void SetFlag(double opacity, System.Action<DeviceBlockShl, bool> set)
        {
            set(Shl, opacity == On);
            _model.ShlCommonBlockSetDirty(true);
        }

        private double PolicyOpacity(MirevelShlPolicyL policy)
        {
            return Shl.Typ == MirevelShlTyp.FireInput && Shl.Policy == (MirevelShlPolicy)policy ? On : Off;
        }

        /// <summary>
        /// Switching a fire icon on makes the loop a fire input with that policy; switching the
        /// lit icon off makes it a guard input again.
        /// </summary>
        private void SetPolicy(double opacity, MirevelShlPolicyL policy)
        {
            DeviceBlockShl shl = Shl;
            if (opacity == On)
            {
                shl.Typ = MirevelShlTyp.FireInput;
                shl.Policy = (MirevelShlPolicy)policy;
            }
            else if (PolicyOpacity(policy) == On)
            {
                shl.Typ = MirevelShlTyp.GuardInput;
            }
            _model.ShlCommonBlockSetDirty(true);
        }

        public void Refresh()
        {
            OnPropertyChanged("FireTwoSmokeOpacity");
            OnPropertyChanged("FireOneSmokeOpacity");
            OnPropertyChanged("FireTwoHotOpacity");
            OnPropertyChanged("FireOneOpacity");
            OnPropertyChanged("QuickOpacity");
            OnPropertyChanged("PauseOpacity");
            OnPropertyChanged("AutoOpacity");
            OnPropertyChanged("AlwaysOpacity");
            OnPropertyChanged("QuietOpacity");
            OnPropertyChanged("InvertOpacity");
        }
    }
}
