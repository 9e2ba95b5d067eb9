/*
 * Shows the log level of one device block as a localized string, so a combo box can display it and
 * change it. The block given to the constructor fixes both the display name and the slot of
 * DeviceBlockLog.Mods that is read and written. ApplyViewModel must attach a DeviceBlockLog before
 * LogLevel is read or set. The setter turns the chosen string back into a level by comparing it
 * with the same localized strings that fill LogLevelItems, and it marks the log dirty only on a
 * real change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SolteRex
{
    public class ServiceLogsViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Null until ApplyViewModel supplies one; LogLevel reads and writes this block's entry of
        /// its Mods.
        /// </summary>
        private DeviceBlockLog _blockLog;
        /// <summary>
        /// Fixed at construction; it selects the resource key used by Name and the index into Mods,
        /// which is the block's enum value cast to byte.
        /// </summary>
        private MirevelBlock _mirevelBlock;

        public string Name
        {
            get
            {
                // Each case looks up a string resource by key, and FindResource throws when the
                // key is missing from the application's resources. Some blocks share a key and
                // differ only by a suffix: Modem2 yields the Modem text plus " 2". Plugin blocks
                // get a literal "Plugin - " prefix.
                switch (_mirevelBlock)
                {
                    case MirevelBlock.Local:      return Application.Current.FindResource("localConfigurator").ToString();
                    case MirevelBlock.Dispatcher: return Application.Current.FindResource("networkManager").ToString();
                    case MirevelBlock.Modem:      return Application.Current.FindResource("logManModem").ToString();
                    case MirevelBlock.Ethernet:   return Application.Current.FindResource("logManEth").ToString();
                    case MirevelBlock.Wifi:       return Application.Current.FindResource("logManWifi").ToString();
                    case MirevelBlock.Telecom:    return Application.Current.FindResource("logManTelecom").ToString();
                    case MirevelBlock.Radio:      return Application.Current.FindResource("logManRadio").ToString();
                    case MirevelBlock.Telem:      return Application.Current.FindResource("telem").ToString();
                    case MirevelBlock.Serial:     return Application.Current.FindResource("logManSerial").ToString();
                    case MirevelBlock.Modem2:     return Application.Current.FindResource("logManModem").ToString() + " 2";
                    case MirevelBlock.Stats:      return Application.Current.FindResource("logStats").ToString();
                    case MirevelBlock.Shutdown:   return Application.Current.FindResource("logShutdown").ToString();
                    case MirevelBlock.Ant:        return Application.Current.FindResource("ant").ToString();
                    case MirevelBlock.Ard:        return Application.Current.FindResource("logTest").ToString();
                    case MirevelBlock.Ard2:       return Application.Current.FindResource("logTest").ToString() + " 2";
                    case MirevelBlock.Rec:        return "Plugin - " + Application.Current.FindResource("logRecord").ToString();
                    case MirevelBlock.Rec2:       return "Plugin - " + Application.Current.FindResource("logRecord").ToString() + " 2";
                    case MirevelBlock.Service:    return Application.Current.FindResource("logService").ToString();
                    case MirevelBlock.EditLevel:  return "Plugin - " + Application.Current.FindResource("logLevel").ToString();
                    case MirevelBlock.Balance:    return "Plugin - " + Application.Current.FindResource("logBalance").ToString();
                    case MirevelBlock.Reg:        return "Plugin - " + Application.Current.FindResource("logReg").ToString();
                    case MirevelBlock.SmsRead:    return "Plugin - " + Application.Current.FindResource("logReadSms").ToString();
                    case MirevelBlock.Incoming:   return "Plugin - " + Application.Current.FindResource("logIncoming").ToString();
                    case MirevelBlock.Sim2:       return "Plugin - " + Application.Current.FindResource("logSim2").ToString();
                    case MirevelBlock.ReportToGis:return "Plugin - " + Application.Current.FindResource("logPlanning").ToString();
                    case MirevelBlock.SmsSync:    return "Plugin - " + Application.Current.FindResource("logSyncSms").ToString();
                    case MirevelBlock.Gprs:       return "Plugin - " + Application.Current.FindResource("logGprs").ToString();
                    case MirevelBlock.Transit:    return "Plugin - " + Application.Current.FindResource("logTransit").ToString();
                    case MirevelBlock.Private:    return "Plugin - " + Application.Current.FindResource("logPrivate").ToString();
                    case MirevelBlock.ModemSleep: return Application.Current.FindResource("logModemSleep").ToString();
                    case MirevelBlock.SmsCmd:     return Application.Current.FindResource("logSmsCommand").ToString();
                    // Channel entries are the chCapital text plus a fixed label, and the label
                    // need not match the member name: ETH3 gives " USB" and ETH4 gives " Telephone
                    // line".
                    case MirevelBlock.Mi1:        return Application.Current.FindResource("chCapital").ToString() + " MI";
                    case MirevelBlock.Mi2:        return Application.Current.FindResource("chCapital").ToString() + " MI2";
                    case MirevelBlock.T1:         return Application.Current.FindResource("chCapital").ToString() + " DATA";
                    case MirevelBlock.SMS1:       return Application.Current.FindResource("chCapital").ToString() + " SMS";
                    case MirevelBlock.V1:         return Application.Current.FindResource("chCapital").ToString() + " VOICE";
                    case MirevelBlock.ETH1:       return Application.Current.FindResource("chCapital").ToString() + " ETH";
                    case MirevelBlock.ETH2:       return Application.Current.FindResource("chCapital").ToString() + " ETH2";
                    case MirevelBlock.ETH3:       return Application.Current.FindResource("chCapital").ToString() + " USB";
                    case MirevelBlock.ETH4:       return Application.Current.FindResource("chCapital").ToString() + " Telephone line";
                    case MirevelBlock.WIFI1:      return Application.Current.FindResource("chCapital").ToString() + " WIFI";
                    case MirevelBlock.WIFI2:      return Application.Current.FindResource("chCapital").ToString() + " WIFI2";
                    case MirevelBlock.ExKd:       return Application.Current.FindResource("logExKd").ToString();
                    case MirevelBlock.Ds18:       return Application.Current.FindResource("logExDs18").ToString();
                    case MirevelBlock.Navigate:   return Application.Current.FindResource("logNavigate").ToString();
                    case MirevelBlock.VirtCmd:    return "Plugin - " + Application.Current.FindResource("logCmd").ToString();
                    // Blocks without a case fall back to ToText on the enum value instead of a
                    // resource.
                    default: return _mirevelBlock.ToText();
                }
            }
        }

        /// <summary>
        /// Exposed as display text, so the combo box binds strings rather than enum values.
        /// </summary>
        public string LogLevel
        {
            get
            {
                // Needs an attached log; the slot is the block's enum value cast to byte, so a
                // block whose value is 3 reads Mods[3].
                return LogLevelLocalized(_blockLog.Mods[(byte)_mirevelBlock]);
            }
            set
            {
                // Text that matches no case keeps this default, so any string outside
                // LogLevelItems sets the block to Druid. The checks run in the same order as
                // LogLevelItems, and if two resources gave the same text, the earlier level would
                // win. Example: the text of the "info" resource maps to High.
                var val = MirevelDeviceLogLevel.Druid;
                if (value == LogLevelLocalized(MirevelDeviceLogLevel.Druid)) val = MirevelDeviceLogLevel.Druid;
                else if (value == LogLevelLocalized(MirevelDeviceLogLevel.Low)) val = MirevelDeviceLogLevel.Low;
                else if (value == LogLevelLocalized(MirevelDeviceLogLevel.Medium)) val = MirevelDeviceLogLevel.Medium;
                else if (value == LogLevelLocalized(MirevelDeviceLogLevel.High)) val = MirevelDeviceLogLevel.High;
                else if (value == LogLevelLocalized(MirevelDeviceLogLevel.Debug)) val = MirevelDeviceLogLevel.Debug;
                else if (value == LogLevelLocalized(MirevelDeviceLogLevel.Any)) val = MirevelDeviceLogLevel.Any;

                // Writing only on a change keeps IsDirty false when the current level is picked
                // again; no change notification is raised here.
                if (_blockLog.Mods[(byte)_mirevelBlock] != val)
                {
                    _blockLog.Mods[(byte)_mirevelBlock] = val;
                    _blockLog.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Filled once in the constructor with the six level texts, in the order the setter checks
        /// them.
        /// </summary>
        public List<string> LogLevelItems { get; set; }
        /// <summary>
        /// Plain property without change notification; bound controls see a new value only through
        /// ApplyViewModel's explicit notification.
        /// </summary>
        public bool ComboEnabled { get; set; }

        /// <summary>
        /// Starts detached, with no log and the combo disabled. The level texts are resolved here,
        /// once, so LogLevelItems keeps the texts it got at construction.
        /// </summary>
        public ServiceLogsViewModel(MirevelBlock mirevelBlock)
        {
            _blockLog = null;
            _mirevelBlock = mirevelBlock;

            LogLevelItems = new List<string>();
            LogLevelItems.Add(LogLevelLocalized(MirevelDeviceLogLevel.Druid));
            LogLevelItems.Add(LogLevelLocalized(MirevelDeviceLogLevel.Low));
            LogLevelItems.Add(LogLevelLocalized(MirevelDeviceLogLevel.Medium));
            LogLevelItems.Add(LogLevelLocalized(MirevelDeviceLogLevel.High));
            LogLevelItems.Add(LogLevelLocalized(MirevelDeviceLogLevel.Debug));
            LogLevelItems.Add(LogLevelLocalized(MirevelDeviceLogLevel.Any));

            ComboEnabled = false;
        }

        /// <summary>
        /// Attaches the log and the enabled flag. Notifications are raised only for a non-null log,
        /// so passing null sends none, and LogLevel must not be read again until a log is attached.
        /// </summary>
        public void ApplyViewModel(DeviceBlockLog blockLog, bool comboEnabled)
        {
            _blockLog = blockLog;
            ComboEnabled = comboEnabled;
            if (_blockLog != null)
            {
                OnPropertyChanged("LogLevel");
                OnPropertyChanged("ComboEnabled");
            }
        }

        /// <summary>
        /// Both LogLevelItems and the LogLevel setter use this one mapping, so the texts they
        /// compare always agree. Levels outside the six cases fall back to ToText, and the setter
        /// cannot map that text back to them.
        /// </summary>
        private string LogLevelLocalized(MirevelDeviceLogLevel lvl)
        {
            switch (lvl)
            {
                case MirevelDeviceLogLevel.Druid:     return Application.Current.FindResource("comboOff").ToString();
                case MirevelDeviceLogLevel.Low:       return Application.Current.FindResource("err").ToString();
                case MirevelDeviceLogLevel.Medium:    return Application.Current.FindResource("warning").ToString();
                case MirevelDeviceLogLevel.High:      return Application.Current.FindResource("info").ToString();
                case MirevelDeviceLogLevel.Debug:     return Application.Current.FindResource("debug").ToString();
                case MirevelDeviceLogLevel.Any:       return Application.Current.FindResource("allIncl").ToString();
                default: return lvl.ToText();
            }
        }
    }
}
