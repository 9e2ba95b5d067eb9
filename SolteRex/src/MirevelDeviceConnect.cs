using System;
using System.Threading;
using System.Windows;

namespace SolteRex
{
/// <summary>
/// Подключение к прибору через один из каналов (COM-порт, USB HID, GPRS модем, TCP, ASCSMOS):
/// вход по паролю связи, проверка типа и серийного номера по блоку версии, чтение и запись блоков конфигурации.
/// </summary>
public partial class MirevelDeviceConnect : ModuleBase
{
	/// <summary>
	/// Версия подключенного прибора: тип, серийный номер и строка для журнала.
	/// </summary>
	public class DeviceVersion
	{
		public MirevelDeviceTyp Typ { get; }
		public uint Serial { get; }
		public string Title { get; }

		public DeviceVersion(MirevelDeviceTyp typ, uint serial, string title)
		{
			Typ = typ;
			Serial = serial;
			Title = title;
		}
	}

	// Команды канала (не блоки конфигурации); уходит младший байт, как у блоков.
	const int CMD_LINK_PASS = 0x01; // вход в сеанс: данные - пароль связи
	const int CMD_FACTORY = 0x02;   // сброс прибора на заводские установки

	readonly LinkBase _channel;
	MirevelDeviceTyp _typ;  // ожидаемый тип прибора
	uint _serial;           // ожидаемый серийный номер (0 - любой)

	public LinkBase Channel { get { return _channel; } }
	public DeviceConnectTyp ConnectTyp { get; }
	public string LinkPass { get; set; }
	public bool IsConnected { get; private set; }
	public DeviceVersion Version { get; private set; }

	/// <summary>
	/// Захват соединения одним окном (Monitor); IsLocked - захвачено и должно быть отпущено.
	/// </summary>
	public object Lock { get; } = new object();
	public bool IsLocked { get; set; }

	/// <summary>
	/// RS-232 адаптер или виртуальный COM-порт USB.
	/// </summary>
	public MirevelDeviceConnect(string port, int baudrate, string linkPass, MirevelDeviceTyp typ, uint serial)
		: this(DeviceConnectTyp.RS232, new LinkSerial(port, baudrate), linkPass, typ, serial)
	{
	}

	/// <summary>
	/// USB HID (путь устройства из Hardware.GetListMirevelUsb).
	/// </summary>
	public MirevelDeviceConnect(string devicePath, string linkPass, MirevelDeviceTyp typ, uint serial)
		: this(DeviceConnectTyp.USB, new LinkHid(devicePath), linkPass, typ, serial)
	{
	}

	/// <summary>
	/// GPRS (DATA) модем: дозвон по номеру telNum после строки инициализации.
	/// </summary>
	public MirevelDeviceConnect(string modemPort, int baudrate, string telNum, string modemInitString,
		string linkPass, MirevelDeviceTyp typ, uint serial)
		: this(DeviceConnectTyp.GPRS, new LinkModem(modemPort, baudrate, telNum, modemInitString), linkPass, typ, serial)
	{
	}

	/// <summary>
	/// TCP/IP клиент.
	/// </summary>
	public MirevelDeviceConnect(string address, string port, string linkPass, MirevelDeviceTyp typ, uint serial)
		: this(DeviceConnectTyp.TCP, new LinkTcp(address, port.ToIntEx(10)), linkPass, typ, serial)
	{
	}

	/// <summary>
	/// ASCSMOS (Drasaren): прибор выбирается серийным номером при подключении, доступ даёт сертификат.
	/// </summary>
	public MirevelDeviceConnect(string baseAddr, string cert)
		: this(DeviceConnectTyp.DRASAREN, new ProtoDrasaren { BaseAddr = baseAddr, CertStr = cert }, "", MirevelDeviceTyp.Undefined, 0)
	{
	}

	/// <summary>
	/// COM-порт для передачи по XMODEM: без пароля, типа и серийного номера.
	/// </summary>
	public MirevelDeviceConnect(string port, int baudrate)
		: this(DeviceConnectTyp.RS232, new LinkSerial(port, baudrate), "", MirevelDeviceTyp.Undefined, 0)
	{
	}

