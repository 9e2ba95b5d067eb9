using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Монитор питания: основное питание и АКБ по диагностике прибора.
    /// </summary>
    public partial class MonitorPowerControl : UserControl
    {
        private readonly ObservableCollection<ConfgListItem> _powerColl;

        public ObservableCollection<ConfgListItem> PowerColl
        {
            get { return _powerColl; }
        }

        /// <summary>
        /// The monitor assigns the same model again on each refresh, so the list is rebuilt in
        /// the setter rather than in a property-changed callback.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorPowerControl));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set
            {
                SetValue(ModelProperty, value);
                _powerColl.Clear();
                if (value == null)
                    return;
                MirevelDiagBlockPower power = value.Diag.BlockPower;
                bool isRead = power.IsReadAtLeastOnce;
                // Voltages come in millivolts.
                _powerColl.Add(new ConfgListItem("", "Основное питание",
                    !isRead ? "---" : (power.PowerFlags & MirevelDiagBlockPower.POWER_FLAGS_MAINS) != 0 ? "Норма" : "Отсутствует"));
                _powerColl.Add(new ConfgListItem("", "Напряжение основного питания, В",
                    !isRead ? "---" : Conv.DoubleToStr(power.VoltageMain / 1000.0)));
                _powerColl.Add(new ConfgListItem("", "Резервное питание (АКБ)",
                    !isRead ? "---" :
                    (power.PowerFlags & MirevelDiagBlockPower.POWER_FLAGS_BAT) == 0 ? "Не подключена" :
                    (power.PowerFlags & MirevelDiagBlockPower.POWER_FLAGS_BAT_LOW) != 0 ? "Разряжена" : "Норма"));
                _powerColl.Add(new ConfgListItem("", "Напряжение АКБ, В",
                    !isRead ? "---" : Conv.DoubleToStr(power.VoltageBat / 1000.0)));
            }
        }

        public MonitorPowerControl()
        {
            _powerColl = new ObservableCollection<ConfgListItem>();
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
}
