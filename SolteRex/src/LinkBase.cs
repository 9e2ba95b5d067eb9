using System;
using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
/// <summary>
/// Канал связи с прибором по универсальному протоколу MIREVEL SerialCommand. Кадр один и тот же
/// для COM-порта, TCP и USB HID; наследники только передают байты (OnOpen, OnClose, OnSend, OnReceive).
/// Кадр: 0x7E, длина (2 байта LE, от подпакета до конца данных), подпакет, данные, CRC-16 CCITT
/// (полином 0x1021, начальное 0xFFFF; 2 байта LE) по длине, подпакету и данным.
/// Данные командного подпакета в запросе: адрес RS-485, младший байт номера команды, данные команды;
/// в ответе: адрес, команда, результат (0 - выполнена, иначе MsrvCommandResult), данные ответа.
/// </summary>
public abstract class LinkBase : ModuleBase
{
	public const byte FRAME_START = 0x7E;
	const int TIMEOUT_DEFAULT = 3000; // мс на ответ прибора

	/// <summary>
	/// Имя канала: COM-порт, путь устройства HID, адрес:порт TCP.
	/// </summary>
	public string LinkName { get; protected set; }

	public bool IsOpen { get; private set; }

	protected LinkBase(ModuleTyp typ, string name) : base(typ, name)
	{
		LinkName = name;
	}

	public bool Open()
	{
		if (IsOpen) return true;
		try
		{
			IsOpen = OnOpen();
		}
		catch (Exception ex)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " + ex.GetBaseException().Message);
		}
		return IsOpen;
	}

	public void Close()
	{
		if (!IsOpen) return;
		IsOpen = false;
		try
		{
			OnClose();
		}
		catch (Exception ex)
		{
			trace_ERROR(LinkName + ": " + ex.Message);
		}
	}

	protected virtual bool OnOpen()
	{
		return true;
	}
	protected virtual bool OnClose()
	{
		return true;
	}
	protected virtual bool OnSend(byte[] buffer)
	{
		return true;
	}
	/// <summary>
	/// Принять до count байт, ожидая не дольше timeoutMs; 0 - за это время ничего не пришло.
	/// </summary>
	protected virtual int OnReceive(byte[] buffer, int offset, int count, int timeoutMs)
	{
		return 0;
	}

	/// <summary>
	/// Байты мимо кадра (XMODEM): передать как есть / принять до count байт за timeoutMs (0 - ничего).
	/// </summary>
	public bool SendRaw(byte[] buffer)
	{
		return OnSend(buffer);
	}
	public int ReceiveRaw(byte[] buffer, int offset, int count, int timeoutMs)
	{
		return OnReceive(buffer, offset, count, timeoutMs);
	}

	protected string ProtoErrToStr(ProtoError e)
	{
		if (e == ProtoError.WrongParam) return "ошибка протокола: ответ не на ту команду";
		return "ошибка протокола " + e.ToString();
	}

	/// <summary>
	/// Послать подпакет и дождаться ответа. Для командного подпакета возвращает [адрес, команда, результат, данные]
	/// только при результате 0; иначе null и LastError.
	/// </summary>
	public virtual byte[] SendPacketGetAnswer(MsrvSubpacket subPacket, byte cmdAdr, int cmdNumber,
		byte[] cmdData, int timeoutMsOverride = 0)
	{
		if (!IsOpen)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": канал связи не открыт");
			return null;
		}

		List<byte> bts = new List<byte>();
		bts.Add((byte)subPacket);
		if (subPacket == MsrvSubpacket.Command)
		{
			bts.Add(cmdAdr);
			bts.Add((byte)cmdNumber);
		}
		if (cmdData != null) bts.AddRange(cmdData);

		byte[] ans;
		try
		{
			if (!OnSend(FrameBuild(bts.ToArray())))
			{
				LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": ошибка передачи");
				return null;
			}
			ans = FrameReceive(timeoutMsOverride > 0 ? timeoutMsOverride : TIMEOUT_DEFAULT);
		}
		catch (Exception ex)
		{
			// Порт пропал или соединение разорвано: канал закрывается, следующее подключение откроет его заново.
			LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " + ex.Message);
			Close();
			return null;
		}
		if (ans == null) return null;

		if (ans[0] != (byte)subPacket)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				"субпакет сменился " + subPacket.ToString() + "->" + ans[0].ToString());
			return null;
		}
		ans = ans.AsSpan(1).ToArray();
		if (subPacket != MsrvSubpacket.Command) return ans;

		if (ans.Length < 3)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета " + ans.Length.ToStringEx());
			return null;
		}
		if (ans[0] != cmdAdr || ans[1] != (byte)cmdNumber)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, ProtoErrToStr(ProtoError.WrongParam));
			return null;
		}
		if (ans[2] != 0)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				Application.Current.FindResource("fromDevice").ToString() + " " + MsrvCommand.GetText((MsrvCommandResult)ans[2]));
			return null;
		}
		return ans;
	}

	static byte[] FrameBuild(byte[] body)
	{
		var bl = new ByteList();
		bl.AddByte8(FRAME_START);
		bl.AddByte16((ushort)body.Length);
		bl.AddBuffer(body);
		byte[] frame = bl.Buffer;
		bl.AddByte16(Crc16(frame, 1, frame.Length - 1));
		return bl.Buffer;
	}

	/// <summary>
	/// Ждёт начало кадра (прочие байты пропускаются), читает кадр и проверяет CRC; возвращает подпакет и данные.
	/// </summary>
	byte[] FrameReceive(int timeoutMs)
	{
		DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
		byte[] head = new byte[3];
		do
		{
			if (!ReceiveExact(head, 0, 1, deadline)) return null;
		}
		while (head[0] != FRAME_START);
		if (!ReceiveExact(head, 1, 2, deadline)) return null;

		int len = head[1] | (head[2] << 8);
		byte[] rest = new byte[len + 2];
		if (!ReceiveExact(rest, 0, rest.Length, deadline)) return null;

		byte[] crcPart = new byte[2 + len];
		Array.Copy(head, 1, crcPart, 0, 2);
		Array.Copy(rest, 0, crcPart, 2, len);
		ushort crc = (ushort)(rest[len] | (rest[len + 1] << 8));
		if (crc != Crc16(crcPart, 0, crcPart.Length))
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка контрольной суммы принятого пакета");
			return null;
		}
		if (len < 1)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета " + len.ToStringEx());
			return null;
		}
		return crcPart.AsSpan(2).ToArray();
	}

	bool ReceiveExact(byte[] buffer, int offset, int count, DateTime deadline)
	{
		while (count > 0)
		{
			int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
			int n = left > 0 ? OnReceive(buffer, offset, count, left) : 0;
			if (n <= 0)
			{
				LastError = new ModuleError(ModuleErrorCode.Exception, Application.Current.FindResource("timeOut").ToString());
				return false;
			}
			offset += n;
			count -= n;
		}
		return true;
	}

	/// <summary>
	/// CRC-16 с полиномом 0x1021: начальное 0xFFFF - CCITT кадра, 0 - XMODEM.
	/// </summary>
	internal static ushort Crc16(byte[] data, int offset, int count, ushort init = 0xFFFF)
	{
		ushort crc = init;
		for (int i = offset; i < offset + count; i++)
		{
			crc ^= (ushort)(data[i] << 8);
			for (int b = 0; b < 8; b++)
				crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
		}
		return crc;
	}
}
}
