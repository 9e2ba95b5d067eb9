/*
 * Lists the loops of the device or of its extension from the diag loop block, one row per loop
 * index, rebuilt on each model assignment. OnModelSet picks the index range. Each row keeps the
 * model and its index, and reads state and resistance from the block whenever the view asks.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Монитор шлейфов: состояние и сопротивление каждого шлейфа по диагностике прибора.
    /// </summary>
    public partial class MonitorShlControl : MonitorListControl
    {
        private readonly ObservableCollection<MonitorShlViewModel> _monShlViewModelColl;

        public ObservableCollection<MonitorShlViewModel> MonShlViewModelColl
        {
            get { return _monShlViewModelColl; }
        }

        protected override void OnModelSet(MirevelDeviceModel model)
        {
            // A null model returns before clearing, so the previous rows stay.
            if (model == null)
                return;

            // An extension device (SKP12) has a loop block of its own after the device's
            // loops in the same diag block.
            int first = 0;
            int count = MirevelDeviceModelConst.GetShlsCount(model.Typ);
            // Read here, so IsForExtensionDevice has to be set before Model for the range to
            // match.
            if (IsForExtensionDevice)
            {
                // The extension's loops follow the device's own: with a device of 8 loops, the
                // extension rows start at index 8 and are numbered from 9.
                first = count;
                count = DeviceBlockShls.SHLS_COUNT;
            }
            _monShlViewModelColl.Clear();
            // The second bound keeps every index inside the diag block's arrays, whatever the two
            // counts add up to.
            for (int i = first; i < first + count && i < MirevelDiagBlockShls.SHLS_COUNT; i++)
                _monShlViewModelColl.Add(new MonitorShlViewModel(model, i, !IsForExtensionDevice));
        }

        public bool IsForExtensionDevice { get; set; }

        public MonitorShlControl()
        {
            IsForExtensionDevice = false;
            _monShlViewModelColl = new ObservableCollection<MonitorShlViewModel>();
            InitializeComponent();
        }
    }

    /// <summary>
    /// Строка монитора шлейфов.
    /// </summary>
    public class MonitorShlViewModel
    {
        private const ushort ResistanceBreak = 65535;

        private readonly MirevelDeviceModel _model;
        private readonly int _index;
        private readonly bool _isOwnLoop;

        public string Number
        {
            // One-based for display: index 0 shows as 1.
            get { return (_index + 1).ToString(); }
        }

        /// <summary>
        /// Only the device's own loops have a loop block to name their type.
        /// </summary>
        public string Typ
        {
            get { return _isOwnLoop ? _model.TypStrGet(_index) : ""; }
        }

        public string State
        {
            get
            {
                MirevelDiagBlockShls shls = _model.Diag.BlockShls;
                if (shls == null || !shls.IsReadAtLeastOnce)
                    return "---";
                return shls.States[_index].ToText();
            }
        }

        public string Resistance
        {
            get
            {
                MirevelDiagBlockShls shls = _model.Diag.BlockShls;
                if (shls == null || !shls.IsReadAtLeastOnce)
                    return "---";
                // 65535 is shown as the break state's text instead of a number; any other value is
                // printed as is.
                return shls.Resistances[_index] == ResistanceBreak ? DiagShlState.Break.ToText() : shls.Resistances[_index].ToString();
            }
        }

        public MonitorShlViewModel(MirevelDeviceModel model, int index, bool isOwnLoop)
        {
            _model = model;
            _index = index;
            _isOwnLoop = isOwnLoop;
        }
    }
}
