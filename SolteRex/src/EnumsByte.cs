/*
 * Defines the result codes for commands sent to the device and the modem network-priority options,
 * each value carrying display text through an EnumText attribute. CommandResultType is grouped by
 * numeric range: device reply codes, then 0xFF, host-side send and queue failures from 0x100,
 * certificate-generation failures from 0x113, and firmware and loader replies from 0x3E2.
 * ProtoDrasaren.ErrorFromDrasaren turns an integer code into text by checking whether it is
 * defined here and then reading the attribute. EnumTPriModem lists preferred network orders,
 * mostly with implicit sequential values.
 */
namespace SolteRex
{
	/// <summary>
	/// Possible result when trying to connect to ASCS by using MIREVEL-APi library
	/// </summary>
	public enum CommandResultType
	{
		/// <summary>
		/// Values from -1 up to 42 carry the device's own result codes; ErrorFromDrasaren looks them
		/// up by number through Enum.IsDefined, so a value must not be reused for another meaning.
		/// </summary>
		[EnumText("Команда не выполнена, неизвестная ошибка")]
		Unk = -1,
		/// <summary>
		/// Ok = 0 is the only success value in the device range; ProtoDrasaren compares the results
		/// of SendAcceptCommand and SendConfgCommand against 0 and treats any other value as an
		/// error.
		/// </summary>
		[EnumText("Команда выполнена")]
		Ok = 0,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестная команда")]
		CmdUnknow = 1,
		[EnumText("Команда не выполнена, ответ ППК: Интерфейсное устройство не отвечает")]
		DevNoAnswer = 2,
		[EnumText("Команда не выполнена, ответ ППК: Интерфейсное устройство не записано в конфигурации")]
		DevNotPresent = 3,
		[EnumText("Команда не выполнена, ответ ППК: Реле не записано в конфигурации")]
		ReleNotPresent = 4,
		[EnumText("Команда не выполнена, ответ ППК: Номер реле вне допустимого диапазона")]
		ReleWrongNum = 5,
		[EnumText("Команда не выполнена, ответ ППК: Реле не сконфирурировано для удаленного управления")]
		ReleNotRemote = 6,
		/// <summary>
		/// CmdExecute means the device is still running the command, yet its text reports failure
		/// like the other codes.
		/// </summary>
		[EnumText("Команда не выполнена, ответ ППК: Команда выполняется")]
		CmdExecute = 7,
		[EnumText("Команда не выполнена, ответ ППК: Раздел не существует")]
		RazdelNotPresent = 8,
		[EnumText("Команда не выполнена, ответ ППК: Прибор не в режиме диагностики")]
		NotDiagnostic = 9,
		[EnumText("Команда не выполнена, ответ ППК: Данных в команде больше, чем требуется")]
		DataLarger = 10,
		[EnumText("Команда не выполнена, ответ ППК: Данных в команде меньше, чем требуется")]
		DataSmaller = 11,
		[EnumText("Команда не выполнена, ответ ППК: Неверный формат данных")]
		DataWrong = 12,
		[EnumText("Команда не выполнена, ответ ППК: Насос уже включен")]
		PumpAlreadyOn = 13,
		[EnumText("Команда не выполнена, ответ ППК: Насос уже выключен")]
		PumpAlreadyOff = 14,
		[EnumText("Команда не выполнена, ответ ППК: Отстутствует фаза")]
		PhaseNotPresent = 15,
		[EnumText("Команда не выполнена, ответ ППК: Отстутствует давление")]
		PressureNotPresent = 16,
		[EnumText("Команда не выполнена, ответ ППК: Команда не поддерживается")]
		NotSupport = 17,
		[EnumText("Команда не выполнена, ответ ППК: Вышла из строя микросхема флэш памяти (ошибка адреса)")]
		DestAdrWrong = 18,
		[EnumText("Команда не выполнена, ответ ППК: Невозможно открыть канал")]
		ChannelOpen = 19,
		[EnumText("Команда не выполнена, ответ ППК: Невозможно закрыть канал")] 
		ChannelClose = 20,
		[EnumText("Команда не выполнена, ответ ППК: Невозможно передать данные в канал")]
		ChannelSend = 21,
		[EnumText("Команда не выполнена, ответ ППК: Ошибка инициализации сети")]
		NetworkInit = 22,
		[EnumText("Команда не выполнена, ответ ППК: Отсутствует интерфейс")]
		InterfaceNotPresent = 23,
		[EnumText("Команда не выполнена, ответ ППК: Неверный идентификатор интерфейса")]
		InterfaceIdWrong = 24,
		[EnumText("Команда не выполнена, ответ ППК: Операция не поддерживается")]
		OperationNotSupport = 25,
		[EnumText("Команда не выполнена, ответ ППК: Нехватка динамической памяти")]
		HeapEof = 26,
		[EnumText("Команда не выполнена, ответ ППК: Неверный идентификатор банка")]
		BankTypWrong = 27,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестный параметр")]
		UnknowParam = 28,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестный режим энергопотребления")]
		UnknowPowerNode = 29,
		[EnumText("Команда не выполнена, ответ ППК: Ошибка выполнения")]
		Error = 30,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестная конфигурация")]
		UnknowConfig = 31,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестная операция диагностики")]
		UnknowDiagOperation = 32,
		[EnumText("Команда не выполнена, ответ ППК: Неподдерживаемый тип памяти")] 
		TypMemNotSupport = 33,
		[EnumText("Команда не выполнена, ответ ППК: Неверный идентификатор")]
		IdWrong = 34,
		[EnumText("Команда не выполнена, ответ ППК: Устройство занято")]
		DevBusy = 35,
		/// <summary>
		/// DevNoAnswerBoot (36) is a separate value from DevNoAnswer (2), although both texts say
		/// the device does not answer.
		/// </summary>
		[EnumText("Команда не выполнена, ответ ППК: Устройство не отвечает")]
		DevNoAnswerBoot = 36,
		[EnumText("Команда не выполнена, ответ ППК: Устройство уже существует")]
		DevBaseExist = 37,
		[EnumText("Команда не выполнена, ответ ППК: Нет места в конфигурации для добавления устройства")]
		DevBaseOverflow = 38,
		[EnumText("Команда не выполнена, ответ ППК: Устройство отсутствует в конфигурации")]
		DevBaseAbsent = 39,
		[EnumText("Команда не выполнена, ответ ППК: Отсутствует модуль")]
		SlotAbsent = 40,
		[EnumText("Команда не выполнена, ответ ППК: Требуется перезагрузка устройства")]
		DevReqRestart = 41,
		[EnumText("Команда не выполнена, ответ ППК: Обнаружены изменения, выполните чтение и редактируйте")]
		ErrHash = 42,

