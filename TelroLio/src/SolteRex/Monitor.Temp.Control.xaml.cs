using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Монитор измерений: встроенный датчик температуры, внешние датчики DS18 или каналы
    /// телеметрии по диагностике прибора.
    /// </summary>
    public partial class MonitorTempControl : MonitorListControl
    {
        private readonly ObservableCollection<ConfgListItem> _tempColl;

        public ObservableCollection<ConfgListItem> TempColl
        {
            get { return _tempColl; }
        }

        protected override void OnModelSet(MirevelDeviceModel model)
        {
            _tempColl.Clear();
            if (model == null)
                return;
            MirevelDeviceDiag diag = model.Diag;
            bool isTelem = model.Config.BlockTelemEx != null || model.Config.BlockTelemEasy != null;

            // The sensor slots are those of the configuration tab: slot 0 is the built-in
            // sensor, the others are DS18 sensors (slots 1-4 are Dallas keys 0-3) or, with
            // telemetry, its channels of the same number.
            for (int idx = 0; idx < model.TemperatureSensorGetMaxCount(); idx++)
            {
                string id = model.TemperatureSensorGetID(idx);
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
    }
}
