/*
 * Lists the radio sensors from the device's radio diag block, one row per valid record, rebuilt on
 * each model assignment. Each row wraps a sensor record and formats its number, signal values,
 * bad-level counter and flags when the view asks for them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Монитор радиодатчиков: уровень сигнала и признаки каждого датчика по диагностике
    /// радиоканала прибора.
    /// </summary>
    public partial class MonitorRieltaControl : MonitorListControl
    {
        private readonly ObservableCollection<MonitorRieltaViewModel> _monRieltaViewModelColl;

        public ObservableCollection<MonitorRieltaViewModel> MonRieltaViewModelColl
        {
            get { return _monRieltaViewModelColl; }
        }

        /// <summary>
        /// Only the first Count records of the diag block are valid; none until it has been read.
        /// </summary>
        protected override void OnModelSet(MirevelDeviceModel model)
        {
            // Cleared first, so a null model, a missing block or an unread block all leave the
            // list empty.
            _monRieltaViewModelColl.Clear();
            if (model == null || model.Diag.BlockRielta == null || !model.Diag.BlockRielta.IsReadAtLeastOnce)
                return;
            // Only indexes below Count are taken from Devs; entries past it are not shown.
            for (int i = 0; i < model.Diag.BlockRielta.Count; i++)
                _monRieltaViewModelColl.Add(new MonitorRieltaViewModel(model.Diag.BlockRielta.Devs[i]));
        }

        public MonitorRieltaControl()
        {
            _monRieltaViewModelColl = new ObservableCollection<MonitorRieltaViewModel>();
            InitializeComponent();
        }
    }

    /// <summary>
    /// Строка монитора радиодатчиков.
    /// </summary>
    public class MonitorRieltaViewModel
    {
        private readonly MirevelDiagRieltaDevice _dev;

        /// <summary>
        /// Every property reads the record on each get and raises no change notice; fresh values
        /// come from the list being rebuilt.
        /// </summary>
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
                // Flags are tested one bit at a time, so several states can be listed together.
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_OFFLINE) != 0) states.Add("Нет связи");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_ALARM) != 0) states.Add("Тревога");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_GUARD) != 0) states.Add("На охране");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_DISCHARGE_PRIM) != 0) states.Add("Разряд основной батареи");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_DISCHARGE_SEC) != 0) states.Add("Разряд резервной батареи");
                // Either defect bit, or both, adds a single "Неисправность".
                if ((_dev.Flags & (MirevelDiagBlockRieltaBase.FLAG_DEFECT_1 | MirevelDiagBlockRieltaBase.FLAG_DEFECT_2)) != 0) states.Add("Неисправность");
                if ((_dev.Flags & MirevelDiagBlockRieltaBase.FLAG_SABOTAGE) != 0) states.Add("Саботаж");
                // Example: with OFFLINE and SABOTAGE set, the result is "Нет связи, Саботаж", in
                // the order tested above.
                return states.Count == 0 ? "Норма" : string.Join(", ", states);
            }
        }

        public MonitorRieltaViewModel(MirevelDiagRieltaDevice dev)
        {
            _dev = dev;
        }
    }
}