		/// <summary>
		/// Unknow = 0xFF (255) is distinct from Unk = -1; both are defined, so either code passes
		/// Enum.IsDefined and gets its own text.
		/// </summary>
		[EnumText("Неизвестная ошибка")]
		Unknow = 0xFF,
		/// <summary>
		/// Values from 0x100 (256) upward lie outside a single byte. Their texts describe failures
		/// on this side of the link, such as sending, timeouts, a dropped connection, queues and
		/// JSON conversion, rather than a device reply, so they do not carry the device-reply
		/// prefix.
		/// </summary>
		[EnumText("Команда не выполнена, ошибка отправки")]
		SendingError = 0x100,
		[EnumText("Команда не выполнена, время ожидания ответа истекло")]
		AckTimeOut = 0x101,
		[EnumText("Команда не выполнена, связь прервана")]
		ConnClosed = 0x102,
		[EnumText("Команда не выполнена, превышено количество данных")]
		BufferSizeExceeded = 0x103,
		[EnumText("Команда не выполнена, ошибка длины данных")]
		BufferLengthWrong = 0x104,
		[EnumText("Команда не выполнена, нет связи")]
		ClientNotFound = 0x105,
		[EnumText("Команда не выполнена, не поддерживается")]
		CmdUnsupported = 0x106,
		/// <summary>
		/// Text says the device identifier must be an integer, matching the uint DestinationSerial
		/// that ProtoDrasaren holds.
		/// </summary>
		[EnumText("Команда не выполнена, идентификатор устройства должен быть целым числом")]
		FailedToConvDeviceIdToUint = 0x107,
		[EnumText("Команда не выполнена, очередь входящих команд переполнена")]
		CmdQueueOverflow = 0x108,
		/// <summary>
		/// Separate from CmdQueueOverflow: here the queue already holds a command with the same Id,
		/// rather than being full.
		/// </summary>
		[EnumText("Команда не выполнена, очередь входящих команд уже содержит команду с таким Id")]
		CmdQueueSameId = 0x109,
		[EnumText("Команда не выполнена, указанное значение параметра уже установлено в устройстве")]
		CmdAlreadyDone = 0x10A,
		[EnumText("Команда не выполнена, исходные данные не прочитаны")]
		CmdDataNotRead = 0x10B,
		[EnumText("Команда не выполнена, ошибка преобразования JSON")]
		CmdErrorJsonConvert = 0x10C,
		[EnumText("Команда не выполнена, значение параметра вышло из допустимого диапазона")]
		CmdErrorOutOfLimits = 0x10D,
		[EnumText("Команда не выполнена, исключение")]
		CmdException = 0x10E,
		[EnumText("Команда не выполнена, не найден обработчик")]
		CmdHandlerNotFound = 0x10F,
		[EnumText("Команда не выполнена, ошибка входного параметра")]
		CmdErrorParam = 0x110,
		[EnumText("Команда не выполнена, время ожидания отправки истекло")]
		AckTimeOutSend = 0x111,
		[EnumText("Команда не выполнена, исключение во время ожидания")]
		ExceptionTimeOut = 0x112,

