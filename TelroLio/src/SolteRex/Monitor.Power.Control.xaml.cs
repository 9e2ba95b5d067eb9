/*
 * Rebuilds four power rows from the diag power block on each model assignment: mains state and
 * voltage, then battery state and voltage. Until the block has been read once, every value is
 * "---".
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Монитор питания: основное питание и АКБ по диагностике прибора.
    /// </summary>
    public partial class MonitorPowerControl : MonitorListControl
    {
        private readonly ObservableCollection<ConfgListItem> _powerColl;

        public ObservableCollection<ConfgListItem> PowerColl
        {
            get { return _powerColl; }
        }

        protected override void OnModelSet(MirevelDeviceModel model)
        {
            // Cleared before the null check, so a null model leaves an empty list.
            _powerColl.Clear();
            if (model == null)
                return;
            MirevelDiagBlockPower power = model.Diag.BlockPower;
            // Read once, so all four rows agree on whether the block has data.
            bool isRead = power.IsReadAtLeastOnce;
            // Voltages come in millivolts.
            _powerColl.Add(new ConfgListItem("", "Основное питание",
                !isRead ? "---" : (power.PowerFlags & MirevelDiagBlockPower.POWER_FLAGS_MAINS) != 0 ? "Норма" : "Отсутствует"));
            // Example: VoltageMain 12500 mV becomes 12.5 V before formatting.
            _powerColl.Add(new ConfgListItem("", "Напряжение основного питания, В",
                !isRead ? "---" : Conv.DoubleToStr(power.VoltageMain / 1000.0)));
            // The battery bit is tested before the low bit, so a low flag without the battery flag
            // still reads as not connected.
            _powerColl.Add(new ConfgListItem("", "Резервное питание (АКБ)",
                !isRead ? "---" :
                (power.PowerFlags & MirevelDiagBlockPower.POWER_FLAGS_BAT) == 0 ? "Не подключена" :
                (power.PowerFlags & MirevelDiagBlockPower.POWER_FLAGS_BAT_LOW) != 0 ? "Разряжена" : "Норма"));
            _powerColl.Add(new ConfgListItem("", "Напряжение АКБ, В",
                !isRead ? "---" : Conv.DoubleToStr(power.VoltageBat / 1000.0)));
        }

        public MonitorPowerControl()
        {
            _powerColl = new ObservableCollection<ConfgListItem>();
            InitializeComponent();
        }
    }
}
