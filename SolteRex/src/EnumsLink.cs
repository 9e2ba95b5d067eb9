namespace SolteRex
{
	/// <summary>
	/// Канал связи с прибором. Настройки хранят канал текстом EnumText, модель сравнивает его
	/// с этими же текстами, поэтому тексты менять нельзя. Имена, записанные в разных местах
	/// по-разному (Tcp, tcpip, TCP_IP...), означают один канал и имеют одно значение.
	/// </summary>
	public enum DeviceConnectTyp
	{
		[EnumText("Нет соединения")]
		None,
		[EnumText("Соединение через USB-кабель")]
		USB,
		COM = USB,
		[EnumText("Соединение через RS-232 адаптер")]
		RS232,
		Rs232 = RS232,
		[EnumText("Соединение через DATA-канал")]
		GPRS,
		Gprs = GPRS,
		GSM = GPRS,
		DATA = GPRS,
		[EnumText("Соединение через TCP/IP сервера")]
		TCP,
		Tcp = TCP,
		tcpip = TCP,
		TCP_IP = TCP,
		[EnumText("Соединение через Ethernet-канал")]
		GPRSINCOMING,
		[EnumText("Соединение через ASCSMOS")]
		DRASAREN,
		TypeDrasaren = DRASAREN,
		[EnumText("Соединение через ПЦН")]
		PCN,
		Pcn = PCN,
		TypePCN = PCN,
		PcnSocket = PCN,
		[EnumText("Соединение через второй ПЦН")]
		PCN2,
		[EnumText("Постоянное соединение")]
		Permanent,
		[EnumText("Соединение через SLink USB-адаптер")]
		SlinkUsb,
		[EnumText("Соединение через USB комбо-конфигуратор")]
		UsbCombo,
		[EnumText("Соединение через RS-485")]
		Rs485Ext
	}

	public enum UsbAuthType
	{
		No,
		Unencrypted
	}

	/// <summary>
	/// Подпакет обмена с прибором: Command несёт адрес и номер команды перед данными.
	/// </summary>
	public enum MsrvSubpacket
	{
		Command
	}

	/// <summary>
	/// Номер команды чтения/записи блока; NULL - у блока нет такой команды.
	/// </summary>
	public enum MsrvCommandCode
	{
		NULL
	}

	/// <summary>
	/// Байт результата в ответе прибора на команду; 0 - успех. Коды ответа ППК совпадают
	/// с CommandResultType, где 30 - "Ошибка выполнения".
	/// </summary>
	public enum MsrvCommandResult : byte
	{
		RESULT_ERROR = 30
	}

	public enum ProtoError
	{
		WrongParam
	}

	public enum Endianess
	{
		Little
	}

	public enum TimeStampFormat
	{
		DateTimeShort
	}
}