		/// <summary>
		/// 0x113 to 0x117 (275 to 279) cover creating the Primary certificate, including the case
		/// where generation succeeded but delivery to the device failed.
		/// </summary>
		[EnumText("Ошибка создания Primary сертификата. Такая команда уже выполняется")]
		FailCommandRepeat = 0x113,
		[EnumText("Ошибка создания Primary сертификата. Неизвестная ошибка")]
		FailUnknownError = 0x114,
		[EnumText("Ошибка создания Primary сертификата. Не удалось сгенерировать ключ")]
		FailedToGenerate = 0x115,
		[EnumText("сертификат успешно сгенерирован, но доставка на ППК не удалась")]
		FailNoDelivery = 0x116,
		[EnumText("ошибка, нет связи с ППК")]
		FailNoConnection = 0x117,
		/// <summary>
		/// 0x118 (280) returns to general command failures after the certificate block, for a
		/// command that carries no data.
		/// </summary>
		[EnumText("Команда не выполнена, нет данных в команде")]
		CmdDataNotFound = 0x118,

		/// <summary>
		/// 0x3E2 to 0x3E7 (994 to 999) cover firmware updating. FailedCheckFirmwareUpdate and
		/// FailedLoadFirmware share the same text, so the text alone cannot tell them apart.
		/// </summary>
		[EnumText("Команда не выполнена, не удалось загрузить прошивку")]
		FailedCheckFirmwareUpdate = 0x3E2,
		[EnumText("Команда не выполнена, не удалось загрузить прошивку")]
		FailedLoadFirmware = 0x3E3,
		[EnumText("Команда не выполнена, обновление прошивки отменено")]
		FirmwareUpdateReset = 0x3E4,
		[EnumText("Команда не выполнена, обновление прошивки не запущено")]
		FirmwareUpdateNotInProgress = 0x3E5,
		[EnumText("Команда не выполнена, обновление прошивки уже идет")]
		FirmwareUpdateInProgress = 0x3E6,
		[EnumText("Команда не выполнена, ошибка открытия файла")]
		ErrOpenFile = 0x3E7,

