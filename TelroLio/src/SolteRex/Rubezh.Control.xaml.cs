/*
 * Edits the Rubezh zone table: one row per entry of the loop block's zone type mask array, each
 * with a partition from the additional loop block when the device has one. Assigning Model
 * rebuilds the rows. Row setters parse the typed text to a byte, write it only when it differs
 * from the stored value and then mark the block they wrote as dirty, so untouched or unchanged
 * edits never make a block dirty. Rows read the configuration on every get, holding only the model
 * and their zone index.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Рубеж": маска типов каждой из 256 зон интерфейса Рубеж (блок ДВН) и раздел зоны
    /// (дополнительный блок ДВН).
    /// </summary>
    public partial class RubezhControl : UserControl
    {
        /// <summary>
        /// Kept for the control's life and refilled in place so bindings to RubezhViewModelColl
        /// stay valid.
        /// </summary>
        private readonly ObservableCollection<RubezhZoneViewModel> _rubezhViewModelColl;

        public ObservableCollection<RubezhZoneViewModel> RubezhViewModelColl
        {
            get { return _rubezhViewModelColl; }
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(RubezhControl),
            new PropertyMetadata(OnModelPropertyChanged));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public RubezhControl()
        {
            _rubezhViewModelColl = new ObservableCollection<RubezhZoneViewModel>();
            InitializeComponent();
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RubezhControl)sender).SetModel((MirevelDeviceModel)e.NewValue);
        }

        /// <summary>
        /// A loop block without the Rubezh table (another protocol's device) shows no zones.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            _rubezhViewModelColl.Clear();
            if (model == null || model.Config.BlockDvn == null || model.Config.BlockDvn.Rubezh == null)
                return;
            // The row count follows the length of MaskTypeZone rather than a fixed number.
            for (int i = 0; i < model.Config.BlockDvn.Rubezh.MaskTypeZone.Length; i++)
                _rubezhViewModelColl.Add(new RubezhZoneViewModel(model, i));
        }
    }

    /// <summary>
    /// Строка зоны вкладки "Рубеж".
    /// </summary>
    public class RubezhZoneViewModel
    {
        private readonly MirevelDeviceModel _model;
        private readonly int _index;

        public string Number
        {
            get { return (_index + 1).ToString(); }
        }

        public string MaskTypeZone
        {
            get { return _model.Config.BlockDvn.Rubezh.MaskTypeZone[_index].ToString(); }
            set
            {
                // A null value is ignored and the stored mask kept.
                if (value == null)
                    return;
                byte mask = value.ToByteEx();
                // Writing only on a real change keeps the block clean when the same value is
                // entered again.
                if (_model.Config.BlockDvn.Rubezh.MaskTypeZone[_index] != mask)
                {
                    _model.Config.BlockDvn.Rubezh.MaskTypeZone[_index] = mask;
                    _model.Config.BlockDvn.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Only a device with the additional loop block keeps a partition per zone.
        /// </summary>
        public bool IsRazdelEditable
        {
            get { return _model.Config.BlockDvnEx != null && _model.Config.BlockDvnEx.RubezhEx != null; }
        }

        public string Razdel
        {
            // Without the additional block the partition shows as empty text and the setter
            // ignores input.
            get { return IsRazdelEditable ? _model.Config.BlockDvnEx.RubezhEx.RubezhRazdel[_index].ToString() : ""; }
            set
            {
                if (value == null || !IsRazdelEditable)
                    return;
                byte razdel = value.ToByteEx();
                if (_model.Config.BlockDvnEx.RubezhEx.RubezhRazdel[_index] != razdel)
                {
                    _model.Config.BlockDvnEx.RubezhEx.RubezhRazdel[_index] = razdel;
                    // Partitions live in the additional block, so that block, not BlockDvn, is
                    // marked dirty.
                    _model.Config.BlockDvnEx.IsDirty = true;
                }
            }
        }

        public RubezhZoneViewModel(MirevelDeviceModel model, int index)
        {
            _model = model;
            _index = index;
        }
    }
}
