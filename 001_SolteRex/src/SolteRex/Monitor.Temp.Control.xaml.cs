using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Монитор измерений: встроенный датчик температуры, внешние датчики DS18 или каналы
    /// телеметрии по диагностике прибора.
    /// </summary>
    public partial class MonitorTempControl : UserControl
    {
        private readonly ObservableCollection<ConfgListItem> _tempColl;

        public ObservableCollection<ConfgListItem> TempColl
        {
            get { return _tempColl; }
        }

        /// <summary>
        /// The monitor assigns the same model again on each refresh, so the list is rebuilt in
        /// the setter rather than in a property-changed callback.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorTempControl));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set
            {
                SetValue(ModelProperty, value);
                _tempColl.Clear();
                if (value == null)
                    return;
                MirevelDeviceDiag diag = value.Diag;
                bool isTelem = value.Config.BlockTelemEx != null || value.Config.BlockTelemEasy != null;

                // The sensor slots are those of the configuration tab: slot 0 is the built-in
                // sensor, the others are DS18 sensors (slots 1-4 are Dallas keys 0-3) or, with
                // telemetry, its channels of the same number.
                for (int idx = 0; idx < value.TemperatureSensorGetMaxCount(); idx++)
                {
                    string id = value.TemperatureSensorGetID(idx);
                    if (id == "")
                        continue;
                    string text;
                    if (idx == 0)
                        text = diag.BlockTemp.IsReadAtLeastOnce ? TempText(diag.BlockTemp.Temp) : "---";
                    else if (isTelem)
                        text = diag.TelemExDiagIsReadAtLeastOnce ? Conv.DoubleToStr(diag.TelemExDiag.Values[idx]) : "---";
                    else
                        text = diag.BlockExDs18.IsReadAtLeastOnce ? TempText(diag.BlockExDs18.Temps[idx - 1]) : "---";
                    _tempColl.Add(new ConfgListItem("", id, text));
                }
            }
        }

        public MonitorTempControl()
        {
            _tempColl = new ObservableCollection<ConfgListItem>();
            InitializeComponent();
        }

        /// <summary>
        /// Temperatures come in tenths of a degree; NO_SENSOR means the sensor gave no value.
        /// </summary>
        private static string TempText(short temp)
        {
            if (temp == MirevelDiagBlockTemp.NO_SENSOR)
                return "Нет данных";
            return Conv.DoubleToStr(temp / 10.0) + " °C";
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