		/// <summary>
		/// 0x3E8 (1000) through 0x3F7 (1015) hold replies about loading a firmware image, such as
		/// type mismatches, checksums, SBIN headers and sizes, and the bootloader.
		/// </summary>
		[EnumText("Команда не выполнена, неверный формат ответа")]
		WrongFormat = 0x3E8,
		[EnumText("Команда не выполнена, ответ ППК: Тип прибора не совпадает")]
		DeviceWrong = 0x3E9,
		[EnumText("Команда не выполнена, ответ ППК: Тип базы не совпадает")]
		BaseWrong = 0x3EA,
		[EnumText("Команда не выполнена, ответ ППК: Контрольная сумма неверна")]
		CrcError = 0x3EB,
		[EnumText("Команда не выполнена, ответ ППК: Контрольная сумма неверна, EEPROM")]
		CrcErrorEeprom = 0x3EC,
		[EnumText("Команда не выполнена, ответ ППК: Ошибка записи в память")]
		WriteError = 0x3ED,
		/// <summary>
		/// Busy (0x3EE) has the same text as DevBusy (35) but a different number, so code that
		/// compares values must check both.
		/// </summary>
		[EnumText("Команда не выполнена, ответ ППК: Устройство занято")]
		Busy = 0x3EE,
		[EnumText("Команда не выполнена, ответ ППК: Неожидаемый пакет")] 
		UnexpectPacket = 0x3EF,
		/// <summary>
		/// LoadSuccess describes a successful load, but its value is nonzero, so any caller that
		/// tests a result against 0 handles it on the error path.
		/// </summary>
		[EnumText("Команда не выполнена, ответ ППК: Загрузка ПО выполнена успешно")]
		LoadSuccess = 0x3F0,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестный SBIN")]
		UnknowSbin = 0x3F1,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестный тип адреса получателя")]
		UnknowTypAddr = 0x3F2,
		[EnumText("Команда не выполнена, ответ ППК: Неизвестный адрес получателя SBIN")]
		UnknowAddr = 0x3F3,
		[EnumText("Команда не выполнена, ответ ППК: Не был получен header-пакет")]
		HeaderNotReceived = 0x3F4,
		[EnumText("Команда не выполнена, ответ ППК: Неверный размер SBIN")]
		SbinWrongSize = 0x3F5,
		/// <summary>
		/// BootResSbinDone reports that the SBIN image was written and that the device will switch
		/// to its bootloader after a delay given in the text.
		/// </summary>
		[EnumText("Команда не выполнена, ответ ППК: SBIN записан, переход в bootloader через 15 сек")]
		BootResSbinDone = 0x3F6,
		[EnumText("Команда не выполнена, ответ ППК: Ревизия процессора не совпадает")]
		ProcRevWrong = 0x3F7,
	}

	/// <summary>
	/// Modem network type priority
	/// </summary>
	public enum EnumTPriModem
	{
		/// <summary>
		/// Only TPriAUTO and TPriUNKNOWN have explicit values; the rest count up from 1 in
		/// declaration order, so TPri4G is 3 and TPri23G is 11. Inserting or reordering a member
		/// shifts every later value.
		/// </summary>
		[EnumText("Auto")]
		TPriAUTO = 0,
		[EnumText("2G")]
		TPri2G,
		[EnumText("3G")]
		TPri3G,
		[EnumText("4G")]
		TPri4G,
		/// <summary>
		/// TPri234G (4) is the first multi-network order; its text lists the networks in order of
		/// preference.
		/// </summary>
		[EnumText("2G-3G-4G")]
		TPri234G,
		[EnumText("3G-2G-4G")]
		TPri324G,
		[EnumText("4G-3G")]
		TPri43G,
		[EnumText("4G-2G")]
		TPri42G,
		[EnumText("3G-4G")]
		TPri34G,
		[EnumText("3G-2G ")]
		TPri32G,
		[EnumText("2G-4G")]
		TPri24G,
		[EnumText("2G-3G ")]
		TPri23G,
		/// <summary>
		/// TPriUNKNOWN is fixed at 0xFF (255), well past the sequential 0 to 11, so it stays stable
		/// if options are added.
		/// </summary>
		[EnumText("Unknown")]
		TPriUNKNOWN = 0xFF
	}
}
