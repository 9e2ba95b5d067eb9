using System;
using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Настройка сервисного журнала прибора: уровень записи для каждого модуля. Правится копия
    /// блока журнала (BlockLog); вызывающий после OK переносит её в конфигурацию и пишет в прибор.
    /// </summary>
    public partial class WindowServiceLogs : Window
    {
        /// <summary>
        /// Уровни, выбранные в окне
        /// </summary>
        public DeviceBlockLog BlockLog { get; private set; }

        public WindowServiceLogs(MirevelDeviceModel device)
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            BlockLog = new DeviceBlockLog();
            BlockLog.CopyConfig(device.Config.BlockLog);

            var rows = new List<ServiceLogsViewModel>();
            foreach (MirevelBlock block in Enum.GetValues(typeof(MirevelBlock)))
            {
                var row = new ServiceLogsViewModel(block);
                row.ApplyViewModel(BlockLog, true);
                rows.Add(row);
            }
            PART_listView.ItemsSource = rows;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
