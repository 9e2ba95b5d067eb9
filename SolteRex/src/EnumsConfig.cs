namespace SolteRex
{
	/// <summary>
	/// Тип блока конфигурации; размер, команды и описание блока берутся по нему из DeviceBlockBaseTable.
	/// </summary>
	public enum DeviceBlockBaseTyp
	{
		Rs485,
		Outputs,
		MStat,
		Runtime,
		Serial,
		Version,
		Log,
		AnalogIn,
		ArchiveConfig,
		Zone,
		Rs485Cfg,
		Rs485Ext,
		Shls,
		Dvn2,
		ShlsMars,
		OutputsMars,
		RcdMars,
		SibCalib_0_0,
		Outputs2,
		Outputs2Remote,
		Telem,
		Dallas,
		Data,
		Dns,
		Dns2,
		DvnZe,
		DvnEx,
		ShlsRemote,
		TelemEasy,
		Mi,
		Mi2,
		Sti,
		Schedules,
		Power,
		Softwdt,
		Egts,
		Tamper,
		MiMars,
		KeysMars,
		SibTrack,
		SibTrack2,
		Users,
		Partite,
		Partite2,
		Partite3,
		Relays,
		Relays2,
		Calibr,
		Dvn,
		Pass,
		Strings,
		Dvn3,
		Dvn4,
		TranscodKeys,
		Kts,
		RelaysPanel,
		TamperMars,
		PassMars,
		Sn,
		Smku,
		Telecom,
		Eth,
		Eth2,
		Wifi,
		Presence,
		Tranzit,
		Keys2,
		TelemEx,
		Keys,
		Rcd,
		Sms,
		Voice,
		// The write/read window names the second to fourth radio blocks and the Ze block so.
		Shls2 = Dvn2,
		SibAContactPd = Dvn3,
		SibAContactL = Dvn4,
		Zes = DvnZe
	}

	/// <summary>
	/// Вид канала извещения (набор параметров на вкладке извещения). The files of the
	/// notification tab name the same channel differently (the tab, the row builder, the rows
	/// shown, the duplicate checks): those names are the same values.
	/// </summary>
	public enum StiType
	{
		None,
		TcpIp,
		TcpIpMi2,
		TcpIpMars,
		Data,
		Sms,
		Voice,
		Ethernet,
		Ethernet_Wifi,
		EthernetUsa,
		GsmEth2,
		Telecom,
		Tranzit,
		STI2NDS = None,
		LinkProperties = TcpIp,
		Tms3 = TcpIp,
		LinkProperties2 = TcpIpMi2,
		TcpIp_MinakGRpc = TcpIpMi2,
		Tms3sc = TcpIpMi2,
		MarsLinkProperties = TcpIpMars,
		Mars = TcpIpMars,
		LinkProperties_Data = Data,
		LinkProperties_Sms = Sms,
		LinkProperties_Voice = Voice,
		LinkProperties_Ethernet = Ethernet,
		LinkProperties_Ethernet2 = Ethernet_Wifi,
		Gsm = Ethernet_Wifi,
		STI_CVT_NET_STG = Ethernet_Wifi,
		LinkProperties_Ethernet4 = EthernetUsa,
		Ethernet_MinakGRpc = EthernetUsa,
		LinkProperties_Ethernet3 = GsmEth2,
		Ethernet_GRpc = GsmEth2,
		STI_CVT_NET_STG_2 = GsmEth2,
		LinkProperties_Telecom = Telecom,
		LinkProperties_TranzitServer = Tranzit
	}

	/// <summary>
	/// Модуль прошивки в журнале сервисных событий; значение - индекс его уровня в DeviceBlockLog.Mods.
	/// </summary>
	public enum MirevelBlock : byte
	{
		Local,
		Dispatcher,
		Modem,
		Ethernet,
		Wifi,
		Telecom,
		Radio,
		Telem,
		Serial,
		Modem2,
		Stats,
		Shutdown,
		Ant,
		Ard,
		Ard2,
		Rec,
		Rec2,
		Service,
		EditLevel,
		Balance,
		Reg,
		SmsRead,
		Incoming,
		Sim2,
		ReportToGis,
		SmsSync,
		Gprs,
		Transit,
		Private,
		ModemSleep,
		SmsCmd,
		Mi1,
		Mi2,
		T1,
		SMS1,
		V1,
		ETH1,
		ETH2,
		ETH3,
		ETH4,
		WIFI1,
		WIFI2,
		ExKd,
		Ds18,
		Navigate,
		VirtCmd
	}

	/// <summary>
	/// Уровень сервисного журнала модуля, по возрастанию подробности: выключен, ошибки,
	/// предупреждения, информация, отладка, всё.
	/// </summary>
	public enum MirevelDeviceLogLevel : byte
	{
		Druid,
		Low,
		Medium,
		High,
		Debug,
		Any
	}

	/// <summary>
	/// Протокол радиоканала, интерфейса или канала передачи; хранится в блоках одним байтом.
	/// Тексты показываются в списках выбора и сравниваются с выбранной строкой.
	/// Имена Proto*/ERM_* одного протокола с Livi/Leo имеют то же значение.
	/// </summary>
	public enum MirevelProto : byte
	{
		[EnumText("Нет")]
		None,
		[EnumText("LiVi")]
		Livi,
		ProtoLivi = Livi,
		ERM_LIVI_PROTO = Livi,
		[EnumText("Леонардо")]
		Leo,
		ProtoLeonardo = Leo,
		[EnumText("Поток-П")]
		PotokP,
		[EnumText("Mirevel")]
		Mirevel1,
		[EnumText("DA")]
		DA,
		[EnumText("nRF24")]
		nRF24,
		[EnumText("nRF24E")]
		nRF24E,
		[EnumText("СКП-12")]
		Skp12,
		[EnumText("СКП-13")]
		Skp13,
		[EnumText("СКП-15")]
		Skp15,
		[EnumText("Wialon")]
		Wialon,
		[EnumText("Wialon 2.0")]
		Wialon2,
		[EnumText("PLEN WEB (логин и пароль)")]
		PLEN_WEB_USER,
		[EnumText("PLEN WEB (пароль)")]
		PLEN_WEB_USER_H,
		[EnumText("Реальное время")]
		RealTime,
		[EnumText("Дискретный")]
		Discrete,
		[EnumText("Астро A251")]
		TP_ASTRO_A251,
		[EnumText("Формоза")]
		TP_FORMOZA,
		[EnumText("RS-485")]
		RS485,
		[EnumText("IP")]
		IP,
		[EnumText("Обычный")]
		Norm,
		[EnumText("Астра")]
		Astra,
		[EnumText("Астра-М")]
		AstraM,
		[EnumText("RS-422")]
		RS422,
		[EnumText("RS-232")]
		RS232,
		[EnumText("Болид")]
		Bolid,
		[EnumText("TCP")]
		Tcp,
		[EnumText("Тоновый")]
		Tone,
		[EnumText("Гранит")]
		Granit,
		[EnumText("Интерфейс RS-485")]
		ProtoRs485,
		[EnumText("Ведомый прибор")]
		ProtoMirevelSlave,
		[EnumText("Радиодетектор")]
		ProtoRadiodet,
		[EnumText("Пульт управления")]
		ProtoRcd,
		[EnumText("PSTN")]
		SP_PROTO_PSTN,
		[EnumText("Пульт")]
		SP_PROTO_PULT,
		[EnumText("Счётчик")]
		SP_PROTO_COUNT,
		[EnumText("Шлюз 2")]
		SP_PROTO_GATE2,
		[EnumText("RFID")]
		SP_PROTO_RFID,
		[EnumText("Шлюз")]
		SP_PROTO_GATE,
		[EnumText("MIRAGE")]
		SP_PROTO_MIRAGE,
		[EnumText("V.110")]
		V110,
		[EnumText("Slan")]
		Slan,
		[EnumText("Рубеж")]
		Rubezh,
		[EnumText("Риэлта")]
		Rielta,
		[EnumText("Ze")]
		Ze,
		[EnumText("Bin")]
		Bin,
		[EnumText("Pyronix")]
		Pyronix,
		[EnumText("Contact ID")]
		ContactID,
		[EnumText("Стрелец")]
		Strelec
	}

	/// <summary>
	/// Чётность порта; SP_PARITY_* - те же значения под именами из списков интерфейса.
	/// </summary>
	public enum MirevelSerialParity : byte
	{
		[EnumText("Нет")]
		None,
		[EnumText("Нечётная")]
		Odd,
		[EnumText("Чётная")]
		Even,
		[EnumText("Маркер")]
		Mark,
		[EnumText("Пробел")]
		Space,
		SP_PARITY_NONE = None,
		SP_PARITY_ODD = Odd,
		SP_PARITY_EVEN = Even,
		SP_PARITY_MARK = Mark,
		SP_PARITY_SPACE = Space
	}

	/// <summary>
	/// Стоп-биты порта; SP_STOP_BITS_* и SB_10 (один стоп-бит) - те же значения.
	/// </summary>
	public enum MirevelSerialStopbits : byte
	{
		[EnumText("1")]
		One,
		[EnumText("1.5")]
		OnePointFive,
		[EnumText("2")]
		Two,
		SP_STOP_BITS_1 = One,
		SP_STOP_BITS_15 = OnePointFive,
		SP_STOP_BITS_2 = Two,
		SB_10 = One
	}

	public enum MirevelPartitionTyp : byte
	{
		Unknow,
		Normal,
		Used,
		NotUsed
	}

	/// <summary>
	/// Модуль в слоте прибора. 0xFF - слот пуст: так его пишут AppConfig и DeviceTree.
	/// </summary>
	public enum MirevelSlot : byte
	{
		[EnumText("Модуль расширения ST-01")]
		KSTND,
		[EnumText("Модуль расширения ET-01")]
		KPS1,
		[EnumText("Модуль расширения AL-01")]
		KRS,
		[EnumText("Верхний слот")]
		Upper,
		[EnumText("Нижний слот 2")]
		Down2,
		[EnumText("Нижний слот 3")]
		Down3,
		[EnumText("Слот SD")]
		SD,
		[EnumText("Слот A")]
		SlotA,
		[EnumText("Слот B")]
		SlotB,
		[EnumText("Слот батареи")]
		Battery,
		[EnumText("Модуль УПР-1")]
		UNSLOT_UPR1,
		[EnumText("Модуль УПР-8")]
		UNSLOT_UPR8,
		[EnumText("Модуль электронных ключей")]
		UNSLOT_EKEY,
		[EnumText("Модуль Livi RZE")]
		UNSLOT_LIVI_RZE,
		[EnumText("Нотификатор")]
		Notifier,
		[EnumText("Радиомодуль Риэлта")]
		Rielta,
		[EnumText("Нет модуля")]
		None = 0xFF,
		NON = None,
		IsNull = None
	}

	/// <summary>
	/// Тактика выхода. Тексты служат и именами шаблонов реакции выхода (файлы out\*.xml),
	/// поэтому не совпадают с именами встроенных шаблонов ("Не настроена", "Тревога" и др.).
	/// </summary>
	public enum OutputTactic
	{
		[EnumText("Не определена")]
		Unknown,
		Unknow = Unknown,
		[EnumText("Отключена")]
		None,
		[EnumText("Лампа")]
		L,
		[EnumText("Динамик")]
		DL,
		[EnumText("Таймер")]
		T,
		[EnumText("Управление")]
		Management,
		[EnumText("Включено постоянно")]
		On,
		[EnumText("Управление уровнем")]
		CLevel,
		[EnumText("Ручное управление")]
		Hand,
		[EnumText("Ручное управление питанием")]
		HandPower,
		[EnumText("Ручное управление, один импульс")]
		HandOneImpulse,
		[EnumText("Быстрая")]
		Quick,
		[EnumText("Ускоренная")]
		Fast,
		[EnumText("Пользовательская")]
		UserDefined,
		[EnumText("Пользовательская реакция")]
		UserReaction,
		[EnumText("Технологическая реакция")]
		TechReaction,
		[EnumText("Неисправность прибора")]
		Fault,
		[EnumText("Сирена")]
		Siren,
		[EnumText("Блокировка постановки")]
		Arm,
		[EnumText("Управление реле")]
		Release,
		[EnumText("Пожар")]
		Fire,
		[EnumText("Неисправность ШС")]
		CLMalfunc,
		[EnumText("Неисправность связи с ПЦН")]
		PCNMalfunc,
		[EnumText("Термостат")]
		Termo,
		Termostat = Termo,
		[EnumText("Блокировка охраны")]
		LockGuard,
		[EnumText("Тревога по связи")]
		OnlineStateAlarm,
		[EnumText("Неисправность реле")]
		RelayFault,
		[EnumText("Удалённое управление")]
		Remote
	}

	public enum PanelRelayTactic
	{
		Undef,
		AutoMonostable,
		AutoBistable,
		Hand
	}

	/// <summary>
	/// Тип шлейфа. GUARD/Охранный и FIRE - те же охранный и пожарный входы под именами,
	/// которыми их пишут импорт и проверка времени входа.
	/// </summary>
	public enum MirevelShlTyp
	{
		[EnumText("Отключен")]
		Off,
		[EnumText("Охранный")]
		GuardInput,
		Охранный = GuardInput,
		GUARD = GuardInput,
		[EnumText("Пожарный")]
		FireInput,
		FIRE = FireInput,
		[EnumText("Технологический")]
		TechInput,
		[EnumText("Пожарный выход")]
		FireOut,
		[EnumText("Тревожный")]
		Emerg,
		[EnumText("Вход неисправности")]
		DefectIn,
		[EnumText("Пожарный вход")]
		FireIn,
		[EnumText("Вход БИРП")]
		Birp,
		[EnumText("Круглосуточный")]
		ALWAYS_ON,
		[EnumText("Радиодатчик Pyronix")]
		Pyronix,
		[EnumText("Радиодатчик")]
		ShlRadio
	}

	public enum MirevelShlTypDetailed
	{
		[EnumText("Охранный вход")]
		GuardInput,
		[EnumText("Радиопульт диспетчера")]
		ShlRadioDisp,
		[EnumText("Радиотерминал")]
		ShlRadioTerm,
		[EnumText("Радиометка")]
		ShlRadioMap,
		[EnumText("Радиоключ")]
		ShlRadioKey
	}

	public enum MirevelShlPolicy
	{
		Request,
		Doubling,
		Omission,
		User
	}

	/// <summary>
	/// Способ опознания пользователя на пульте: пароль (код) или ключ.
	/// </summary>
	public enum IdentTyp
	{
		Password,
		ID,
		IV,
		ISP,
		ISPS
	}

	public enum MirevelChannelModeSmku
	{
		[EnumText("Управление")]
		Management,
		[EnumText("Токовый")]
		Current,
		[EnumText("Цифровой")]
		Digital,
		[EnumText("Униполярный")]
		Unipolar,
		[EnumText("Биполярный")]
		Bipolar
	}

	public enum RadioSensorTyp
	{
		Unknow,
		Guard,
		Fire,
		Light,
		Bell,
		Terminal,
		Dispatcher,
		Map,
		Key,
		Water,
		Gas
	}

	/// <summary>
	/// Бит пользователя в масках оповещения (SMS, голос).
	/// </summary>
	public enum DeviceBlockUserFlags
	{
		[EnumText("Тревога")]
		Alarm = 1 << 0,
		[EnumText("Восстановление")]
		Restore = 1 << 1,
		[EnumText("Пожар")]
		Fire = 1 << 2,
		[EnumText("Взятие")]
		GuardOn = 1 << 3,
		[EnumText("Снятие")]
		GuardOff = 1 << 4,
		[EnumText("Питание")]
		Power = 1 << 5,
		[EnumText("Вскрытие")]
		Tamper = 1 << 6,
		[EnumText("Баланс")]
		Balance = 1 << 7,
		[EnumText("Сеть")]
		Net = 1 << 8,
		[EnumText("Саботаж")]
		Sabotage = 1 << 9,
		[EnumText("Температура")]
		Temp = 1 << 10,
		[EnumText("Сервис")]
		Service = 1 << 11,
		[EnumText("Неисправность")]
		Fault = 1 << 12
	}

	public enum MirevelDiagBlockTyp
	{
		DiagEth,
		DiagWiFi,
		Rielta,
		Rielta2,
		Rielta3,
		Rielta4,
		Rielta5_Ze,
		Tamper,
		Touch,
		Modem1,
		Modem2,
		Balance,
		Rcd,
		Shls,
		Outputs,
		Power,
		Temp,
		ExDs18,
		TelemEx
	}

	/// <summary>
	/// Состояние шлейфа или радиодатчика, как его передает прибор в диагностике (байт).
	/// </summary>
	public enum DiagShlState
	{
		[EnumText("Нет данных")]
		Unknown,
		[EnumText("Норма")]
		Norm,
		[EnumText("Тревога")]
		Alarm,
		[EnumText("Обрыв")]
		Break,
		[EnumText("Короткое замыкание")]
		Short,
		[EnumText("Неисправность")]
		Fault
	}

	public enum WialonVisibility
	{
		Unknown,
		InVisible,
		Visible
	}

	/// <summary>
	/// Действие кнопки брелока Livi, как его хранит датчик.
	/// </summary>
	public enum EAction
	{
		None,
		Arm,
		Out,
		Ala
	}

	/// <summary>
	/// Нажатие кнопки брелока Livi, как его хранит датчик.
	/// </summary>
	public enum ELiviState
	{
		None,
		ShortPress,
		LongPress,
		DoubleShortPress
	}

	/// <summary>
	/// Вид второго канала, ищемого по серийному номеру датчика.
	/// </summary>
	public enum WOrtUpr
	{
		ORT = 1	// номер канала настроек кнопок брелока; канал 0 - сам брелок
	}
}
