using System;
using System.IO;

namespace SolteRex
{
/// <summary>
/// Канал через сервер ПЦН: кадр команды (кадр LinkBase) уходит серверу запросом IoCtrl IOCTRL_DEVICE_COMMAND
/// (данные - серийный номер прибора, 4 байта LE; дополнительные данные - кадр), сервер передаёт его прибору
/// и возвращает кадр ответа. Сеанс с сервером (ProtoMscLib и клиент) открывает MirevelDeviceManagerPcn.
/// </summary>
public class LinkPcn : LinkBase
{
	public const int IOCTRL_DEVICE_COMMAND = 301;

	readonly ProtoMscLib _lib;
	readonly int _client;
	byte[] _answer = new byte[0];
	int _answerPos;

	/// <summary>
	/// Серийный номер прибора, которому сервер передаёт команды (MirevelDeviceConnect.PcnApplySameTypSerial).
	/// </summary>
	public uint DestinationSerial { get; set; }

	public LinkPcn(ProtoMscLib lib, int client, string name) : base(ModuleTyp.LinkPcn, name)
	{
		_lib = lib;
		_client = client;
	}

	protected override bool OnOpen()
	{
		if (!_lib.IsOpened)
			LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " + _lib.LastError.Message);
		return _lib.IsOpened;
	}

	/// <summary>
	/// Кадр уходит прибору через сервер; ответ сервера - кадр прибора, его читает OnReceive.
	/// Отказ сервера (прибор не найден, не на связи) - исключение с текстом сервера.
	/// </summary>
	protected override bool OnSend(byte[] buffer)
	{
		byte[] answer = buffer;
		if (!_lib.MscIoCtrl(_client, IOCTRL_DEVICE_COMMAND, BitConverter.GetBytes(DestinationSerial), ref answer))
			throw new IOException(_lib.LastError.Message);
		_answer = answer;
		_answerPos = 0;
		return true;
	}

	protected override int OnReceive(byte[] buffer, int offset, int count, int timeoutMs)
	{
		int n = Math.Min(count, _answer.Length - _answerPos);
		Array.Copy(_answer, _answerPos, buffer, offset, n);
		_answerPos += n;
		return n;
	}
}
}