	internal MirevelDeviceConnect(DeviceConnectTyp connectTyp, LinkBase channel, string linkPass, MirevelDeviceTyp typ, uint serial)
		: base(ModuleTyp.DeviceConnect, "DeviceConnect")
	{
		ConnectTyp = connectTyp;
		_channel = channel;
		LinkPass = linkPass;
		Version = new DeviceVersion(MirevelDeviceTyp.Undefined, 0, "");
		ApplyTypSerial(typ, serial);
	}

	void ApplyTypSerial(MirevelDeviceTyp typ, uint serial)
	{
		_typ = typ;
		_serial = serial;
		if (_channel is ProtoDrasaren drasaren) drasaren.DestinationSerial = serial;
		if (_channel is LinkPcn pcn) pcn.DestinationSerial = serial;
	}

	/// <summary>
	/// A channel text that names a channel (the text of a DeviceConnectTyp) comes back as it is;
	/// any other text, e.g. from an older settings file, gives the USB channel.
	/// </summary>
	public static string CheckChannelNamesValid(string name)
	{
		foreach (DeviceConnectTyp typ in Enum.GetValues(typeof(DeviceConnectTyp)))
		{
			if (typ != DeviceConnectTyp.None && typ.ToText() == name)
				return name;
		}
		return DeviceConnectTyp.USB.ToText();
	}

	/// <summary>
	/// Открыть канал, прочитать версию (прибор другого типа или с другим серийным номером отвергается;
	/// тип Undefined и номер 0 - любой) и войти по паролю связи (кроме ASCSMOS и ПЦН - там доступ даёт сервис или сервер).
	/// </summary>
	public bool Connect(MirevelDeviceTyp typ, uint serial, WaitHandle interrupt)
	{
		IsConnected = false;
		ApplyTypSerial(typ, serial);
		if (interrupt != null && interrupt.WaitOne(0))
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, Application.Current.FindResource("operInterrupted").ToString());
			return false;
		}
		if (!_channel.Open())
		{
			LastError = _channel.LastError;
			return false;
		}

