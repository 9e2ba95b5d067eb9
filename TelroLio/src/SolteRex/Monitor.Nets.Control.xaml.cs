/*
 * Builds a table of network rows from the device's configuration and keeps each row's text box
 * paired with a function that reads its current value. OnModelSet builds the rows once per model,
 * choosing the modem, balance, Ethernet and Wi-Fi groups by which configuration blocks exist. On
 * every call it then runs RefreshValues, which re-reads each function into its text box. The rows
 * therefore stay in place between refreshes, and only their text changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Монитор сетей связи: GSM модемы, баланс SIM-карты, Ethernet и Wi-Fi по диагностике прибора.
    /// </summary>
    public partial class MonitorNetsControl : MonitorListControl
    {
        /// <summary>
        /// The model the rows were built for. The rows are built again only for another model
        /// (or after this is cleared); for the same model only their values are read again.
        /// </summary>
        public MirevelDeviceModel _modelLast;

        /// <summary>
        /// Rows shown by the list; each carries the TextBlock whose text RefreshValues rewrites.
        /// </summary>
        private readonly ObservableCollection<ConfgListItem> _netsColl;
        /// <summary>
        /// Parallel to the rows: each text box paired with its value reader, in the order they were
        /// added.
        /// </summary>
        private readonly List<KeyValuePair<TextBlock, Func<string>>> _values;

        public ObservableCollection<ConfgListItem> NetsColl
        {
            get { return _netsColl; }
        }

        public MonitorNetsControl()
        {
            _netsColl = new ObservableCollection<ConfgListItem>();
            _values = new List<KeyValuePair<TextBlock, Func<string>>>();
            InitializeComponent();
        }

        protected override void OnModelSet(MirevelDeviceModel model)
        {
            // A null model leaves the last rows and values as they were.
            if (model == null)
                return;
            // Reference comparison: assigning the same model again skips the rebuild and goes
            // straight to RefreshValues.
            if (model != _modelLast)
            {
                // Both lists are cleared together, so no reader outlives its row.
                _netsColl.Clear();
                _values.Clear();
                // Every diag block exists for every device; the configuration tells which
                // networks the device has: SIM cards (BlockSti), Ethernet, Wi-Fi.
                MirevelDeviceDiag diag = model.Diag;
                // With SIM support, both modems get six rows each, plus one balance row: 13 rows
                // in all.
                if (model.Config.BlockSti != null)
                {
                    AddModem("GSM модем 1", diag.BlockModem1);
                    AddModem("GSM модем 2", diag.BlockModem2);
                    AddRow(Application.Current.FindResource("logBalance").ToString(), "USSD-ответ оператора", diag.BlockBalance, () => diag.BlockBalance.Balance);
                }
                // Ethernet adds three status rows and four address rows; the Wi-Fi group below
                // adds four and four.
                if (model.Config.BlockEth != null)
                {
                    MirevelDiagBlockEth eth = diag.BlockDiagEth;
                    // Each flag test masks one bit of EthFlags; any nonzero result counts as set.
                    AddRow("Ethernet", "Кабель", eth, () => (eth.EthFlags & MirevelDiagBlockEth.ETH_FLAGS_CABLE) != 0 ? "Подключен" : "Не подключен");
                    AddRow("Ethernet", "Связь с сервером", eth, () => (eth.EthFlags & MirevelDiagBlockEth.ETH_FLAGS_ONLINE) != 0 ? "Есть" : "Нет");
                    AddRow("Ethernet", "MAC адрес", eth, () => Conv.BufferToAscii(eth.MacAdr.Buffer, ":"));
                    AddAddresses("Ethernet", eth, eth.IpLocal, eth.IpMask, eth.IpGateway, eth.IpDns);
                }
                if (model.Config.BlockWifi != null)
                {
                    MirevelDiagBlockWiFi wifi = diag.BlockDiagWiFi;
                    AddRow("Wi-Fi", "Сеть", wifi, () => (wifi.WiFiFlags & MirevelDiagBlockWiFi.WIFI_FLAGS_NET) != 0 ? "Подключен" : "Не подключен");
                    AddRow("Wi-Fi", "Связь с сервером", wifi, () => (wifi.WiFiFlags & MirevelDiagBlockWiFi.WIFI_FLAGS_ONLINE) != 0 ? "Есть" : "Нет");
                    AddRow("Wi-Fi", "Уровень сигнала, дБм", wifi, () => wifi.Rssi.ToString());
                    AddRow("Wi-Fi", "MAC адрес", wifi, () => Conv.BufferToAscii(wifi.MacAdr.Buffer, ":"));
                    AddAddresses("Wi-Fi", wifi, wifi.IpLocal, wifi.IpMask, wifi.IpGateway, wifi.IpDns);
                }
                // Stored only after all rows exist, so the next call with this model refreshes
                // instead of rebuilding.
                _modelLast = model;
            }
            RefreshValues();
        }

        private void AddModem(string category, MirevelDiagBlockModem modem)
        {
            // CSQ 99 is the modem's "not known"; 0..31 is the signal level.
            AddRow(category, "Уровень сигнала (0-31)", modem, () => modem.Csq == 99 ? "Неизвестно" : modem.Csq.ToString());
            AddRow(category, "Регистрация в сети", modem, () => RegText(modem.Reg));
            AddRow(category, "Оператор", modem, () => modem.Operator);
            AddRow(category, "SIM-карта", modem, () => (modem.ModemFlags & MirevelDiagBlockModem.MODEM_FLAGS_SIM) != 0 ? "Установлена" : "Нет");
            AddRow(category, "GPRS", modem, () => (modem.ModemFlags & MirevelDiagBlockModem.MODEM_FLAGS_GPRS) != 0 ? "Подключен" : "Не подключен");
            AddRow(category, "IMEI", modem, () => modem.Imei);
        }

        /// <summary>
        /// The IpAddr objects are captured, and their Text is read at each refresh rather than once
        /// here.
        /// </summary>
        private void AddAddresses(string category, MirevelDiagBlockBase block, IpAddr ip, IpAddr mask, IpAddr gateway, IpAddr dns)
        {
            AddRow(category, "IP адрес", block, () => ip.Text);
            AddRow(category, "Маска подсети", block, () => mask.Text);
            AddRow(category, "Шлюз", block, () => gateway.Text);
            AddRow(category, "DNS сервер", block, () => dns.Text);
        }

        /// <summary>
        /// Registration codes as the modem reports them (+CREG).
        /// </summary>
        private static string RegText(byte reg)
        {
            // Code 4 and any other unlisted value fall to the default; for example, reg 5 gives
            // roaming, while reg 4 gives unknown.
            switch (reg)
            {
                case 0: return "Не зарегистрирован";
                case 1: return "Домашняя сеть";
                case 2: return "Поиск сети";
                case 3: return "Регистрация отклонена";
                case 5: return "Роуминг";
                default: return "Неизвестно";
            }
        }

        /// <summary>
        /// The value reads "---" until its diag block has been read from the device once.
        /// </summary>
        private void AddRow(string category, string name, MirevelDiagBlockBase block, Func<string> value)
        {
            TextBlock textBlock = new TextBlock();
            _netsColl.Add(new ConfgListItem(category, name, textBlock));
            // The read check sits inside the stored reader, so a block read after the rows were
            // built shows its value at the next refresh without a rebuild.
            _values.Add(new KeyValuePair<TextBlock, Func<string>>(textBlock, () => block.IsReadAtLeastOnce ? value() : "---"));
        }

        private void RefreshValues()
        {
            // Runs every reader in build order; each assignment updates its TextBlock directly.
            foreach (KeyValuePair<TextBlock, Func<string>> value in _values)
                value.Key.Text = value.Value();
        }
    }
}
