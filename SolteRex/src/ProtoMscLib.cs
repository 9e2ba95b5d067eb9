using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolteRex
{
/// <summary>
/// Клиентская библиотека сервера ПЦН (станции мониторинга): web-кабинет и настольная программа.
/// Один TCP-канал на библиотеку (Open), на нём клиенты сервера - сеансы пользователей (CreateClient,
/// MscConnect). Кадр в обе стороны: int32 длина остатка, int32 seq, byte op, int32 client, int32 code,
/// данные (целые little-endian). Запрос (op 1..5) ждёт ответ op 0x80 с тем же seq: code 0 - успех и
/// данные, иначе код ошибки сервера и её текст в UTF-8. Служебные события сервер шлёт сам: op 0x81,
/// seq 0, client, code события, данные.
/// Собирается и в ядре (net10.0), и в web-кабинете (.NET Framework 4.8).
/// </summary>
public class ProtoMscLib
{
	/// <summary>
	/// Ошибка последней неудачной операции: код сервера (отрицательный - ошибка канала) и текст
	/// </summary>
	public class MscError
	{
		public int Code { get; }
		public string Message { get; }
		public MscError(int code, string message) { Code = code; Message = message; }
	}

	const byte OpCreateClient = 1, OpConnect = 2, OpDisconnect = 3, OpIoCtrl = 4, OpReadEvent = 5;
	const byte OpAnswer = 0x80, OpService = 0x81;
	const int ErrChannel = -1;
	const int AnswerTimeoutMs = 15000;
	const string QueueEmpty = "QueueEmpty";

	class Frame
	{
		public int Seq, Client, Code;
		public byte Op;
		public byte[] Data;
	}

	/// <summary>
	/// Открытый канал: свой поток и ожидающие ответа запросы
	/// </summary>
	class Channel
	{
		public TcpClient Tcp;
		public NetworkStream Stream;
		public readonly ConcurrentDictionary<int, TaskCompletionSource<Frame>> Pending =
			new ConcurrentDictionary<int, TaskCompletionSource<Frame>>();
	}

	Channel _channel;
	int _seq;
	Task _serviceTail = Task.FromResult(0);

	/// <summary>
	/// Канал к серверу открыт
	/// </summary>
	public bool IsOpened => _channel != null;

	public MscError LastError { get; private set; } = new MscError(0, "");

	/// <summary>
	/// Служебное событие сервера: клиент, код события, данные (XML объекта или группы).
	/// Вызывается по порядку прихода, не в потоке чтения канала: обработчик может сам делать запросы.
	/// </summary>
	public event Action<int, int, byte[]> EventService;

	/// <summary>
	/// Открывает канал к серверу ПЦН (прежний канал закрывается вместе с его клиентами)
	/// </summary>
	public bool Open(string host, int port)
	{
		Close();
		try
		{
			var tcp = new TcpClient();
			tcp.Connect(host, port);
			var ch = new Channel { Tcp = tcp, Stream = tcp.GetStream() };
			_channel = ch;
			new Thread(() => ReadLoop(ch)) { IsBackground = true, Name = "ProtoMscLib" }.Start();
			return true;
		}
		catch (Exception ex)
		{
			return Fail(ErrChannel, "Нет связи с сервером ПЦН " + host + ":" + port + ": " + ex.Message);
		}
	}

	public void Close()
	{
		var ch = _channel;
		_channel = null;
		ch?.Tcp.Close();
	}

	/// <summary>
	/// Новый клиент сервера; -1 при ошибке
	/// </summary>
	public int CreateClient()
	{
		var answer = Request(OpCreateClient, 0, 0, new byte[0]);
		return answer == null ? -1 : answer.Client;
	}

	/// <summary>
	/// Вход клиента под именем пользователя ПЦН
	/// </summary>
	public bool MscConnect(int client, string name, string password)
	{
		var data = Encoding.UTF8.GetBytes(name + "\0" + password + "\0");
		return Request(OpConnect, client, 0, data) != null;
	}

	/// <summary>
	/// Выход пользователя; номер клиента остаётся годным для нового входа
	/// </summary>
	public bool MscDisconnect(int client)
	{
		return Request(OpDisconnect, client, 0, new byte[0]) != null;
	}

	/// <summary>
	/// Запрос к серверу с кодом code: data - входные данные, dataReceived - на входе дополнительные
	/// данные запроса (если есть), на выходе ответ сервера
	/// </summary>
	public bool MscIoCtrl(int client, int code, byte[] data, ref byte[] dataReceived)
	{
		var extra = dataReceived ?? new byte[0];
		var payload = new byte[4 + data.Length + extra.Length];
		BitConverter.GetBytes(data.Length).CopyTo(payload, 0);
		data.CopyTo(payload, 4);
		extra.CopyTo(payload, 4 + data.Length);
		var answer = Request(OpIoCtrl, client, code, payload);
		if (answer == null)
			return false;
		dataReceived = answer.Data;
		return true;
	}

	/// <summary>
	/// Очередное событие клиента (XML-список событий) или "QueueEmpty", когда очередь пуста.
	/// При ошибке тоже "QueueEmpty" (причина - в LastError): вызывающий читает до "QueueEmpty".
	/// </summary>
	public string MscReadEvent(int client)
	{
		var answer = Request(OpReadEvent, client, 0, new byte[0]);
		if (answer == null || answer.Data.Length == 0)
			return QueueEmpty;
		return Encoding.UTF8.GetString(answer.Data);
	}

	bool Fail(int code, string message)
	{
		LastError = new MscError(code, message);
		return false;
	}

	Frame Request(byte op, int client, int code, byte[] data)
	{
		var ch = _channel;
		if (ch == null)
		{
			Fail(ErrChannel, "Канал к серверу ПЦН не открыт");
			return null;
		}
		var seq = Interlocked.Increment(ref _seq);
		var wait = new TaskCompletionSource<Frame>();
		ch.Pending[seq] = wait;
		try
		{
			var frame = new byte[4 + 13 + data.Length];
			BitConverter.GetBytes(13 + data.Length).CopyTo(frame, 0);
			BitConverter.GetBytes(seq).CopyTo(frame, 4);
			frame[8] = op;
			BitConverter.GetBytes(client).CopyTo(frame, 9);
			BitConverter.GetBytes(code).CopyTo(frame, 13);
			data.CopyTo(frame, 17);
			lock (ch)
				ch.Stream.Write(frame, 0, frame.Length);
			if (!wait.Task.Wait(AnswerTimeoutMs))
			{
				Fail(ErrChannel, "Сервер ПЦН не ответил");
				return null;
			}
		}
		catch (Exception ex)
		{
			Fail(ErrChannel, "Ошибка канала к серверу ПЦН: " + ex.Message);
			return null;
		}
		finally
		{
			TaskCompletionSource<Frame> done;
			ch.Pending.TryRemove(seq, out done);
		}
		var answer = wait.Task.Result;
		if (answer == null)
		{
			Fail(ErrChannel, "Связь с сервером ПЦН потеряна");
			return null;
		}
		if (answer.Code != 0)
		{
			Fail(answer.Code, Encoding.UTF8.GetString(answer.Data));
			return null;
		}
		return answer;
	}

	void ReadLoop(Channel ch)
	{
		try
		{
			while (true)
			{
				var f = new Frame();
				var head = ReadExactly(ch.Stream, 4 + 13);
				f.Seq = BitConverter.ToInt32(head, 4);
				f.Op = head[8];
				f.Client = BitConverter.ToInt32(head, 9);
				f.Code = BitConverter.ToInt32(head, 13);
				f.Data = ReadExactly(ch.Stream, BitConverter.ToInt32(head, 0) - 13);
				TaskCompletionSource<Frame> wait;
				if (f.Op == OpService)
					_serviceTail = _serviceTail.ContinueWith(t => EventService?.Invoke(f.Client, f.Code, f.Data));
				else if (f.Op == OpAnswer && ch.Pending.TryGetValue(f.Seq, out wait))
					wait.TrySetResult(f);
			}
		}
		catch (Exception)
		{
			// канал закрыт или оборван
		}
		Interlocked.CompareExchange(ref _channel, null, ch);
		ch.Tcp.Close();
		foreach (var wait in ch.Pending.Values)
			wait.TrySetResult(null);
	}

	static byte[] ReadExactly(Stream stream, int count)
	{
		var buf = new byte[count];
		for (int done = 0; done < count; )
		{
			int n = stream.Read(buf, done, count - done);
			if (n <= 0)
				throw new EndOfStreamException();
			done += n;
		}
		return buf;
	}
}
}