		if (!ReadVersion())
		{
			_channel.Close();
			return false;
		}
		string connected = ", " + Application.Current.FindResource("connected").ToString() + " ";
		if (_typ != MirevelDeviceTyp.Undefined && Version.Typ != _typ)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, Application.Current.FindResource("wrongType").ToString()
				+ " - " + MirevelDevices.GetDesc(_typ) + connected + MirevelDevices.GetDesc(Version.Typ));
			_channel.Close();
			return false;
		}
		if (_serial != 0 && Version.Serial != _serial)
		{
			string sn = Application.Current.FindResource("fwVerSerial").ToString() + " ";
			LastError = new ModuleError(ModuleErrorCode.Exception, Application.Current.FindResource("deviceNotConnected").ToString()
				+ " - " + sn + _serial.ToStringEx() + connected + sn + Version.Serial.ToStringEx());
			_channel.Close();
			return false;
		}

		if (ConnectTyp != DeviceConnectTyp.DRASAREN && ConnectTyp != DeviceConnectTyp.PCN
			&& _channel.SendPacketGetAnswer(MsrvSubpacket.Command, 0, CMD_LINK_PASS, Conv.DeviceEncoding.GetBytes(LinkPass ?? "")) == null)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				Application.Current.FindResource("communicationPassword").ToString() + ": " + _channel.LastError.Message);
			_channel.Close();
			return false;
		}

		IsConnected = true;
		return true;
	}

	/// <summary>
	/// Закрыть сеанс; keepChannel - оставить канал открытым (модем на линии).
	/// </summary>
	public void Disconnect(bool keepChannel)
	{
		IsConnected = false;
		if (!keepChannel) _channel.Close();
	}

	/// <summary>
	/// После ошибки обмена: если канал закрыт или прибор не отвечает на запрос версии - отключиться,
	/// чтобы следующая попытка подключилась заново.
	/// </summary>
	public void DisconnectIfNotResponding()
	{
		if (!IsConnected) return;
		ModuleError err = LastError;
		if (!_channel.IsOpen || !ReadVersion()) Disconnect(false);
		LastError = err;
	}

	/// <summary>
	/// Запомнить тип и серийный номер прибора, к которому теперь относится соединение ПЦН.
	/// </summary>
	public void PcnApplySameTypSerial(MirevelDeviceTyp typ, uint serial)
	{
		ApplyTypSerial(typ, serial);
	}

	/// <summary>
	/// Ожидаемые тип и серийный номер - из последнего прочитанного блока версии.
	/// </summary>
	public void UpdateExpectedTypSerialFromVersion()
	{
		ApplyTypSerial(Version.Typ, Version.Serial);
	}

	/// <summary>
	/// Прочитать версию без входа по паролю связи (прибор отдаёт её всем).
	/// </summary>
	public bool UnencryptedVersion()
	{
		return Unencrypted(ReadVersion);
	}

	/// <summary>
	/// Сбросить прибор на заводские установки без входа по паролю связи (только при прямом подключении USB).
	/// </summary>
	public bool UnencryptedFactory()
	{
		return Unencrypted(() => Exchange(0, CMD_FACTORY, null, 0) != null);
	}

	bool Unencrypted(Func<bool> action)
	{
		if (!_channel.Open())
		{
			LastError = _channel.LastError;
			return false;
		}
		bool ok = action();
		if (!IsConnected) _channel.Close();
		return ok;
	}

	bool ReadVersion()
	{
		DeviceBlockBase block = new DeviceBlockVersion();
		if (!ReadConfig(0, ref block)) return false;
		var ver = (DeviceBlockVersion)block;
		Version = new DeviceVersion(ver.DeviceTyp, ver.Serial, MirevelDevices.GetDesc(ver.DeviceTyp) + " v" + ver.ToString()
			+ " " + Application.Current.FindResource("fwVerSerial").ToString() + " " + ver.Serial.ToStringEx() + " (" + _channel.LinkName + ")");
		return true;
	}

	// Данные ответа (после адреса, команды и результата); null - ошибка в LastError.
	byte[] Exchange(int adr, int cmd, byte[] data, int timeoutMs)
	{
		byte[] ans = _channel.SendPacketGetAnswer(MsrvSubpacket.Command, (byte)adr, cmd, data, timeoutMs);
		if (ans == null)
		{
			LastError = _channel.LastError;
			return null;
		}
		return ans.AsSpan(3).ToArray();
	}

	/// <summary>
	/// Прочитать блок (или его часть part из GetPartialParts, -1 - целиком) прибора с адресом RS-485 adr.
	/// Запрос несёт смещение и длину (по 2 байта LE); часть ложится в блок поверх его текущего содержимого.
	/// </summary>
	public bool ReadConfig(int adr, ref DeviceBlockBase block, int part = -1)
	{
		byte[] buffer = part < 0 ? new byte[block.Size] : block.ToBuffer();
		int offset = part < 0 ? 0 : part * block.GetPartialSize();
		int length = part < 0 ? block.Size : Math.Min(block.GetPartialSize(), buffer.Length - offset);

		var bl = new ByteList();
		bl.AddByte16((ushort)offset);
		bl.AddByte16((ushort)length);
		byte[] ans = Exchange(adr, (int)block.CmdRead, bl.Buffer, 0);
		if (ans == null) return false;

		if (part < 0)
			buffer = ans;
		else
			Array.Copy(ans, 0, buffer, offset, Math.Min(length, ans.Length));
		block.FromBuffer(buffer);
		return true;
	}

	/// <summary>
	/// Записать блок (или его часть part, -1 - целиком): смещение (2 байта LE) и байты блока.
	/// </summary>
	public bool WriteConfig(int adr, DeviceBlockBase block, int part = -1)
	{
		byte[] buffer = block.ToBuffer();
		int offset = part < 0 ? 0 : part * block.GetPartialSize();
		int length = part < 0 ? buffer.Length : Math.Min(block.GetPartialSize(), buffer.Length - offset);

		var bl = new ByteList();
		bl.AddByte16((ushort)offset);
		bl.AddBuffer(buffer.AsSpan(offset, length).ToArray());
		return Exchange(adr, (int)block.CmdWrite, bl.Buffer, 0) != null;
	}
}
}
