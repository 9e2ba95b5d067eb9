/*
 * Holds the full state of one device: its identity (type, serial, address, partition),
 * configuration and diagnostics, child devices, connection settings, event journal, production
 * tasks and GPRS radio statistics. Connection choice is driven by ConnectTyp in GetDeviceConnect.
 * Its failure paths record a reason in a shared field, which GetDeviceConnectNullReason reads, so
 * the reason must be asked for after the connect attempt. Partitions are added in two steps:
 * GetRazdelAddApproval validates the child list and proposes the lowest free partition and
 * address, and AddRazdel builds the child and inserts it into Devices in partition order. Threads
 * share a model through ModelLockTry and ModelUnlock, and Save writes the model to an XML file
 * named by serial, skipping the members marked XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Threading;
using System.IO;

namespace SolteRex
{
    /// <summary>
    /// Модель прибора - содержит все параметры прибора.
    /// </summary>
    public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable
    {
        #region Private fields

        /// <summary>
        /// Set to 1 by the parameterless constructor, so every new or deserialized model starts at
        /// structure version 1 unless the stored data overrides it.
        /// </summary>
        int _structureVersion;
        string _templateName;
        DeviceTreeItemTyp _templateTyp;

        MirevelDeviceTyp _typ;
        UInt32 _serial;
        Int32 _addr;
        Int32 _razdelOfModel;
        Int32 _razdelSelfVariable;
        bool _isMaster;
        /// <summary>
        /// Must be assigned before AddRazdel runs: that method indexes its per-partition arrays by
        /// partition number and its address-tab array in blocks of 17 per partition. Neither
        /// constructor creates it.
        /// </summary>
        DeviceTreeStructure _treeStructure;

        /// <summary>
        /// Created by the parameterless constructor as 32 slots that all start null.
        /// </summary>
        string[] _keyOwners;
        string _objName;
        string _telNum;
        DeviceReleGroup _releGroup;
        DeviceReleGroup _releGroup2;

        string _title;

        MirevelDeviceConfig _config;
        MirevelDeviceDiag _diag;
        /// <summary>
        /// AddRazdel points each new child back at its parent through this field. The shleif and
        /// tamper properties read the ZE block of this model's DeviceSti.
        /// </summary>
        MirevelDeviceModel _deviceSti;

        /// <summary>
        /// Only the typed constructor creates this list; the parameterless one leaves it null.
        /// GetModelByAddr, GetModelByRazdel, GetModelByModule, AddRazdel and GetRazdelAddApproval
        /// all iterate it, so it must be set by deserialization or by the typed constructor first.
        /// </summary>
        List<MirevelDeviceModel> _devices;

        /// <summary>
        /// The typed constructor sets "0.0.0" to mean "not read yet". The Version getter turns that
        /// marker into localized text, so the raw marker is never shown to the user.
        /// </summary>
        string _version;
        string _statusString;
        string _onlineStatusString;

        string _connectType;
        MirevelDeviceConnect _attachedConnectPcn;
        MirevelDeviceConnect _attachedConnectUsb;
        MirevelDeviceConnect _attachedConnectGprsIncoming;

        List<JournalLogEvent> _jrEventsList;    // список событий журнала событий для данного прибора - прочитывается, заполняется и хранится в модели данного прибора
        MirevelDeviceModelConstJournal _jrTyp;    // определяет тип журнала: ЦРП, ШЛС/ДВН/ТКСН или др.тип

        MirevelDeviceTyp _typLastAdded;

        /// <summary>
        /// Cleared at the start of GetDeviceConnect and GetDeviceConnectXmodem and filled on some
        /// failure paths. GetDeviceConnectNullReason returns it for PCN, PCN2 and USB, so it only
        /// reflects the most recent connect call.
        /// </summary>
        string _errConnectNullReason;

        MirevelOnline _onlinePcn;                 // признак того, что от прибора получен ответ по каналу PCN
        MirevelOnline _onlineUsb;                 // признак того, что от прибора получен ответ по каналу USB

        object _modelLock;                      // мьютекс для разделения доступа к модели одного прибора из разных потоков

        /// <summary>
        /// Задачи, назначенные на прибор (обычно из меню "Производство").
        /// </summary>
        ObservableCollection<MirevelDeviceTask> _taskColl;
        /// <summary>
        /// Kept separate from _taskColl and, like it, exposed read-only. Callers fill these
        /// collections in place rather than replacing them.
        /// </summary>
        ObservableCollection<MirevelDeviceTask> _taskCollOrdered;

        /// <summary>
        /// Hour-by-hour GPRS statistics. RadioStatHourPtr, RadioStatIsChanged and
        /// RadioStatIsEnabled travel with it but are not serialized.
        /// </summary>
        ObservableCollection<RadioStatisticHour> _radioStatHourColl;

        #endregion

        #region Public properties

        public int StructureVersion
        {
            get { return _structureVersion; }
            set { _structureVersion = value; }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        public DeviceTreeItemTyp TemplateTyp
        {
            get { return _templateTyp; }
            set { _templateTyp = value; }
        }

        /// <summary>
        /// Тип устройства. 
        /// </summary>
        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        public string Desc
        {
            // Computed from Typ on every read, so it changes as soon as Typ is reassigned. Nothing
            // is stored for it.
            get { return MirevelDevices.GetDesc(this.Typ); }
        }

        public UInt32 Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public Int32 Addr
        {
            get { return _addr; }
            set { _addr = value; }
        }

        /// <summary>
        /// Раздел в котором распложена данная модель.
        /// </summary>
        public Int32 Razdel
        {
            get { return _razdelOfModel; }
            set { _razdelOfModel = value; }
        }

        /// <summary>
        /// Раздел, определяющий параметры модели (например, количество шлейфов в приборе ШС-10/ИСО).
        /// </summary>
        public Int32 RazdelSelfVariable
        {
            get { return _razdelSelfVariable; }
            set { _razdelSelfVariable = value; }
        }

        public bool IsMaster
        {
            get { return _isMaster; }
            set { _isMaster = value; }
        }

        public DeviceTreeStructure TreeStructure
        {
            get { return _treeStructure; }
            set { _treeStructure = value; }
        }

        /// <summary>
        /// Static, so it is shared by every model. Each parameterless constructor call, including
        /// the one XML deserialization makes, resets it to false for all models.
        /// </summary>
        [XmlIgnore]
        public static bool TreeStructureBlocked { get; set; }

        public string[] KeyOwners
        {
            get { return _keyOwners; }
            set { _keyOwners = value; }
        }

        public string ObjName
        {
            get { return _objName; }
            set { _objName = value; }
        }

        public string TelNum
        {
            get { return _telNum; }
            set { _telNum = value; }
        }

        public DeviceReleGroup ReleGroup
        {
            get { return _releGroup; }
            set { _releGroup = value; }
        }

        public DeviceReleGroup ReleGroup2
        {
            get { return _releGroup2; }
            set { _releGroup2 = value; }
        }

        /// <summary>
        /// Заголовок. Формируется на основе Desc и Serial populateSti()
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Базовый конфигурационный класс, который задаётся при создании объекта,
        /// затем получает данные из файла при конфигурации объекта и может
        /// сохранить изменения в файле, по команде из интерфейса.
        /// </summary>
        public MirevelDeviceConfig Config
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Структура диагностических данных, которая формируется при считывании
        /// журнала, с прибора. Класс описывает характеристики прибора, которые 
        /// зависят от типа, версии прибора, конфигурации, расширений линий Вин.
        /// </summary>
        [XmlIgnore]
        public MirevelDeviceDiag Diag
        {
            get { return _diag; }
            set { _diag = value; }
        }

        /// <summary>
        /// Дополнительно создаётся класс, описывающий только ДВН/ШС/ТКСН
        /// </summary>
        [XmlIgnore]
        public MirevelDeviceModel DeviceSti
        {
            get { return _deviceSti; }
            set { _deviceSti = value; }
        }

        public List<MirevelDeviceModel> Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        public string Version
        {
            get
            {
                // Only the exact marker "0.0.0" is replaced. Any other value is returned
                // unchanged, including null when the model came from the parameterless constructor
                // and no version was deserialized.
                if (_version == "0.0.0") return Application.Current.FindResource("notDefShe").ToString();
                else return _version;
            }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged("Version");
                }
            }
        }

        [XmlIgnore]
        public string StatusString
        {
            get { return _statusString; }
            set
            {
                if (_statusString != value)
                {
                    _statusString = value;
                    OnPropertyChanged("StatusString");
                }
            }
        }

        [XmlIgnore]
        public string OnlineStatusString
        {
            get { return _onlineStatusString; }
            set
            {
                if (_onlineStatusString != value)
                {
                    _onlineStatusString = value;
                    OnPropertyChanged("OnlineStatusString");
                }
            }
        }

        [XmlIgnore]
        public string ConnectType
        {
            get { return _connectType; }
            set
            {
                // Compares through the property getter. This behaves the same as comparing the
                // field, so no change event is raised for an equal value.
                if (ConnectType != value)
                {
                    _connectType = value;
                    OnPropertyChanged("ConnectType");
                }
            }
        }

        [XmlIgnore]
        public MirevelDeviceConnect AttachedConnectPcn
        {
            get { return _attachedConnectPcn; }
            set { _attachedConnectPcn = value; }
        }

        [XmlIgnore]
        public MirevelDeviceConnect AttachedConnectUsb
        {
            get { return _attachedConnectUsb; }
            set { _attachedConnectUsb = value; }
        }

        [XmlIgnore]
        public MirevelDeviceConnect AttachedConnectGprsIncoming
        {
            get { return _attachedConnectGprsIncoming; }
            set { _attachedConnectGprsIncoming = value; }
        }

        /// <summary>
        /// Индекс шлейфа непожара.
        /// </summary>
        [XmlIgnore]
        public Int32 ShleifsIndex
        {
            // The config block is read first, preferring BlockShls over BlockShlsMars, and a ZE
            // device found through DeviceSti overrides both. For example, BlockShls.Index 3 with a
            // ZE IndexInt of 5 returns 5. With none of them present the result is 0. Config must
            // be non-null.
            get
            {
                byte index = 0;
                if (this.Config.BlockShls != null) index = this.Config.BlockShls.Index;
                else if (this.Config.BlockShlsMars != null) index = this.Config.BlockShlsMars.Index;
                ZeDevice zeDevice = this.GetZeDeviceFromSti();
                if (zeDevice != null) return zeDevice.IndexInt;
                return index;
            }
            set
            {
                // The setter writes to both places the getter reads, and marks each touched block
                // dirty so it is treated as changed. The cast keeps only the low byte in the
                // default unchecked context: 300 is stored as 44.
                if (Config.BlockShls != null)
                {
                    Config.BlockShls.Index = (byte)value;
                    Config.BlockShls.IsDirty = true;
                }
                else if (Config.BlockShlsMars != null)
                {
                    Config.BlockShlsMars.Index = (byte)value;
                    Config.BlockShlsMars.IsDirty = true;
                }

                // The ZE device gets the full int, not the truncated byte. Its dirty flag is set
                // on the parent's BlockDvnZe, because the ZE entry belongs to that block of
                // DeviceSti.
                ZeDevice zeDevice = this.GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    zeDevice.IndexInt = value;
                    DeviceSti.Config.BlockDvnZe.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Время задержки ТПИ (в мин.).
        /// </summary>
        [XmlIgnore]
        public UInt16 ShleifsTimeEntry
        {
            get
            {
                // Unlike the index, the entry delay has no ZE fallback. A model with neither
                // shleif block reads 0, and a write to it is dropped.
                if (Config.BlockShls != null) return Config.BlockShls.TimeEntry;
                if (Config.BlockShlsMars != null) return Config.BlockShlsMars.TimeEntry;
                return 0;
            }
            set
            {
                if (Config.BlockShls != null)
                {
                    Config.BlockShls.TimeEntry = value;
                    Config.BlockShls.IsDirty = true;
                }
                else if (Config.BlockShlsMars != null)
                {
                    Config.BlockShlsMars.TimeEntry = value;
                    Config.BlockShlsMars.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Флаг ожидания пожара ТПИ. Если выставлен, есть состояние ожидания.
        /// </summary>
        [XmlIgnore]
        public byte ShleifsFlagPending
        {
            get
            {
                // A config block takes priority here, and the ZE flags are consulted only when
                // neither block exists. This is the reverse of ShleifsIndex, where the ZE device
                // overrides.
                if (Config.BlockShls != null) return Config.BlockShls.FlagPending;
                if (Config.BlockShlsMars != null) return Config.BlockShlsMars.FlagPending;
                ZeDevice zeDevice = this.GetZeDeviceFromSti();
                // Bit 2 of ZeFlags is the pending flag, reported as 1 or 0. ZeFlags 0x04 or 0x0C
                // both give 1, and 0x08 gives 0.
                if (zeDevice != null) return (byte)((zeDevice.ZeFlags & (1 << 2)) != 0 ? 1 : 0);
                return 0;
            }
            set
            {
                if (Config.BlockShls != null)
                {
                    Config.BlockShls.FlagPending = value;
                    Config.BlockShls.IsDirty = true;
                }
                else if (Config.BlockShlsMars != null)
                {
                    Config.BlockShlsMars.FlagPending = value;
                    Config.BlockShlsMars.IsDirty = true;
                }

                ZeDevice zeDevice = this.GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    // Only the value 1 sets bit 2, and every other value clears it with the mask
                    // 0xFB. For example, ZeFlags 0x0C written with 0 becomes 0x08. The config
                    // blocks above store the value exactly as given.
                    if (value == 1) zeDevice.ZeFlags |= (1 << 2); else zeDevice.ZeFlags &= 0xFF & ~(1 << 2);
                    DeviceSti.Config.BlockDvnZe.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Флаг режима тампера ТПИ. Если выставлен, ТПИ работает как тампер (Пожарный ТПИ с Тампером, ИПР-1Ш-С (В2.15.06)).
        /// </summary>
        [XmlIgnore]
        public byte TamperFlag
        {
            get
            {
                // Same priority as the pending flag: BlockTamper, then BlockTamperMars, then bit 3
                // of the ZE flags.
                if (Config.BlockTamper != null) return Config.BlockTamper.Flag;
                if (Config.BlockTamperMars != null) return Config.BlockTamperMars.Flag;
                ZeDevice zeDevice = this.GetZeDeviceFromSti();
                if (zeDevice != null) return (byte)((zeDevice.ZeFlags & (1 << 3)) != 0 ? 1 : 0);
                return 0;
            }
            set
            {
                if (Config.BlockTamper != null)
                {
                    Config.BlockTamper.Flag = value;
                    Config.BlockTamper.IsDirty = true;
                }
                else if (Config.BlockTamperMars != null)
                {
                    Config.BlockTamperMars.Flag = value;
                    Config.BlockTamperMars.IsDirty = true;
                }

                ZeDevice zeDevice = this.GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    // Bit 3 is set for 1 and cleared with mask 0xF7 otherwise. For example,
                    // ZeFlags 0x0C written with 0 becomes 0x04, and 0x00 written with 1 becomes
                    // 0x08.
                    if (value == 1) zeDevice.ZeFlags |= (1 << 3); else zeDevice.ZeFlags &= 0xFF & ~(1 << 3);
                    DeviceSti.Config.BlockDvnZe.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Журнал событий данного прибора. Либо читается из файла журнала (*.gv, *.rg, *.mr, *.sg, ...), 
        /// либо результат считывания из прибора по протоколу SBMP, либо (при следующем считывании журнала) - 
        /// результат слияния журнала, прочитанного с устройства с уже существующим журналом из файла.
        /// </summary>
        [XmlIgnore]
        public List<JournalLogEvent> JournalEventsList
        {
            get { return _jrEventsList; }
            set { _jrEventsList = value; }
        }

        /// <summary>
        /// Тип журнала - определяет метод разбора журнала.
        /// </summary>
        [XmlIgnore]
        public MirevelDeviceModelConstJournal JournalTyp
        {
            get { return _jrTyp; }
            set { _jrTyp = value; }
        }

        public MirevelDeviceTyp TypLastAdded
        {
            get { return _typLastAdded; }
            set { _typLastAdded = value; }
        }
        #region Связь

        [XmlIgnore]
        public DeviceConnectTyp ConnectTyp { get; set; }

        [XmlIgnore]
        public String ConnectTypStrLocalized
        {
            get
            {
                // Maps the connection type by comparing its attribute text against fixed Russian
                // strings, then looks up the matching localized resource. Any type whose text
                // matches none of these, such as None, yields an empty string.
                if (Attributes.ToText(ConnectTyp) == "Соединение через USB-кабель")
                    return Application.Current.FindResource("connectTypeUSB")?.ToString();

                if (Attributes.ToText(ConnectTyp) == "Соединение через DATA-канал")
                    return Application.Current.FindResource("connectTypeDATA")?.ToString();

                if (Attributes.ToText(ConnectTyp) == "Соединение через TCP/IP сервера")
                    return Application.Current.FindResource("connectTypeTcpIp")?.ToString();

                if (Attributes.ToText(ConnectTyp) == "Соединение через Ethernet-канал")
                    return Application.Current.FindResource("connectTypeEthernet")?.ToString();

                if (Attributes.ToText(ConnectTyp) == "Соединение через RS-232 адаптер")
                    return Application.Current.FindResource("connectTypeRs232")?.ToString();

                if (Attributes.ToText(ConnectTyp) == "Соединение через ASCSMOS")
                    return Application.Current.FindResource("connectTypeDrasaren")?.ToString();

                return "";
            }
        }

        [XmlIgnore]
        public String Rs232Port { get; set; }

        [XmlIgnore]
        public String Rs232Baudrate { get; set; }

        [XmlIgnore]
        public String ModemPort { get; set; }

        [XmlIgnore]
        public String ModemBaudrate { get; set; }

        [XmlIgnore]
        public String ModemInitString { get; set; }

        [XmlIgnore]
        public String TcpAddress { get; set; }

        [XmlIgnore]
        public String TcpPort { get; set; }

        [XmlIgnore]
        public bool IsPcnConnected { get; set; }

        [XmlIgnore]
        public String LinkPassNew { get; set; }

        #endregion Связь

        [XmlIgnore]
        public MirevelOnline OnlinePcn
        {
            get { return _onlinePcn; }
            set { _onlinePcn = value; }
        }

        [XmlIgnore]
        public MirevelOnline OnlineUsb
        {
            get { return _onlineUsb; }
            set { _onlineUsb = value; }
        }

        [XmlIgnore]
        public bool IsDeviceDeleted { get; set; }

        /// <summary>
        /// Флаг того, что модель прибора никогда не читалась и сгенерирована без привязки к прибору. 
        /// Флаг проверяется в дереве приборов перед записью конфигурации в прибор.
        /// </summary>
        public bool ModelWasNeverRead { get; set; }

        [XmlIgnore]
        public UInt32 SerialNew { get; set; }

        /// <summary>
        /// Флаг того, что версия прибора никогда не читалась.
        /// </summary>
        public bool VersionWasNeverRead { get; set; }

        /// <summary>
        /// Запрос на опрос по версии, стартовое значение -1. При наличии запроса на опрос, бесконечный
        /// цикл прерывается.
        /// </summary>
        [XmlIgnore]
        public int DeviceProbeByVersionRequest { get; set; }

        [XmlIgnore]
        public int KeySelected { get; set; }

        /// <summary>
        /// Задачи на производстве, привязанные к данному прибору (модели), если задача переносится 
        /// в архив, ее нужно удалить из коллекции (?).
        /// </summary>
        public ObservableCollection<MirevelDeviceTask> TaskColl
        {
            get { return _taskColl; }
        }

        /// <summary>
        /// Список задач, упорядоченный по времени окончания, заполняется при загрузке задач.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<MirevelDeviceTask> TaskCollOrdered
        {
            get { return _taskCollOrdered; }
        }


        /* Статистика радио канала GPRS */

        [XmlIgnore]
        public ObservableCollection<RadioStatisticHour> RadioStatHourColl
        {
            get { return _radioStatHourColl; }
        }

        [XmlIgnore]
        public int RadioStatHourPtr { get; set; }

        [XmlIgnore]
        public bool RadioStatIsChanged { get; set; }

        [XmlIgnore]
        public bool RadioStatIsEnabled { get; set; }

        public string Imsi1 { get; set; }

        public string Imsi2 { get; set; }

        public string Imei1 { get; set; }

        public string Imei2 { get; set; }

        #endregion Public properties

        #region Связь ASCSMOS

        /// <summary>
        /// Базовый адрес единого шлюза (соединение через ASCSMOS)
        /// </summary>
        [XmlIgnore]
        public String DrasarenBaseAddr { get; set; }

        /// <summary>
        /// Путь к SSL сертификату (соединение через ASCSMOS)
        /// </summary>
        [XmlIgnore]
        public String DrasarenCert { get; set; }

        #endregion

        [XmlIgnore]
        public bool IsReloadBkgndIo { get; set; }

        #region Constructors

        /// <summary>
        /// Конструктор без параметров - необходим для сериализации.
        /// </summary>
        public MirevelDeviceModel()
        {
            /* Определение пустой модели */
            StructureVersion = 1;
            // The status strings below come from Application.Current, so a running WPF Application
            // with these resources is required even when the model is only being deserialized.
            TemplateName = "";
            TemplateTyp = DeviceTreeItemTyp.Unknow;

            // Resetting this static here means that constructing or loading any model unblocks the
            // tree structure for all models.
            TreeStructureBlocked = false;

            _jrEventsList = new List<JournalLogEvent>();
            // Null until a journal type is assigned, so journal parsing has nothing to dispatch on
            // before then.
            _jrTyp = null;

            /* Статусы устройства и подключения */
            _statusString = Application.Current.FindResource("notDef").ToString();
            _onlineStatusString = Application.Current.FindResource("notDef").ToString();
            _connectType = Application.Current.FindResource("notDef").ToString(); //"Не определен";

            ObjName = "";
            TelNum = "";
            // Room for 32 key owners. The slots start null, not empty.
            KeyOwners = new String[32];

            TypLastAdded = 0;

            /* Типы соединения и настройки */
            ConnectTyp = DeviceConnectTyp.None;
            Rs232Port = "";
            Rs232Baudrate = "";
            ModemPort = "";
            ModemBaudrate = "";
            ModemInitString = "";
            TcpAddress = "";
            TcpPort = "";
            IsPcnConnected = false;
            LinkPassNew = "";

            // Перенесено следующее присваивание из GetDeviceConnectNullReason
            _errConnectNullReason = "";

            OnlinePcn = MirevelOnline.Offline;
            OnlineUsb = MirevelOnline.Offline;

            IsDeviceDeleted = false;

            ModelWasNeverRead = false;
            // A fresh model is marked as having an unread version but not as an unread model. The
            // second flag is checked before writing configuration to a device.
            VersionWasNeverRead = true;
            SerialNew = 0;
            // -1 means no probe-by-version request is pending.
            DeviceProbeByVersionRequest = -1;

            // Each instance gets its own lock object. XML deserialization goes through this
            // constructor, so loaded models get one too.
            _modelLock = new object();

            KeySelected = -1;

            // Список задач
            _taskColl = new ObservableCollection<MirevelDeviceTask>();
            _taskCollOrdered = new ObservableCollection<MirevelDeviceTask>();

            // Радиоканал - статистика GPRS
            _radioStatHourColl = new ObservableCollection<RadioStatisticHour>();
            RadioStatHourPtr = 0;
            // Starts true, so the radio statistics count as changed until the first save or
            // refresh clears it.
            RadioStatIsChanged = true;
            RadioStatIsEnabled = false;

            Imsi1 = "";
            Imsi2 = "";
            Imei1 = "";
            Imei2 = "";

            Razdel = 0;
            // Defaults to 1 for the partition that defines the model's own parameters, while the
            // model itself sits in partition 0.
            RazdelSelfVariable = 1;

            // Соединение через ASCSMOS
            DrasarenBaseAddr = "";
            DrasarenCert = "";

            // Автопереподключение к модели из интерфейса
            IsReloadBkgndIo = false;
        }

        /// <summary>
        /// Создает новый нового типа, выделяя и создавая все необходимые
        /// в классе объекты.
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="serial"></param>
        public MirevelDeviceModel(MirevelDeviceTyp typ, UInt32 serial)
            : this()
        {
            // The parameterless constructor has already run, so only the identity, child list,
            // config and version are set here.
            _typ = typ;
            _serial = serial;
            _addr = 0;
            _isMaster = true;
            _devices = new List<MirevelDeviceModel>();
            // The configuration is built for the given type, so later type changes through Typ do
            // not rebuild it.
            _config = new MirevelDeviceConfig(typ);

            _version = "0.0.0";
            _title = "";

            // В случае ПЦН схема записи зашита в прошивке, а считывается по 0 разделу.
            // Само ПЦН осталось без раздела, так как добавляется только в новом режиме программы.
            if (typ == MirevelDeviceTyp.PCN_т)
            {
                // Only the PCN type gets its own partition number assigned here, using partition
                // 0.
                this.PartiteSetSelfNumber(typ, 0);
            }

            // These run last so they see the list, config and version set above.
            CheckTasksAfterDeserialize();
            CheckDiagAfterDeserialize();
            CheckKeyOwnersAfterDeserialize();
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Заблокировать модель для доступа из другого потока.
        /// </summary>
        public bool ModelLockTry()
        {
            // Waits at most 7000 ms and returns false on timeout. ModelUnlock must be called only
            // after a true result, because Monitor.Exit throws SynchronizationLockException when
            // the calling thread does not hold the lock. Re-entry from the same thread succeeds
            // and needs a matching unlock.
            return Monitor.TryEnter(_modelLock, 7000);
        }

        /// <summary>
        /// Разблокировать доступ к модели из других потоков.
        /// </summary>
        public void ModelUnlock()
        {
            Monitor.Exit(_modelLock);
        }

        public override string ToString()
        {
            // Gives text such as "[12345] - " followed by the type description.
            return string.Format("[{0}] - {1}", this.Serial, this.Desc);
        }

        #region Интерфейс IComparable
        int IComparable.CompareTo(object obj)
        {
            // Throws if obj is not a MirevelDeviceModel; a null obj makes target.Serial throw.
            MirevelDeviceModel target = (MirevelDeviceModel)obj;
            // Orders by the unsigned serial only. Two models with the same serial, for example
            // children created by AddRazdel with serial 0, compare as equal.
            if (this.Serial > target.Serial) return 1;
            else if (this.Serial < target.Serial) return -1;

            return 0;
        }
        #endregion

        /// <summary>
        /// Возвращает устройство из списка устройств, которое подключено к данному устройству через указанный адрес.
        /// </summary>
        public MirevelDeviceModel GetModelByAddr(Int32 addr)
        {
            // The model itself wins when its own address matches. Otherwise the first child with
            // that address is returned, and null when none matches.
            if (this.Addr == addr) return this;
            foreach (MirevelDeviceModel model in Devices)
            {
                if (model.Addr == addr) return model;
            }
            return null;
        }

        /// <summary>
        /// Возвращает встроенное устройство данного устройства с выбранным разделом. 
        /// </summary>
        public MirevelDeviceModel GetModelByRazdel(Int32 razdel)
        {
            // The model itself matches on partition alone, but a child must also be a master. A
            // non-master child in the requested partition is skipped.
            if (this.Razdel == razdel) return this;
            foreach (MirevelDeviceModel model in Devices)
            {
                if (model.Razdel == razdel && model.IsMaster) return model;
            }
            return null; // если раздел не найден
        }

        /// <summary>
        /// Возвращает встроенное устройство (по его адресу) - для устройств на модулях расширения 
        /// выбирается внутреннее устройство данного типа (например: ШС-10, выбираемый для чтения по адресу).
        /// </summary>
        public MirevelDeviceModel GetModelByModule(Int32 addr)
        {
            // Unlike GetModelByAddr, the model's own address is not checked, so only children are
            // found.
            foreach (MirevelDeviceModel model in Devices)
            {
                if (model.Addr == addr) return model;
            }
            return null;
        }

        /// <summary>
        /// Метод возвращает выбранное соединение для данного устройства (с учетом текщего)
        /// </summary>
        public MirevelDeviceConnect GetDeviceConnect(MirevelDeviceConnect connectCurrent)
        {
            // The attached PCN connection is the default, and it is what the None branch falls
            // back to. It can be null.
            MirevelDeviceConnect connect = this.AttachedConnectPcn;
            // Cleared first so that GetDeviceConnectNullReason never reports a failure left over
            // from an earlier call.
            _errConnectNullReason = "";

            // При создании модели для прибора (Процесс Чтение конфигурации)
            if (this.ConnectTyp == DeviceConnectTyp.None) 
            {
                // No type chosen yet, as during configuration reading: a live current connection
                // is reused, otherwise the attached PCN connection is returned as is.
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }
                return connect;
            }

            // При помощи USB
            if (this.ConnectTyp == DeviceConnectTyp.USB)
            {
                // Считывание конфигурации устройства - проверка подключения для текущего устройства
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }

                // После проверки и подключения устройства - следующее чтение журнала - т.к. чтение по USB может быть разрешено
                // следующая переменная и ее проверка здесь необходимы.
                if (this.AttachedConnectUsb != null)
                {
                    // A previously attached USB connection is accepted if it is USB or RS-232. Its
                    // password is refreshed from LinkPassGet on each call before it is returned.
                    if (this.AttachedConnectUsb.ConnectTyp == DeviceConnectTyp.USB
                            || this.AttachedConnectUsb.ConnectTyp == DeviceConnectTyp.RS232)
                    {
                        this.AttachedConnectUsb.LinkPass = this.LinkPassGet();
                        return this.AttachedConnectUsb;
                    }
                }

                // Попытка перебрать все найденные устройства и подключиться к одному из них
                if (this.Typ == MirevelDeviceTyp.ADU_250 || this.Typ == MirevelDeviceTyp.ADS_250
                        || this.Typ == MirevelDeviceTyp.ADF_250 || this.Typ == MirevelDeviceTyp.ADP_210)
                {
                    // Only these four types scan the listed USB devices and try to connect to each
                    // in turn. The first successful connection is returned. Each failure
                    // overwrites the reason, so only the last device's error remains, and with no
                    // devices listed the reason stays empty.
                    foreach (String devicename in Hardware.GetListMirevelUsb())
                    {
                        MirevelDeviceConnect newCon = new MirevelDeviceConnect(devicename, this.LinkPassGet(), this.Typ, this.Serial);
                        if (newCon.Connect(this.Typ, this.Serial, null)) return newCon;
                        _errConnectNullReason = newCon.LastError.Message;
                    }
                }

                return null;
            }

            // При ПЦН
            if (this.ConnectTyp == DeviceConnectTyp.PCN || this.ConnectTyp == DeviceConnectTyp.PCN2)
            {
                // Устройство ТПВ+ может работать только напрямую USB кабелем или через LAN порт, с ПЦН работать не может
                if (this.Typ == MirevelDeviceTyp.ИПТ || this.Typ == MirevelDeviceTyp.ИПТ_2) return null;

                // For ИПТ types this branch has already returned null without setting a reason.
                // For PCN, GetDeviceConnectNullReason produces the matching text from the type
                // itself.
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected)
                    {
                        // A live current connection is retargeted to this model's type and serial
                        // before reuse, so one server link can serve several devices.
                        connectCurrent.PcnApplySameTypSerial(Typ, Serial);
                        return connectCurrent;
                    }
                    else
                    {
                        // A dead connection still flagged as locked is unflagged and its Lock
                        // released. Any exception from Monitor.Exit, such as when this thread does
                        // not own the lock, is swallowed.
                        if (connectCurrent.IsLocked)
                        {
                            connectCurrent.IsLocked = false;
                            try
                            {
                                Monitor.Exit(connectCurrent.Lock);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                if (connect != null)
                {
                    if (connect.ConnectTyp == DeviceConnectTyp.PCN || connect.ConnectTyp == DeviceConnectTyp.PCN2)
                    {
                        // Waits up to 7 s for the attached PCN connection's Lock. On success the
                        // lock stays held and IsLocked records that, so the branch above can
                        // release it when this connection later comes back dead as connectCurrent.
                        // On timeout the reason becomes the localized wait text with "...".
                        if (Monitor.TryEnter(connect.Lock, 7000))
                        {
                            connect.IsLocked = true;
                            connect.PcnApplySameTypSerial(Typ, Serial);
                            return connect;
                        }
                        else
                            _errConnectNullReason = Application.Current.FindResource("chAwait").ToString() + "...";
                    }
                }
                return null;
            }

            // Через GPRS модем
            if (this.ConnectTyp == DeviceConnectTyp.GPRS)
            {
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }
                // Both the phone number and the modem port are required, and a new connection
                // object is built on every call. No reason text is set on failure;
                // GetDeviceConnectNullReason works out which setting is empty.
                if (TelNum != "" && ModemPort != "")
                {
                    // Создание и автоматическое подключение к серверу через модем 
                    MirevelDeviceConnect newCon =
                        new MirevelDeviceConnect(ModemPort, ModemBaudrate.ToIntEx(10), TelNum, ModemInitString, this.LinkPassGet(), this.Typ, this.Serial);
                    return newCon;
                }
                return null;
            }

            // RS-232
            if (this.ConnectTyp == DeviceConnectTyp.RS232)
            {
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }

                // A non-empty port builds a new connection on each call. The baud rate text is
                // converted with ToIntEx(10).
                if (Rs232Port != "")
                {
                    return new MirevelDeviceConnect(Rs232Port, Rs232Baudrate.ToIntEx(10), this.LinkPassGet(), this.Typ, this.Serial);
                }
                return null;
            }

            // DRASAREN
            if (this.ConnectTyp == DeviceConnectTyp.DRASAREN)
            {
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }

                // The gateway connection is built from the base address and certificate path
                // alone, without the device password, type or serial.
                if (DrasarenBaseAddr != "")
                {
                    return new MirevelDeviceConnect(DrasarenBaseAddr, DrasarenCert);
                }
                return null;
            }

            // GPRS incoming
            if (this.ConnectTyp == DeviceConnectTyp.GPRSINCOMING)
            {
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }

                // Incoming GPRS cannot be opened from here. Only an already attached connection of
                // that same type is returned.
                if (this.AttachedConnectGprsIncoming != null)
                {
                    if (this.AttachedConnectGprsIncoming.ConnectTyp == DeviceConnectTyp.GPRSINCOMING)
                    {
                        return this.AttachedConnectGprsIncoming;
                    }
                }
                return null;
            }

            // TCP клиент
            if (this.ConnectTyp == DeviceConnectTyp.TCP)
            {
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }

                // Both address and port must be non-empty. The port is passed as text.
                if (TcpAddress != "" && TcpPort != "")
                {
                    return new MirevelDeviceConnect(TcpAddress, TcpPort, LinkPassGet(), Typ, Serial);
                }
                return null;
            }
            // Any connection type not handled above yields null.
            return null;
        }

        /// <summary>
        /// XMODEM transfers work only over RS-232. The connection built here gets no password, type
        /// or serial, unlike the one GetDeviceConnect builds.
        /// </summary>
        public MirevelDeviceConnect GetDeviceConnectXmodem(MirevelDeviceConnect connectCurrent)
        {
            _errConnectNullReason = "";

            // RS-232
            if (this.ConnectTyp == DeviceConnectTyp.RS232)
            {
                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected) return connectCurrent;
                }

                if (Rs232Port != "")
                {
                    return new MirevelDeviceConnect(Rs232Port, Rs232Baudrate.ToIntEx(10));
                }
                return null;
            }
            else
            {
                // Any non-RS-232 type fails with this fixed text stored as the reason.
                _errConnectNullReason = "Несоответствие типа канала для протокола XMODEM";
                return null;
            }
        }

        /// <summary>
        /// Метод возвращает причину, по которой не удалось подключиться
        /// </summary>
        public string GetDeviceConnectNullReason()
        {
            // Builds its text from the current ConnectTyp and settings plus the reason stored by
            // the last GetDeviceConnect call, so it is meaningful only after that call has
            // returned null.
            if (this.ConnectTyp == DeviceConnectTyp.PCN)
            {
                // Устройство ТПВ+ может работать только напрямую USB кабелем или через LAN порт, с ПЦН работать не может
                if (Typ == MirevelDeviceTyp.ИПТ || Typ == MirevelDeviceTyp.ИПТ_2)
                    // Связь через ПЦН не поддерживается (ТПВ+)
                    return Application.Current.FindResource("viaSrvNo").ToString();

                // Server not connected comes first and hides any stored reason. Once connected, a
                // stored reason such as the lock-wait text is preferred, and the "device not on
                // server" text is the last resort.
                if(!IsPcnConnected)
                    return Application.Current.FindResource("srvNoConnUseMenu").ToString(); // PCN сервер не подключен! Пожалуйста, подключитесь к серверу через главное меню PC NETWORK
                else
                {
                    if (_errConnectNullReason != "")
                        return _errConnectNullReason;
                    else
                        return Application.Current.FindResource("srvNoDevOnServer").ToString();
                }
            }
            else if (this.ConnectTyp == DeviceConnectTyp.PCN2)
            {
                // Same order as PCN, but with no ИПТ type check.
                if (!IsPcnConnected)
                    // PCN сервер не подключен! Пожалуйста, подключитесь к серверу через главное меню PC NETWORK
                    return Application.Current.FindResource("srvNoConnUseMenu").ToString();
                else
                {
                    if (_errConnectNullReason != "")
                        return _errConnectNullReason;
                    else
                        return Application.Current.FindResource("srvNoDevOnServer").ToString();
                }
            }
            else if (this.ConnectTyp == DeviceConnectTyp.GPRS)
            {
                // The phone number is checked before the port, so with both empty only the number
                // is reported.
                if (TelNum == "") return Application.Current.FindResource("srvNoDataModemNum").ToString() + " '" +
                        Application.Current.FindResource("phoneNumberDialingDATA").ToString() + "'";
                if (ModemPort == "") return Application.Current.FindResource("comPortNotSpec").ToString();
            }
            else if (this.ConnectTyp == DeviceConnectTyp.USB)
            {
                // USB reports only the stored reason, which is the last device's error from the
                // scan. An empty reason falls through to the generic text.
                if (_errConnectNullReason != "") return _errConnectNullReason;
            }
            else if (this.ConnectTyp == DeviceConnectTyp.DRASAREN)
            {
                if (DrasarenBaseAddr == "") return "Адрес не указан в параметрах соединения через ASCSMOS";
            }

            // The generic "not connected" text covers every remaining case, including GPRS with
            // both settings filled and types with no branch here.
            return Application.Current.FindResource("deviceNotConnected").ToString();  // "Устройство не подключено (возможно стоп бит равен 2)";
        }

        /// <summary>
        /// Получить имя файла, в котором сохранена модель данного прибора
        /// </summary>
        /// <returns></returns>
        public string GetDeviceFileName()
        {
            // Serial 12345 gives "12345.xml" in the devices folder under SLibX.DirName. Models
            // that share a serial share one file.
            return Path.Combine(SLibX.DirName, "devices", this.Serial.ToString() + ".xml");
        }

        /// <summary>
        /// Сохранить модель прибора
        /// </summary>
        public void Save()
        {
            // Создает папку в директории devices для сохранения конфигураций
            // устройств, если папка уже существует - ничего не делает.
            string dir = Path.Combine(SLibX.DirName, "devices");
            // The folder is created only when missing, so the serialization call below can rely on
            // it existing.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // Сохранить настройки прибора
            if (!Xmler.SaveSerialize(this.GetDeviceFileName(), this))
                WindowMessageBox.ShowError(Application.Current.FindResource("cfgSaveErr").ToString() + " " + this.Desc + ", S/N " +
                            this.Serial.ToString() + ".\n" + Application.Current.FindResource("cfgSaveErr2").ToString() + 
                                Convert.ToChar(10) + 
                                "1. "+ Application.Current.FindResource("cfgSaveErr3").ToString() + Convert.ToChar(10) +
                                "2. " + Application.Current.FindResource("cfgSaveErr4").ToString());
        }

        public MirevelDeviceModel AddRazdel(MirevelDeviceTyp typ, int razdel, int addr)
        {
            // The child starts with serial 0 and a fresh config for its type. The back reference
            // to this model is what the shleif and tamper properties follow.
            MirevelDeviceModel deviceNew = new MirevelDeviceModel(typ, 0);
            deviceNew.Addr = addr;
            deviceNew.Razdel = razdel;
            deviceNew.IsMaster = true;

            deviceNew.DeviceSti = this;

            // The tree-structure arrays are indexed by partition number, so razdel must lie within
            // their bounds. The new partition is shown expanded and not selected.
            this.TreeStructure.RazdelExpanded[razdel] = true;
            this.TreeStructure.RazdelSelected[razdel] = false;

            this.TreeStructure.ObjNameRazdel[razdel] = "";
            this.TreeStructure.RazdelTabName[razdel] = "";

            // Инициализация вкладки адреса
            for (int jj = 17 * razdel; jj < 17 * razdel + 17; jj++)
            {
                // Each partition owns 17 address-tab slots. For example, partition 2 clears slots
                // 34 through 50.
                this.TreeStructure.RcdTabName[jj] = "";
            }

            // Поиск и вставка устройств
            int count = this.Devices.Count;

            // Walks back from the end while the last child's partition is at or above the new one.
            // For example, with child partitions [0,1,3,3] and razdel 2, the count goes 4, 3, 2
            // and stops at the child in partition 1.
            if (count > 0)
            {
                do
                {
                    if (this.Devices[count - 1].Razdel < razdel)
                        break;
                    count--;
                } while (count > 0);
            }

            // Inserting there keeps Devices ordered by partition if it already was, and places the
            // new child before any existing children with the same partition. The example above
            // gives [0,1,2,3,3].
            this.Devices.Insert(count, deviceNew);

            return deviceNew;
        }

        /// <summary>
        /// Проверка, можно ли добавить раздел в конфигурацию? Метод вызывается из интерфейса.
        /// </summary>
        public bool GetRazdelAddApproval(out int razdel, out int addr, out bool[] razdelUsed, out bool[] rcdUsed)
        {
            // Both outputs are assigned before any early return, so they hold 0 when the method
            // refuses.
            razdel = 0;
            addr = 0;

            // Addresses 1..16 and partitions 1..15 are available. Slot 0 of each array is
            // pre-marked as used, so partition 0 and address 0 are never offered.
            int cntAdrLeft = 16;
            int cntRazdelLeft = 16 - 1;
            razdelUsed = new bool[16];
            rcdUsed = new bool[17];

            razdelUsed[0] = true;
            rcdUsed[0] = true;

            foreach (MirevelDeviceModel device in Devices)
            {
                // Any RZE_ZP_1 child blocks adding partitions. The user is warned here, so callers
                // only need to check the result.
                if (device.Typ == MirevelDeviceTyp.RZE_ZP_1)
                {
                    WindowMessageBox.ShowWarning(Application.Current.FindResource("sectionCannotAdd").ToString() + ", " + Application.Current.FindResource("partNoAddWithRze").ToString());
                    return false;
                }

                // СПИ_Р1 children are skipped entirely and use neither a partition nor an address.
                if (device.Typ != MirevelDeviceTyp.СПИ_Р1)
                {
                    if (device.Razdel < 0 || device.Razdel >= 16)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("sectionCannotAdd").ToString() + ", " + Application.Current.FindResource("partNoAddOutOfRange").ToString());
                        return false;
                    }

                    // Several children may share a partition, and it is counted only once. A child
                    // in partition 0 uses nothing, since that slot is already marked.
                    if (!razdelUsed[device.Razdel])
                    {
                        razdelUsed[device.Razdel] = true;
                        cntRazdelLeft--;
                    }

                    if (device.Addr < 1 || device.Addr >= 17)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("sectionCannotAdd").ToString() + ", " + Application.Current.FindResource("partNoAddAddrOutOf").ToString());
                        return false;
                    }

                    // Two counted children on the same address are treated as a broken
                    // configuration and reported as an error, not a warning.
                    if (rcdUsed[device.Addr])
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("sectionCannotAdd").ToString() + ", " + Application.Current.FindResource("partNoAddAddrRepeat").ToString());
                        return false;
                    }

                    rcdUsed[device.Addr] = true;
                    cntAdrLeft--;
                }
            }

            // The partition count starts at 15 and drops once per distinct partition from 1 to 15.
            // All 15 in use leaves 0 and refuses.
            if (cntRazdelLeft <= 0)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("sectionCannotAdd").ToString() + ", " + Application.Current.FindResource("partNoAddAllBusy").ToString());
                return false;
            }

            if (cntAdrLeft <= 0)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("sectionCannotAdd").ToString() + ", " + Application.Current.FindResource("partNoAddAllAdrBusy").ToString());
                return false;
            }

            // A positive count guarantees a free slot between 1 and 15, so the lowest free
            // partition is found.
            for (int ii = 0; ii < 16; ii++)
            {
                if (!razdelUsed[ii])
                {
                    razdel = ii;
                    break;
                }
            }

            // Likewise the lowest free address from 1 to 16. For example, children at (partition
            // 1, address 1), (1, 2) and (3, 4) yield partition 2 and address 3.
            for (int ii = 0; ii < 17; ii++)
            {
                if (!rcdUsed[ii])
                {
                    addr = ii;
                    break;
                }
            }

            return true;
        }
        #endregion Public methods
    }
}
