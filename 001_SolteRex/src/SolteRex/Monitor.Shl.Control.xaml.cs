using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Монитор шлейфов: состояние и сопротивление каждого шлейфа по диагностике прибора.
    /// </summary>
    public partial class MonitorShlControl : UserControl
    {
        private readonly ObservableCollection<MonitorShlViewModel> _monShlViewModelColl;

        public ObservableCollection<MonitorShlViewModel> MonShlViewModelColl
        {
            get { return _monShlViewModelColl; }
        }

        /// <summary>
        /// The monitor assigns the same model again on each refresh, so the list is rebuilt in
        /// the setter rather than in a property-changed callback.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorShlControl));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set
            {
                SetValue(ModelProperty, value);
                if (value == null)
                    return;

                // An extension device (SKP12) has a loop block of its own after the device's
                // loops in the same diag block.
                int first = 0;
                int count = MirevelDeviceModelConst.GetShlsCount(value.Typ);
                if (IsForExtensionDevice)
                {
                    first = count;
                    count = DeviceBlockShls.SHLS_COUNT;
                }
                _monShlViewModelColl.Clear();
                for (int i = first; i < first + count && i < MirevelDiagBlockShls.SHLS_COUNT; i++)
                    _monShlViewModelColl.Add(new MonitorShlViewModel(value, i, !IsForExtensionDevice));
            }
        }

        public bool IsForExtensionDevice { get; set; }

        public MonitorShlControl()
        {
            IsForExtensionDevice = false;
            _monShlViewModelColl = new ObservableCollection<MonitorShlViewModel>();
            InitializeComponent();
        }

        private void listViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel goes to the monitor's scroll viewer, not to this list.
            if ((sender is ListView) && !e.Handled)
            {
                e.Handled = true;
                var eventArgNew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArgNew.RoutedEvent = MouseWheelEvent;
                eventArgNew.Source = sender;
                (((Control)sender).Parent as UIElement).RaiseEvent(eventArgNew);
            }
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
