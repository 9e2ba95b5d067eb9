using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Монитор радиодатчиков: уровень сигнала и признаки каждого датчика по диагностике
    /// радиоканала прибора.
    /// </summary>
    public partial class MonitorRieltaControl : UserControl
    {
        private readonly ObservableCollection<MonitorRieltaViewModel> _monRieltaViewModelColl;

        public ObservableCollection<MonitorRieltaViewModel> MonRieltaViewModelColl
        {
            get { return _monRieltaViewModelColl; }
        }

        /// <summary>
        /// The monitor assigns the same model again on each refresh, so the list is rebuilt in
        /// the setter rather than in a property-changed callback. Only the first Count records of
        /// the diag block are valid; none until it has been read.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorRieltaControl));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set
            {
                SetValue(ModelProperty, value);
                _monRieltaViewModelColl.Clear();
                if (value == null || value.Diag.BlockRielta == null || !value.Diag.BlockRielta.IsReadAtLeastOnce)
                    return;
                for (int i = 0; i < value.Diag.BlockRielta.Count; i++)
                    _monRieltaViewModelColl.Add(new MonitorRieltaViewModel(value.Diag.BlockRielta.Devs[i]));
            }
        }

        public MonitorRieltaControl()
        {
            _monRieltaViewModelColl = new ObservableCollection<MonitorRieltaViewModel>();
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
    /// Строка монитора радиодатчиков.
    /// </summary>
    public class MonitorRieltaViewModel
    {
        private readonly MirevelDiagRieltaDevice _dev;

        public string Number { get { return _dev.AdrLog.ToString(); } }
        public string Rssi { get { return _dev.Rssi.ToString(); } }
        public string Lqi { get { return _dev.Lqi.ToString(); } }
        public string BadLevelCounter { get { return _dev.BadLevelCounter.ToString(); } }

        /// <summary>
        /// The set flags of the sensor, comma separated; "Норма" when none is set.
        /// </summary>
        public string State
        {
            get
            {
                var states = new List<string>();
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_OFFLINE) != 0) states.Add("Нет связи");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_ALARM) != 0) states.Add("Тревога");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_GUARD) != 0) states.Add("На охране");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_DISCHARGE_PRIM) != 0) states.Add("Разряд основной батареи");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_DISCHARGE_SEC) != 0) states.Add("Разряд резервной батареи");
                if ((_dev.Flags & (MirevelDiagBlockRieltaBase.FLAG_DEFECT_1 | MirevelDiagBlockRieltaBase.FLAG_DEFECT_2)) != 0) states.Add("Неисправность");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_SABOTAGE) != 0) states.Add("Саботаж");
                return states.Count == 0 ? "Норма" : string.Join(", ", states);
            }
        }

        public MonitorRieltaViewModel(MirevelDiagRieltaDevice dev)
        {
            _dev = dev;
        }
    }
}
