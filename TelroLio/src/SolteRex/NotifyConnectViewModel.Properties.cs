/*
 * Binds the channel rows of a device's notification settings to its configuration blocks. Each
 * bound property reaches its block through an accessor on `_model.Config` and, while no model is
 * applied, reads as an empty string and ignores writes. Writes go through `SetIf`, the port
 * helpers, `IpSet` or `DhcpSet`. These store a value only when it differs from the current one,
 * and only then set the block's `IsDirty`. Edits to TCP/IP or Ethernet addresses, ports or on/off
 * flags then re-run the duplicate-server check of that channel pair. Choice texts such as on/off,
 * yes/no and return time are looked up in the application resources, so reads and writes compare
 * against the same localized strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Поля, строка канала в списке вкладки "Оповещение" и свойства, к которым привязаны поля
    /// ввода канала: каждое читает и пишет свой блок конфигурации прибора (блок помечается
    /// измененным, только если значение поменялось).
    /// </summary>
    public partial class NotifyConnectViewModel : ModuleNotifyBase
    {
        #region Поля

        /// <summary>
        /// Selects the channel this row shows. It picks the caption in `StiName` and the block
        /// whose flag `StiFlag` reads and writes.
        /// </summary>
        private StiType _stiType;
        private int _stiIndex;
        /// <summary>
        /// The device model every accessor below goes through. While it is null, `StiFlag` reads
        /// false, the text getters return "" and the setters return without storing.
        /// </summary>
        private MirevelDeviceModel _model;
        private NotifyTyp _notifyType;
        private bool _isSelected;
        private ObservableCollection<ConfgListItem> _stiPropViewModelColl;

        /// <summary>
        /// Decides whether `EthernetWifi_Pass` returns the real password or one bullet per
        /// character.
        /// </summary>
        private bool _isEyeOpen;
        private bool _isTextChangedInProgress;
        private Image _iconEyeOpen;
        private Image _iconEyeClosed;
        private Button _buttonEthernetWifi_Pass;

        private Grid _gridSelfNumberUssd0, _gridSelfNumberUssd1, _gridBalanceUssd0, _gridBalanceUssd1;
        private TextBox _textBoxSelfNumberUssd0, _textBoxSelfNumberUssd1, _textBoxBalanceUssd0, _textBoxBalanceUssd1;
        private TextBox _textBoxTcpIp_Login0, _textBoxTcpIp_Pass0, _textBoxTcpIp_Apn0, _textBoxTcpIp_ProtLogin, _textBoxTcpIp_ProtPass;
        private TextBox _textBoxEthernet_LocalIp, _textBoxEthernet_Mask, _textBoxEthernet_Gateway, _textBoxEthernet_Dns, _textBoxEthernet_Mac;
        private TextBox _textBoxEthernet2_LocalIp, _textBoxEthernet2_Mask, _textBoxEthernet2_Gateway, _textBoxEthernet2_Dns;
        private TextBox _textBoxEthernetWifi_Ssid, _textBoxEthernetWifi_Pass;
        private ComboBox _comboBoxTcpIp_Prot;

        private ConfgListItem _listItem_comboBoxData_Proto, _listItem_comboBoxEthernet2_Dhcp, _listItem_comboBoxEthernet_Dhcp, _listItem_comboBoxSms_UserNotify,
            _listItem_comboBoxTcpIpMars_Provider0, _listItem_comboBoxTcpIpMars_Provider1, _listItem_comboBoxTcpIp_CtlSuppres, _listItem_comboBoxTcpIp_EventReg,
            _listItem_comboBoxTcpIp_Prot, _listItem_comboBoxTcpIp_Provider0, _listItem_comboBoxTcpIp_Provider1, _listItem_comboBoxTcpIp_ReturnTime,
            _listItem_comboBoxTcpIp_ReturnTime2, _listItem_comboBoxTelecom_DtmfTime, _listItem_comboBoxTelecom_Proto, _listItem_comboBoxVoice_Time,
            _listItem_gridEthernetWifi_Pass, _listItem_gridTcpIp_BalanceUssd0, _listItem_gridTcpIp_BalanceUssd1, _listItem_gridTcpIp_SelfNumberUssd0,
            _listItem_gridTcpIp_SelfNumberUssd1, _listItem_textBoxData_Phone00, _listItem_textBoxData_Phone01, _listItem_textBoxData_Phone10,
            _listItem_textBoxData_Phone11, _listItem_textBoxData_PhoneIncoming0, _listItem_textBoxData_PhoneIncoming1, _listItem_textBoxEthernet2_Dns,
            _listItem_textBoxEthernet2_Gateway, _listItem_textBoxEthernet2_Ip0, _listItem_textBoxEthernet2_Ip1, _listItem_textBoxEthernet2_LocalIp,
            _listItem_textBoxEthernet2_Mask, _listItem_textBoxEthernet2_PortEnd0, _listItem_textBoxEthernet2_PortEnd1, _listItem_textBoxEthernet2_PortStart0,
            _listItem_textBoxEthernet2_PortStart1, _listItem_textBoxEthernet2_Time, _listItem_textBoxEthernetWifi_Ssid, _listItem_textBoxEthernet_Dns,
            _listItem_textBoxEthernet_Gateway, _listItem_textBoxEthernet_Ip0, _listItem_textBoxEthernet_Ip1, _listItem_textBoxEthernet_LocalIp,
            _listItem_textBoxEthernet_Mac, _listItem_textBoxEthernet_Mask, _listItem_textBoxEthernet_PortEnd0, _listItem_textBoxEthernet_PortEnd1,
            _listItem_textBoxEthernet_PortStart0, _listItem_textBoxEthernet_PortStart1, _listItem_textBoxEthernet_Time, _listItem_textBoxSms_Phone0,
            _listItem_textBoxSms_Phone1, _listItem_textBoxSms_UserPhone0, _listItem_textBoxSms_UserPhone1, _listItem_textBoxTcpIpMars_Apn0,
            _listItem_textBoxTcpIpMars_Apn1, _listItem_textBoxTcpIpMars_Ip0, _listItem_textBoxTcpIpMars_Ip1, _listItem_textBoxTcpIpMars_Login0,
            _listItem_textBoxTcpIpMars_Login1, _listItem_textBoxTcpIpMars_Pass0, _listItem_textBoxTcpIpMars_Pass1, _listItem_textBoxTcpIpMars_PortEnd,
            _listItem_textBoxTcpIpMars_PortStart, _listItem_textBoxTcpIp_Apn0, _listItem_textBoxTcpIp_Apn1, _listItem_textBoxTcpIp_BalanceMinus0,
            _listItem_textBoxTcpIp_BalanceMinus1, _listItem_textBoxTcpIp_BalancePrefix0, _listItem_textBoxTcpIp_BalancePrefix1,
            _listItem_textBoxTcpIp_BalanceThreshold0, _listItem_textBoxTcpIp_BalanceThreshold1, _listItem_textBoxTcpIp_Ip0, _listItem_textBoxTcpIp_Ip1,
            _listItem_textBoxTcpIp_Login0, _listItem_textBoxTcpIp_Login1, _listItem_textBoxTcpIp_Pass0, _listItem_textBoxTcpIp_Pass1,
            _listItem_textBoxTcpIp_PortEnd0, _listItem_textBoxTcpIp_PortEnd1, _listItem_textBoxTcpIp_PortStart0, _listItem_textBoxTcpIp_PortStart1,
            _listItem_textBoxTcpIp_ProtLogin, _listItem_textBoxTcpIp_ProtPass, _listItem_textBoxTcpIp_Time, _listItem_textBoxTelecom_ObjectId,
            _listItem_textBoxTelecom_Phone0, _listItem_textBoxTelecom_Phone1, _listItem_textBoxTranzit_ConnPeriod, _listItem_textBoxTranzit_Ip0,
            _listItem_textBoxTranzit_Ip1, _listItem_textBoxTranzit_PortEnd0, _listItem_textBoxTranzit_PortEnd1, _listItem_textBoxTranzit_PortStart0,
            _listItem_textBoxTranzit_PortStart1, _listItem_textBoxVoice_Phone00, _listItem_textBoxVoice_Phone01, _listItem_textBoxVoice_Phone10,
            _listItem_textBoxVoice_Phone11;

        // The operator boxes are set once by the constructor; each one's "..." button opens the
        // operators window for this page.
        private ComboCellProvidersEdtbl _comboBoxTcpIp_Provider0 { get { return _provider0; } set { _provider0 = HookProviders(value); } }
        private ComboCellProvidersEdtbl _comboBoxTcpIp_Provider1 { get { return _provider1; } set { _provider1 = HookProviders(value); } }
        private ComboCellProvidersEdtbl _comboBoxTcpIpMars_Provider0 { get { return _providerMars0; } set { _providerMars0 = HookProviders(value); } }
        private ComboCellProvidersEdtbl _comboBoxTcpIpMars_Provider1 { get { return _providerMars1; } set { _providerMars1 = HookProviders(value); } }
        /// <summary>
        /// Backing fields of the four operator boxes. Each assignment through the properties above
        /// passes the box through `HookProviders`, which adds one `OnTuneProviders` subscription
        /// per assignment.
        /// </summary>
        private ComboCellProvidersEdtbl _provider0, _provider1, _providerMars0, _providerMars1;

        /// <summary>
        /// The choices of "return to the main network", in the order the device numbers them;
        /// the shorter list of some devices is a part of it.
        /// </summary>
        private static readonly string[] _returnTimeKeys =
        {
            "comboMinutes5", "comboMinutes10", "comboMinutes15", "comboMinutes30", "comboHour", "comboHours2", "comboHours3", "comboOff", "comboOnlyMainNet"
        };

        #endregion

        #region События

        /// <summary>
        /// The addresses or ports of a TCP/IP channel changed; the other channel checks itself for
        /// the same server.
        /// </summary>
        public event NotifyControlPortDuplicateChangedHandler CallbackPortDuplicateChanged;
        /// <summary>
        /// The same for the two Ethernet/Wi-Fi channels.
        /// </summary>
        public event NotifyControlPortDuplicateChangedHandler CallbackPortDuplicateChangedEthernet;

        #endregion

        #region Строка канала

        /// <summary>
        /// Exposed read-only. Nothing shown in this part of the class assigns `_stiIndex`.
        /// </summary>
        public int StiIndex
        {
            get { return _stiIndex; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Stores the value without calling `OnPropertyChanged`.
            set { _isSelected = value; }
        }

        public ObservableCollection<ConfgListItem> StiPropViewModelColl
        {
            get { return _stiPropViewModelColl; }
        }

        public string StiName
        {
            get
            {
                switch (_stiType)
                {
                    case StiType.TcpIp: return "TCP/IP - GPRS";
                    case StiType.TcpIpMi2: return "TCP/IP - GPRS 2";
                    case StiType.TcpIpMars: return "TCP/IP - Марс";
                    case StiType.Data: return "DATA";
                    case StiType.Sms: return "SMS";
                    case StiType.Voice: return "Голосовой канал";
                    case StiType.Ethernet: return "ETHERNET";
                    case StiType.Ethernet_Wifi: return "ETHERNET/WIFI";
                    case StiType.EthernetUsa: return "ETHERNET 2";
                    case StiType.GsmEth2: return "ETHERNET/WIFI 2";
                    case StiType.Telecom: return "Голосовой модуль";
                    case StiType.Tranzit: return "Транзитный сервер";
                    // Channel types without a caption of their own are shown by their enum name.
                    default: return _stiType.ToString();
                }
            }
        }

        /// <summary>
        /// The channel is on: the flag of its block. The transit server has no flag and is always
        /// on.
        /// </summary>
        public bool StiFlag
        {
            // Any nonzero flag byte reads as on. `Ethernet` and `Ethernet_Wifi` share the `Eth`
            // block, and `EthernetUsa` and `GsmEth2` share `Eth2`. Rows of either pair therefore
            // report, and toggle, the same byte.
            get
            {
                if (_model == null)
                    return false;
                switch (_stiType)
                {
                    case StiType.TcpIp: return Mi != null && Mi.Flag != 0;
                    case StiType.TcpIpMi2: return Mi2 != null && Mi2.Flag != 0;
                    case StiType.TcpIpMars: return Mars != null && Mars.Flag != 0;
                    case StiType.Data: return Data != null && Data.Flag != 0;
                    case StiType.Sms: return Sms != null && Sms.Flag != 0;
                    case StiType.Voice: return Voice != null && Voice.Flag != 0;
                    case StiType.Ethernet:
                    case StiType.Ethernet_Wifi: return Eth != null && Eth.Flag != 0;
                    case StiType.EthernetUsa:
                    case StiType.GsmEth2: return Eth2 != null && Eth2.Flag != 0;
                    case StiType.Telecom: return Telecom != null && Telecom.Flag != 0;
                    default: return true;
                }
            }
            set
            {
                // Comparing with the current state keeps an unchanged flag from marking the block
                // dirty. The transit server reads true. Setting it true returns here, and setting
                // it false falls through the switch below, which has no case for it, so nothing is
                // stored.
                if (_model == null || value == StiFlag)
                    return;
                // Always stored as exactly 1 or 0, whatever nonzero value the block held before.
                byte flag = (byte)(value ? 1 : 0);
                switch (_stiType)
                {
                    // Turning a TCP/IP channel on or off re-runs the TCP/IP pair's duplicate
                    // check. Mars, DATA, SMS, voice and telecom flags change without any check.
                    case StiType.TcpIp: if (Mi != null) { Mi.Flag = flag; Mi.IsDirty = true; CheckIpPortSettingsForDuplicating(); } break;
                    case StiType.TcpIpMi2: if (Mi2 != null) { Mi2.Flag = flag; Mi2.IsDirty = true; CheckIpPortSettingsForDuplicating(); } break;
                    case StiType.TcpIpMars: if (Mars != null) { Mars.Flag = flag; Mars.IsDirty = true; } break;
                    case StiType.Data: if (Data != null) { Data.Flag = flag; Data.IsDirty = true; } break;
                    case StiType.Sms: if (Sms != null) { Sms.Flag = flag; Sms.IsDirty = true; } break;
                    case StiType.Voice: if (Voice != null) { Voice.Flag = flag; Voice.IsDirty = true; } break;
                    case StiType.Ethernet:
                    // Both Ethernet row types write `Eth` and then ask the Ethernet pair to
                    // recheck for a shared server.
                    case StiType.Ethernet_Wifi: if (Eth != null) { Eth.Flag = flag; Eth.IsDirty = true; CheckIpPortSettingsForDuplicatingEthernet(); } break;
                    case StiType.EthernetUsa:
                    case StiType.GsmEth2: if (Eth2 != null) { Eth2.Flag = flag; Eth2.IsDirty = true; CheckIpPortSettingsForDuplicatingEthernet(); } break;
                    case StiType.Telecom: if (Telecom != null) { Telecom.Flag = flag; Telecom.IsDirty = true; } break;
                }
            }
        }

        #endregion

        #region TCP/IP - GPRS (блоки канала TCP/IP и SIM-карт)

        /// <summary>
        /// Address slot (bas 1, index 0) is the first channel's first TCP/IP point. `TcpIp2_*` uses
        /// bas 2 with the same indexes, and Ethernet uses indexes 2-3.
        /// </summary>
        public string TcpIp_Ip0 { get { return IpGet(1, 0); } set { IpSet(1, 0, value); } }
        public string TcpIp_Ip1 { get { return IpGet(1, 1); } set { IpSet(1, 1, value); } }
        /// <summary>
        /// `Mi?.Points[0]` is null when the block is missing, so the getter returns "". The setter
        /// overload chosen by the block type decides which duplicate check follows.
        /// </summary>
        public string TcpIp_PortStart0 { get { return PortStartGet(Mi?.Points[0]); } set { PortStartSet(Mi, 0, value); } }
        public string TcpIp_PortStart1 { get { return PortStartGet(Mi?.Points[1]); } set { PortStartSet(Mi, 1, value); } }
        public string TcpIp_PortEnd0 { get { return PortEndGet(Mi?.Points[0]); } set { PortEndSet(Mi, 0, value); } }
        public string TcpIp_PortEnd1 { get { return PortEndGet(Mi?.Points[1]); } set { PortEndSet(Mi, 1, value); } }
        /// <summary>
        /// The second TCP/IP channel: same slot indexes 0-1, but bas 2.
        /// </summary>
        public string TcpIp2_Ip0 { get { return IpGet(2, 0); } set { IpSet(2, 0, value); } }
        public string TcpIp2_Ip1 { get { return IpGet(2, 1); } set { IpSet(2, 1, value); } }
        /// <summary>
        /// Ports of the second channel live in `Mi2`'s points, with the same first-port-plus-width
        /// layout as `Mi`.
        /// </summary>
        public string TcpIp2_PortStart0 { get { return PortStartGet(Mi2?.Points[0]); } set { PortStartSet(Mi2, 0, value); } }
        public string TcpIp2_PortStart1 { get { return PortStartGet(Mi2?.Points[1]); } set { PortStartSet(Mi2, 1, value); } }
        public string TcpIp2_PortEnd0 { get { return PortEndGet(Mi2?.Points[0]); } set { PortEndSet(Mi2, 0, value); } }
        public string TcpIp2_PortEnd1 { get { return PortEndGet(Mi2?.Points[1]); } set { PortEndSet(Mi2, 1, value); } }

        // The SIM access points are the same in both TCP/IP channels: the second follows the
        // first.
        public string TcpIp_Login0 { get { return Mi == null ? "" : Mi.Isp[0].Login; } set { if (SetIf(Mi, value, Mi?.Isp[0].Login, v => Mi.Isp[0].Login = v)) CopyMitoMi2(); } }
        public string TcpIp_Login1 { get { return Mi == null ? "" : Mi.Isp[1].Login; } set { if (SetIf(Mi, value, Mi?.Isp[1].Login, v => Mi.Isp[1].Login = v)) CopyMitoMi2(); } }
        public string TcpIp_Pass0 { get { return Mi == null ? "" : Mi.Isp[0].Pass; } set { if (SetIf(Mi, value, Mi?.Isp[0].Pass, v => Mi.Isp[0].Pass = v)) CopyMitoMi2(); } }
        public string TcpIp_Pass1 { get { return Mi == null ? "" : Mi.Isp[1].Pass; } set { if (SetIf(Mi, value, Mi?.Isp[1].Pass, v => Mi.Isp[1].Pass = v)) CopyMitoMi2(); } }
        public string TcpIp_Apn0 { get { return Mi == null ? "" : Mi.Isp[0].Apn; } set { if (SetIf(Mi, value, Mi?.Isp[0].Apn, v => Mi.Isp[0].Apn = v)) CopyMitoMi2(); } }
        public string TcpIp_Apn1 { get { return Mi == null ? "" : Mi.Isp[1].Apn; } set { if (SetIf(Mi, value, Mi?.Isp[1].Apn, v => Mi.Isp[1].Apn = v)) CopyMitoMi2(); } }

        /// <summary>
        /// The operator of a SIM card; the restore buttons of its USSD codes follow it.
        /// </summary>
        public string TcpIp_Provider0 { get { return Net(0) == null ? "" : Net(0).Provider; } set { if (SetIf(Sti, value, Net(0)?.Provider, v => Net(0).Provider = v)) { UpdateSelfNumberUssd0State(); UpdateBalanceUssd0State(); } } }
        /// <summary>
        /// Operators and USSD codes are stored in the SIM entries of the `Sti` block, so edits mark
        /// `Sti` dirty, not `Mi`. Changing SIM 2's operator refreshes both of its USSD restore
        /// buttons.
        /// </summary>
        public string TcpIp_Provider1 { get { return Net(1) == null ? "" : Net(1).Provider; } set { if (SetIf(Sti, value, Net(1)?.Provider, v => Net(1).Provider = v)) { UpdateSelfNumberUssd1State(); UpdateBalanceUssd1State(); } } }
        public string TcpIp_SelfNumberUssd0 { get { return Net(0) == null ? "" : Net(0).SelfNumberUssd; } set { if (SetIf(Sti, value, Net(0)?.SelfNumberUssd, v => Net(0).SelfNumberUssd = v)) UpdateSelfNumberUssd0State(); } }
        public string TcpIp_SelfNumberUssd1 { get { return Net(1) == null ? "" : Net(1).SelfNumberUssd; } set { if (SetIf(Sti, value, Net(1)?.SelfNumberUssd, v => Net(1).SelfNumberUssd = v)) UpdateSelfNumberUssd1State(); } }
        public string TcpIp_BalanceUssd0 { get { return Net(0) == null ? "" : Net(0).BalanceUssd; } set { if (SetIf(Sti, value, Net(0)?.BalanceUssd, v => Net(0).BalanceUssd = v)) UpdateBalanceUssd0State(); } }
        public string TcpIp_BalanceUssd1 { get { return Net(1) == null ? "" : Net(1).BalanceUssd; } set { if (SetIf(Sti, value, Net(1)?.BalanceUssd, v => Net(1).BalanceUssd = v)) UpdateBalanceUssd1State(); } }
        /// <summary>
        /// Prefix and minus texts are stored with no follow-up updates.
        /// </summary>
        public string TcpIp_BalancePrefix0 { get { return Net(0) == null ? "" : Net(0).BalancePrefix; } set { SetIf(Sti, value, Net(0)?.BalancePrefix, v => Net(0).BalancePrefix = v); } }
        public string TcpIp_BalancePrefix1 { get { return Net(1) == null ? "" : Net(1).BalancePrefix; } set { SetIf(Sti, value, Net(1)?.BalancePrefix, v => Net(1).BalancePrefix = v); } }
        public string TcpIp_BalanceMinus0 { get { return Net(0) == null ? "" : Net(0).BalanceMinus; } set { SetIf(Sti, value, Net(0)?.BalanceMinus, v => Net(0).BalanceMinus = v); } }
        public string TcpIp_BalanceMinus1 { get { return Net(1) == null ? "" : Net(1).BalanceMinus; } set { SetIf(Sti, value, Net(1)?.BalanceMinus, v => Net(1).BalanceMinus = v); } }
        /// <summary>
        /// The current value is compared as text, so typing "050" where 50 is stored counts as a
        /// change. It is still stored as the same number parsed by `ToUInt32Ex`.
        /// </summary>
        public string TcpIp_BalanceThreshold0 { get { return Net(0) == null ? "" : Net(0).BalanceThreshold.ToString(); } set { SetIf(Sti, value, Net(0)?.BalanceThreshold.ToString(), v => Net(0).BalanceThreshold = v.ToUInt32Ex()); } }
        public string TcpIp_BalanceThreshold1 { get { return Net(1) == null ? "" : Net(1).BalanceThreshold.ToString(); } set { SetIf(Sti, value, Net(1)?.BalanceThreshold.ToString(), v => Net(1).BalanceThreshold = v.ToUInt32Ex()); } }

        /// <summary>
        /// The time is parsed into a 16-bit value. The comparison is on the text form, as in every
        /// `SetIf` call.
        /// </summary>
        public string TcpIp_Time { get { return Mi == null ? "" : Mi.Time.ToString(); } set { SetIf(Mi, value, Mi?.Time.ToString(), v => Mi.Time = v.ToUInt16Ex()); } }
        public string TcpIp2_Time { get { return Mi2 == null ? "" : Mi2.Time.ToString(); } set { SetIf(Mi2, value, Mi2?.Time.ToString(), v => Mi2.Time = v.ToUInt16Ex()); } }
        /// <summary>
        /// The byte is shown as the On or Off resource text. Writing any text other than the On
        /// text stores 0.
        /// </summary>
        public string TcpIp_CtlSuppres { get { return Mi == null ? "" : OnOffText(Mi.CtlSuppres); } set { SetIf(Mi, value, Mi == null ? null : OnOffText(Mi.CtlSuppres), v => Mi.CtlSuppres = OnOffValue(v)); } }
        public string TcpIp_EventReg { get { return Mi == null ? "" : OnOffText(Mi.EventReg); } set { SetIf(Mi, value, Mi == null ? null : OnOffText(Mi.EventReg), v => Mi.EventReg = OnOffValue(v)); } }

        /// <summary>
        /// `ReturnTime` is an index into `_returnTimeKeys`. For example, 4 shows the text of
        /// "comboHour" and 8 that of "comboOnlyMainNet".
        /// </summary>
        public string TcpIp_ReturnTime
        {
            get
            {
                // Indexes of 9 and above have no key and show as an empty box instead of throwing.
                if (Mi == null || Mi.ReturnTime >= _returnTimeKeys.Length)
                    return "";
                return Application.Current.FindResource(_returnTimeKeys[Mi.ReturnTime]).ToString();
            }
            set
            {
                // Finds the key whose resource text equals the chosen text. For example, the text
                // of "comboHours2" matches at i = 5 and stores 5. Once stored, later iterations
                // compare against the new value and store nothing more. Text that matches no key
                // leaves the block untouched.
                for (int i = 0; i < _returnTimeKeys.Length; i++)
                {
                    if (Application.Current.FindResource(_returnTimeKeys[i]).ToString() == value)
                        SetIf(Mi, value, TcpIp_ReturnTime, v => Mi.ReturnTime = (byte)i);
                }
            }
        }

        /// <summary>
        /// The connection protocol; "MIRAGE Drive" is the device's own protocol.
        /// </summary>
        public string TcpIp_Prot
        {
            get
            {
                if (Mi == null)
                    return "";
                // The device's own protocol has a fixed caption; every other protocol shows its
                // `ToText()` form.
                return Mi.Proto == MirevelProto.SP_PROTO_MIRAGE ? "MIRAGE Drive" : Mi.Proto.ToText();
            }
            set
            {
                if (value == null)
                    return;
                // Maps text back to a protocol: "MIRAGE Drive" becomes `SP_PROTO_MIRAGE` and
                // `Wialon2`'s text becomes `Wialon2`. Any other non-null text becomes `Wialon`.
                MirevelProto proto = value == "MIRAGE Drive" ? MirevelProto.SP_PROTO_MIRAGE :
                    value == MirevelProto.Wialon2.ToText() ? MirevelProto.Wialon2 : MirevelProto.Wialon;
                // Compared with the current caption, so `OnTcpIpProtChanged` runs only when the
                // protocol really changed.
                if (SetIf(Mi, value, TcpIp_Prot, v => Mi.Proto = proto))
                    OnTcpIpProtChanged();
            }
        }

        /// <summary>
        /// Login and password sent over the chosen protocol, kept apart from the SIM access point
        /// logins above.
        /// </summary>
        public string TcpIp_ProtLogin { get { return Mi == null ? "" : Mi.ProtLogin; } set { SetIf(Mi, value, Mi?.ProtLogin, v => Mi.ProtLogin = v); } }
        public string TcpIp_ProtPass { get { return Mi == null ? "" : Mi.ProtPass; } set { SetIf(Mi, value, Mi?.ProtPass, v => Mi.ProtPass = v); } }

        #endregion

        #region TCP/IP - Марс

        /// <summary>
        /// Mars addresses are written straight to the block's `Ip` entries, not through
        /// `DnsSetAddress`, and trigger no duplicate check.
        /// </summary>
        public string TcpIpMars_Ip0 { get { return Mars == null ? "" : Mars.Ip[0].Text; } set { SetIf(Mars, value, Mars?.Ip[0].Text, v => Mars.Ip[0].Text = v); } }
        public string TcpIpMars_Ip1 { get { return Mars == null ? "" : Mars.Ip[1].Text; } set { SetIf(Mars, value, Mars?.Ip[1].Text, v => Mars.Ip[1].Text = v); } }
        /// <summary>
        /// Mars keeps one port range as a first and a last port, not as a port plus width, so start
        /// and end are stored independently.
        /// </summary>
        public string TcpIpMars_PortStart { get { return Mars == null ? "" : Mars.PortStart.ToString(); } set { SetIf(Mars, value, Mars?.PortStart.ToString(), v => Mars.PortStart = v.ToUInt16Ex()); } }
        public string TcpIpMars_PortEnd { get { return Mars == null ? "" : Mars.PortEnd.ToString(); } set { SetIf(Mars, value, Mars?.PortEnd.ToString(), v => Mars.PortEnd = v.ToUInt16Ex()); } }
        /// <summary>
        /// Mars keeps its two operators as plain strings on its own block, separate from the
        /// operators in `Sti`'s SIM entries.
        /// </summary>
        public string TcpIpMars_Provider0 { get { return Mars == null ? "" : Mars.Provider[0]; } set { SetIf(Mars, value, Mars?.Provider[0], v => Mars.Provider[0] = v); } }
        public string TcpIpMars_Provider1 { get { return Mars == null ? "" : Mars.Provider[1]; } set { SetIf(Mars, value, Mars?.Provider[1], v => Mars.Provider[1] = v); } }
        public string TcpIpMars_Login0 { get { return Mars == null ? "" : Mars.Isp[0].Login; } set { SetIf(Mars, value, Mars?.Isp[0].Login, v => Mars.Isp[0].Login = v); } }
        public string TcpIpMars_Login1 { get { return Mars == null ? "" : Mars.Isp[1].Login; } set { SetIf(Mars, value, Mars?.Isp[1].Login, v => Mars.Isp[1].Login = v); } }
        public string TcpIpMars_Pass0 { get { return Mars == null ? "" : Mars.Isp[0].Pass; } set { SetIf(Mars, value, Mars?.Isp[0].Pass, v => Mars.Isp[0].Pass = v); } }
        public string TcpIpMars_Pass1 { get { return Mars == null ? "" : Mars.Isp[1].Pass; } set { SetIf(Mars, value, Mars?.Isp[1].Pass, v => Mars.Isp[1].Pass = v); } }
        public string TcpIpMars_Apn0 { get { return Mars == null ? "" : Mars.Isp[0].Apn; } set { SetIf(Mars, value, Mars?.Isp[0].Apn, v => Mars.Isp[0].Apn = v); } }
        public string TcpIpMars_Apn1 { get { return Mars == null ? "" : Mars.Isp[1].Apn; } set { SetIf(Mars, value, Mars?.Isp[1].Apn, v => Mars.Isp[1].Apn = v); } }

        #endregion

        #region DATA, SMS, голосовой канал, голосовой модуль

        public string Data_Proto
        {
            get { return Data == null ? "" : Attributes.ToText(Data.Proto); }
            set
            {
                // The Discrete caption maps to `Discrete`, and any other text to `RealTime`. Null
                // still reaches this line, but `SetIf` then stores nothing.
                MirevelProto proto = value == Attributes.ToText(MirevelProto.Discrete) ? MirevelProto.Discrete : MirevelProto.RealTime;
                // Compared with the current caption, so reselecting the shown protocol does not
                // mark the block dirty.
                SetIf(Data, value, Data_Proto, v => Data.Proto = proto);
            }
        }
        /// <summary>
        /// The suffix digits are point then phone: `Data_Phone10` is point 1, phone 0.
        /// </summary>
        public string Data_Phone00 { get { return Data == null ? "" : Data.Points[0].Phones[0]; } set { SetIf(Data, value, Data?.Points[0].Phones[0], v => Data.Points[0].Phones[0] = v); } }
        public string Data_Phone01 { get { return Data == null ? "" : Data.Points[0].Phones[1]; } set { SetIf(Data, value, Data?.Points[0].Phones[1], v => Data.Points[0].Phones[1] = v); } }
        public string Data_Phone10 { get { return Data == null ? "" : Data.Points[1].Phones[0]; } set { SetIf(Data, value, Data?.Points[1].Phones[0], v => Data.Points[1].Phones[0] = v); } }
        public string Data_Phone11 { get { return Data == null ? "" : Data.Points[1].Phones[1]; } set { SetIf(Data, value, Data?.Points[1].Phones[1], v => Data.Points[1].Phones[1] = v); } }
        /// <summary>
        /// Numbers the device expects incoming data calls from, kept in their own point.
        /// </summary>
        public string Data_PhoneIncoming0 { get { return Data == null ? "" : Data.PointIncom.Phones[0]; } set { SetIf(Data, value, Data?.PointIncom.Phones[0], v => Data.PointIncom.Phones[0] = v); } }
        public string Data_PhoneIncoming1 { get { return Data == null ? "" : Data.PointIncom.Phones[1]; } set { SetIf(Data, value, Data?.PointIncom.Phones[1], v => Data.PointIncom.Phones[1] = v); } }

        /// <summary>
        /// SMS phone slots 0 and 1. `Sms_UserPhone0`/`1` read and write these same slots.
        /// </summary>
        public string Sms_Phone0 { get { return Sms == null ? "" : Sms.Phone[0]; } set { SetIf(Sms, value, Sms?.Phone[0], v => Sms.Phone[0] = v); } }
        public string Sms_Phone1 { get { return Sms == null ? "" : Sms.Phone[1]; } set { SetIf(Sms, value, Sms?.Phone[1], v => Sms.Phone[1] = v); } }
        // Devices that notify their users by SMS keep the users' phones in the same places, and
        // the notice on/off is the channel's flag.
        public string Sms_UserPhone0 { get { return Sms_Phone0; } set { Sms_Phone0 = value; } }
        public string Sms_UserPhone1 { get { return Sms_Phone1; } set { Sms_Phone1 = value; } }
        /// <summary>
        /// Writes the same `Sms.Flag` that `StiFlag` toggles for the SMS row. Either one shows the
        /// other's change.
        /// </summary>
        public string Sms_UserNotify { get { return Sms == null ? "" : OnOffText(Sms.Flag); } set { SetIf(Sms, value, Sms == null ? null : OnOffText(Sms.Flag), v => Sms.Flag = OnOffValue(v)); } }

        public string Voice_Phone00 { get { return Voice == null ? "" : Voice.Points[0].Phones[0]; } set { SetIf(Voice, value, Voice?.Points[0].Phones[0], v => Voice.Points[0].Phones[0] = v); } }
        public string Voice_Phone01 { get { return Voice == null ? "" : Voice.Points[0].Phones[1]; } set { SetIf(Voice, value, Voice?.Points[0].Phones[1], v => Voice.Points[0].Phones[1] = v); } }
        public string Voice_Phone10 { get { return Voice == null ? "" : Voice.Points[1].Phones[0]; } set { SetIf(Voice, value, Voice?.Points[1].Phones[0], v => Voice.Points[1].Phones[0] = v); } }
        public string Voice_Phone11 { get { return Voice == null ? "" : Voice.Points[1].Phones[1]; } set { SetIf(Voice, value, Voice?.Points[1].Phones[1], v => Voice.Points[1].Phones[1] = v); } }
        /// <summary>
        /// Parsed into a 16-bit value, with the same text comparison as the other numeric fields.
        /// </summary>
        public string Voice_Time { get { return Voice == null ? "" : Voice.Time.ToString(); } set { SetIf(Voice, value, Voice?.Time.ToString(), v => Voice.Time = v.ToUInt16Ex()); } }

        public string Telecom_Proto
        {
            get { return Telecom == null ? "" : Attributes.ToText(Telecom.Proto); }
            set
            {
                // Only the `TP_FORMOZA` caption selects that protocol. Any other text stores
                // `TP_ASTRO_A251`.
                MirevelProto proto = value == Attributes.ToText(MirevelProto.TP_FORMOZA) ? MirevelProto.TP_FORMOZA : MirevelProto.TP_ASTRO_A251;
                SetIf(Telecom, value, Telecom_Proto, v => Telecom.Proto = proto);
            }
        }
        /// <summary>
        /// The object number is parsed into a 32-bit value.
        /// </summary>
        public string Telecom_ObjectId { get { return Telecom == null ? "" : Telecom.ObjectId.ToString(); } set { SetIf(Telecom, value, Telecom?.ObjectId.ToString(), v => Telecom.ObjectId = v.ToUInt32Ex()); } }
        /// <summary>
        /// The DTMF tone and pause in ms, shown as "50/50", "70/70" or "100/100".
        /// </summary>
        public string Telecom_DtmfTime { get { return Telecom == null ? "" : Telecom.DtmfTime + "/" + Telecom.DtmfTime; } set { SetIf(Telecom, value, Telecom_DtmfTime, v => Telecom.DtmfTime = v.Split('/')[0].ToUInt16Ex()); } }
        /// <summary>
        /// The voice module's two phone slots, indexed directly on the block.
        /// </summary>
        public string Telecom_Phone0 { get { return Telecom == null ? "" : Telecom.Phones[0]; } set { SetIf(Telecom, value, Telecom?.Phones[0], v => Telecom.Phones[0] = v); } }
        public string Telecom_Phone1 { get { return Telecom == null ? "" : Telecom.Phones[1]; } set { SetIf(Telecom, value, Telecom?.Phones[1], v => Telecom.Phones[1] = v); } }

        #endregion

        #region ETHERNET (первый и второй канал), Wi-Fi, транзитный сервер

        /// <summary>
        /// Ethernet servers share the address table of the TCP/IP channel with the same bas, at
        /// slots 2-3. `CheckDuplicates` therefore sends their changes to the Ethernet pair's check.
        /// </summary>
        public string Ethernet_Ip0 { get { return IpGet(1, 2); } set { IpSet(1, 2, value); } }
        public string Ethernet_Ip1 { get { return IpGet(1, 3); } set { IpSet(1, 3, value); } }
        /// <summary>
        /// `Eth` selects the Ethernet overloads, so a port change rechecks the Ethernet pair.
        /// </summary>
        public string Ethernet_PortStart0 { get { return PortStartGet(Eth?.Points[0]); } set { PortStartSet(Eth, 0, value); } }
        public string Ethernet_PortStart1 { get { return PortStartGet(Eth?.Points[1]); } set { PortStartSet(Eth, 1, value); } }
        public string Ethernet_PortEnd0 { get { return PortEndGet(Eth?.Points[0]); } set { PortEndSet(Eth, 0, value); } }
        public string Ethernet_PortEnd1 { get { return PortEndGet(Eth?.Points[1]); } set { PortEndSet(Eth, 1, value); } }
        public string Ethernet_Time { get { return Eth == null ? "" : Eth.Time.ToString(); } set { SetIf(Eth, value, Eth?.Time.ToString(), v => Eth.Time = v.ToUInt16Ex()); } }
        /// <summary>
        /// `OnDhcpChanged` runs only when `DhcpSet` stored a new value.
        /// </summary>
        public string Ethernet_Dhcp { get { return DhcpGet(Eth); } set { if (DhcpSet(Eth, value)) OnDhcpChanged(); } }
        /// <summary>
        /// Static adapter settings, written as text into the block's address objects.
        /// </summary>
        public string Ethernet_LocalIp { get { return Eth == null ? "" : Eth.Adaptor.Local.Text; } set { SetIf(Eth, value, Eth?.Adaptor.Local.Text, v => Eth.Adaptor.Local.Text = v); } }
        public string Ethernet_Mask { get { return Eth == null ? "" : Eth.Adaptor.Mask.Text; } set { SetIf(Eth, value, Eth?.Adaptor.Mask.Text, v => Eth.Adaptor.Mask.Text = v); } }
        public string Ethernet_Gateway { get { return Eth == null ? "" : Eth.Adaptor.Gateway.Text; } set { SetIf(Eth, value, Eth?.Adaptor.Gateway.Text, v => Eth.Adaptor.Gateway.Text = v); } }
        public string Ethernet_Dns { get { return Eth == null ? "" : Eth.Adaptor.Dns.Text; } set { SetIf(Eth, value, Eth?.Adaptor.Dns.Text, v => Eth.Adaptor.Dns.Text = v); } }

        /// <summary>
        /// The adapter's own address, as the device reported it in its diagnostics (the box is
        /// read-only, so nothing is written back).
        /// </summary>
        public string Ethernet_Mac
        {
            get
            {
                // Empty until the Ethernet diagnostics block has been read once, so a fresh
                // connection shows no address.
                if (_model == null || _model.Diag.BlockDiagEth == null || !_model.Diag.BlockDiagEth.IsReadAtLeastOnce)
                    return "";
                return Conv.BufferToAscii(_model.Diag.BlockDiagEth.MacAdr.Buffer, ":");
            }
            // Writes from the binding are ignored, so the address always comes from the
            // diagnostics.
            set { }
        }

        /// <summary>
        /// The second Ethernet channel: bas 2, slots 2-3.
        /// </summary>
        public string Ethernet2_Ip0 { get { return IpGet(2, 2); } set { IpSet(2, 2, value); } }
        public string Ethernet2_Ip1 { get { return IpGet(2, 3); } set { IpSet(2, 3, value); } }
        public string Ethernet2_PortStart0 { get { return PortStartGet(Eth2?.Points[0]); } set { PortStartSet(Eth2, 0, value); } }
        public string Ethernet2_PortStart1 { get { return PortStartGet(Eth2?.Points[1]); } set { PortStartSet(Eth2, 1, value); } }
        public string Ethernet2_PortEnd0 { get { return PortEndGet(Eth2?.Points[0]); } set { PortEndSet(Eth2, 0, value); } }
        public string Ethernet2_PortEnd1 { get { return PortEndGet(Eth2?.Points[1]); } set { PortEndSet(Eth2, 1, value); } }
        public string Ethernet2_Time { get { return Eth2 == null ? "" : Eth2.Time.ToString(); } set { SetIf(Eth2, value, Eth2?.Time.ToString(), v => Eth2.Time = v.ToUInt16Ex()); } }
        /// <summary>
        /// The second channel has its own follow-up, `OnDhcpChanged2`.
        /// </summary>
        public string Ethernet2_Dhcp { get { return DhcpGet(Eth2); } set { if (DhcpSet(Eth2, value)) OnDhcpChanged2(); } }
        public string Ethernet2_LocalIp { get { return Eth2 == null ? "" : Eth2.Adaptor.Local.Text; } set { SetIf(Eth2, value, Eth2?.Adaptor.Local.Text, v => Eth2.Adaptor.Local.Text = v); } }
        public string Ethernet2_Mask { get { return Eth2 == null ? "" : Eth2.Adaptor.Mask.Text; } set { SetIf(Eth2, value, Eth2?.Adaptor.Mask.Text, v => Eth2.Adaptor.Mask.Text = v); } }
        public string Ethernet2_Gateway { get { return Eth2 == null ? "" : Eth2.Adaptor.Gateway.Text; } set { SetIf(Eth2, value, Eth2?.Adaptor.Gateway.Text, v => Eth2.Adaptor.Gateway.Text = v); } }
        public string Ethernet2_Dns { get { return Eth2 == null ? "" : Eth2.Adaptor.Dns.Text; } set { SetIf(Eth2, value, Eth2?.Adaptor.Dns.Text, v => Eth2.Adaptor.Dns.Text = v); } }

        /// <summary>
        /// The SSID is stored as typed, with no duplicate check.
        /// </summary>
        public string EthernetWifi_Ssid { get { return Wifi == null ? "" : Wifi.WifiSsid; } set { SetIf(Wifi, value, Wifi?.WifiSsid, v => Wifi.WifiSsid = v); } }

        /// <summary>
        /// The password box shows bullets unless the eye is open; what is typed is stored by the
        /// box's TextChanged handler, which also knows the characters behind the bullets, so the
        /// binding writes nothing back.
        /// </summary>
        public string EthernetWifi_Pass
        {
            get
            {
                if (Wifi == null || Wifi.WifiPass == null)
                    return "";
                // For example, a stored password "abc" shows as three bullets while the eye is
                // closed.
                return _isEyeOpen ? Wifi.WifiPass : new string('•', Wifi.WifiPass.Length);
            }
            set { }
        }

        /// <summary>
        /// Transit addresses are written straight into the points, not through the DNS address
        /// table, and trigger no duplicate check.
        /// </summary>
        public string Tranzit_Ip0 { get { return Tranzit == null ? "" : Tranzit.Points[0].Ip.Text; } set { SetIf(Tranzit, value, Tranzit?.Points[0].Ip.Text, v => Tranzit.Points[0].Ip.Text = v); } }
        public string Tranzit_Ip1 { get { return Tranzit == null ? "" : Tranzit.Points[1].Ip.Text; } set { SetIf(Tranzit, value, Tranzit?.Points[1].Ip.Text, v => Tranzit.Points[1].Ip.Text = v); } }
        /// <summary>
        /// Calls the static port helper directly, so no duplicate check follows. When `Tranzit` is
        /// null, both block and point are null, and the helper returns on the null block before
        /// touching the point.
        /// </summary>
        public string Tranzit_PortStart0 { get { return PortStartGet(Tranzit?.Points[0]); } set { PortStartSet(Tranzit, Tranzit?.Points[0], value); } }
        public string Tranzit_PortStart1 { get { return PortStartGet(Tranzit?.Points[1]); } set { PortStartSet(Tranzit, Tranzit?.Points[1], value); } }
        public string Tranzit_PortEnd0 { get { return PortEndGet(Tranzit?.Points[0]); } set { PortEndSet(Tranzit, Tranzit?.Points[0], value); } }
        public string Tranzit_PortEnd1 { get { return PortEndGet(Tranzit?.Points[1]); } set { PortEndSet(Tranzit, Tranzit?.Points[1], value); } }
        /// <summary>
        /// Parsed into a 16-bit value.
        /// </summary>
        public string Tranzit_ConnPeriod { get { return Tranzit == null ? "" : Tranzit.ConnPeriod.ToString(); } set { SetIf(Tranzit, value, Tranzit?.ConnPeriod.ToString(), v => Tranzit.ConnPeriod = v.ToUInt16Ex()); } }

        #endregion

        #region Блоки и общие правила

        /// <summary>
        /// Each accessor returns null while no model is applied. Every getter and setter above
        /// tests the result before use.
        /// </summary>
        private DeviceBlockMi Mi { get { return _model == null ? null : _model.Config.BlockMi; } }
        private DeviceBlockMi2 Mi2 { get { return _model == null ? null : _model.Config.BlockMi2; } }
        private DeviceBlockMiMars Mars { get { return _model == null ? null : _model.Config.BlockMiMars; } }
        private DeviceBlockSti Sti { get { return _model == null ? null : _model.Config.BlockSti; } }
        private DeviceBlockData Data { get { return _model == null ? null : _model.Config.BlockData; } }
        private DeviceBlockSms Sms { get { return _model == null ? null : _model.Config.BlockSms; } }
        private DeviceBlockVoice Voice { get { return _model == null ? null : _model.Config.BlockVoice; } }
        private DeviceBlockTelecom Telecom { get { return _model == null ? null : _model.Config.BlockTelecom; } }
        private DeviceBlockEth Eth { get { return _model == null ? null : _model.Config.BlockEth; } }
        private DeviceBlockEth2 Eth2 { get { return _model == null ? null : _model.Config.BlockEth2; } }
        private DeviceBlockWifi Wifi { get { return _model == null ? null : _model.Config.BlockWifi; } }
        private DeviceBlockTranzit Tranzit { get { return _model == null ? null : _model.Config.BlockTranzit; } }

        /// <summary>
        /// Entry `i` of the `Sti` block's SIM list; the properties above use entries 0 and 1.
        /// </summary>
        private DeviceBlockStiNet Net(int i)
        {
            return Sti == null ? null : Sti.Nets[i];
        }

        /// <summary>
        /// Stores a changed value and marks its block; a null value (a cleared box or combo), a
        /// missing block or the same value changes nothing. True when the value was stored.
        /// </summary>
        private static bool SetIf(DeviceBlockBase block, string value, string current, Action<string> set)
        {
            // The null value is tested first. A cleared box therefore never overwrites the stored
            // value, even if the block exists.
            if (value == null || block == null || value == current)
                return false;
            set(value);
            // Marked only after `set` has run, so only stored changes make the block dirty.
            block.IsDirty = true;
            return true;
        }

        private static string OnOffText(byte value)
        {
            // Any nonzero byte shows as On.
            return Application.Current.FindResource(value != 0 ? "comboOn" : "comboOff").ToString();
        }

        private static byte OnOffValue(string text)
        {
            // Only an exact match of the On text gives 1. The Off text, or anything else, gives 0.
            return (byte)(text == Application.Current.FindResource("comboOn").ToString() ? 1 : 0);
        }

        /// <summary>
        /// Server addresses: bas 1 or 2 is the first or the second channel, index 0-1 its TCP/IP
        /// points and 2-3 its Ethernet points; with DNS support a point may hold a name. Every
        /// change makes the channel's pair check itself for the same server.
        /// </summary>
        private string IpGet(int bas, int index)
        {
            // The model resolves (bas, index) to either an address or a DNS name.
            return _model == null ? "" : _model.DnsGetAddress(bas, index);
        }

        private void IpSet(int bas, int index, string value)
        {
            // Compared with the model's read-back, so retyping the shown text stores nothing and
            // runs no check.
            if (value == null || _model == null || value == IpGet(bas, index))
                return;
            _model.DnsSetAddress(bas, index, value);
            // The check runs after storing, so it sees the new address.
            CheckDuplicates(index);
        }

        private void CheckDuplicates(int index)
        {
            // Slots 0-1 are TCP/IP and 2-3 Ethernet. For example, `Ethernet2_Ip1` passes index 3
            // and runs the Ethernet check.
            if (index < 2)
                CheckIpPortSettingsForDuplicating();
            else
                CheckIpPortSettingsForDuplicatingEthernet();
        }

        /// <summary>
        /// A point keeps its first port and the width of its range (Delta), so its last port is
        /// Port + Delta. Moving the first port keeps the last one where it can.
        /// </summary>
        private static string PortStartGet(DeviceBlockMiPoint point)
        {
            return point == null ? "" : point.Port.ToString();
        }

        private static string PortEndGet(DeviceBlockMiPoint point)
        {
            // The sum is computed as an int. For example, `Port` 5000 with `Delta` 10 shows 5010.
            return point == null ? "" : (point.Port + point.Delta).ToString();
        }

        private void PortStartSet(DeviceBlockMi block, int i, string value)
        {
            // The block's static type picks this overload, which runs the TCP/IP pair's check only
            // when a port was stored.
            if (block != null && PortStartSet(block, block.Points[i], value))
                CheckIpPortSettingsForDuplicating();
        }

        private void PortStartSet(DeviceBlockEth block, int i, string value)
        {
            // The same for Ethernet blocks, which run the Ethernet pair's check.
            if (block != null && PortStartSet(block, block.Points[i], value))
                CheckIpPortSettingsForDuplicatingEthernet();
        }

        private void PortEndSet(DeviceBlockMi block, int i, string value)
        {
            if (block != null && PortEndSet(block, block.Points[i], value))
                CheckIpPortSettingsForDuplicating();
        }

        private void PortEndSet(DeviceBlockEth block, int i, string value)
        {
            if (block != null && PortEndSet(block, block.Points[i], value))
                CheckIpPortSettingsForDuplicatingEthernet();
        }

        private static bool PortStartSet(DeviceBlockBase block, DeviceBlockMiPoint point, string value)
        {
            if (value == null || block == null)
                return false;
            // The new first port is parsed by `ToUInt16Ex` before comparing, so "05000" against
            // 5000 is no change.
            ushort port = value.ToUInt16Ex();
            if (port == point.Port)
                return false;
            // The old last port is taken before `Port` is overwritten. The width is rebuilt from
            // it.
            int end = point.Port + point.Delta;
            point.Port = port;
            // With `Port` 5000 and `Delta` 10 (last port 5010): start 5005 gives width 5. Start
            // 5020 gives -10, clamped to 0, so the last port becomes 5020. Start 4000 gives 1010,
            // clamped to 255, so the last port becomes 4255.
            point.Delta = (byte)Math.Max(0, Math.Min(byte.MaxValue, end - port));
            block.IsDirty = true;
            return true;
        }

        /// <summary>
        /// A last port below the first one gives a range of one port; the range is at most 255
        /// ports wide.
        /// </summary>
        private static bool PortEndSet(DeviceBlockBase block, DeviceBlockMiPoint point, string value)
        {
            if (value == null || block == null)
                return false;
            // With `Port` 5000: "5100" gives 100. "4000" gives -1000, clamped to 0, a one-port
            // range. "6000" gives 1000, clamped to 255.
            byte delta = (byte)Math.Max(0, Math.Min(byte.MaxValue, value.ToUInt16Ex() - point.Port));
            // An unchanged width leaves the block clean and the caller skips the duplicate check.
            if (delta == point.Delta)
                return false;
            point.Delta = delta;
            block.IsDirty = true;
            return true;
        }

        private static string DhcpGet(DeviceBlockEth block)
        {
            if (block == null)
                return "";
            // Only a `DhcpEnable` of 1 shows "yes"; 0 or any other byte shows "no".
            return Application.Current.FindResource(block.DhcpEnable == 1 ? "yes" : "no").ToString();
        }

        private static bool DhcpSet(DeviceBlockEth block, string value)
        {
            // Compared with the current caption, so reselecting it does not mark the block dirty.
            if (value == null || block == null || value == DhcpGet(block))
                return false;
            // Only the exact "yes" text stores 1; any other text stores 0.
            block.DhcpEnable = (byte)(value == Application.Current.FindResource("yes").ToString() ? 1 : 0);
            block.IsDirty = true;
            return true;
        }

        private ComboCellProvidersEdtbl HookProviders(ComboCellProvidersEdtbl comboBox)
        {
            // Each call adds a subscription. The constructor assigns each box once, so each box's
            // "..." button opens the operators window once per click.
            comboBox.TuneProviders += OnTuneProviders;
            return comboBox;
        }

        #endregion
    }
}
