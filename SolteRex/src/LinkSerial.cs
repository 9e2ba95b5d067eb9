using System;
using System.IO.Ports;

namespace SolteRex
{
/// <summary>
/// Канал через COM-порт: RS-232 адаптер, виртуальный COM-порт USB (8 бит, без чётности, 1 стоп-бит).
/// </summary>
public class LinkSerial : LinkBase
{
	protected SerialPort _port;
	readonly int _baudrate;

	public LinkSerial(string portName, int baudrate) : this(ModuleTyp.LinkSerial, portName, baudrate)
	{
	}

	protected LinkSerial(ModuleTyp typ, string portName, int baudrate) : base(typ, portName)
	{
		_baudrate = baudrate;
	}

	protected override bool OnOpen()
	{
		_port = new SerialPort(LinkName, _baudrate, Parity.None, 8, StopBits.One);
		_port.Open();
		_port.DiscardInBuffer();
		return true;
	}
	protected override bool OnClose()
	{
		_port.Close();
		_port.Dispose();
		return true;
	}
	protected override bool OnSend(byte[] buffer)
	{
		_port.DiscardInBuffer(); // остатки прошлых ответов не должны сойти за ответ на эту команду
		_port.Write(buffer, 0, buffer.Length);
		return true;
	}
	protected override int OnReceive(byte[] buffer, int offset, int count, int timeoutMs)
	{
		_port.ReadTimeout = timeoutMs;
		try
		{
			return _port.Read(buffer, offset, count);
		}
		catch (TimeoutException)
		{
			return 0;
		}
	}
}
}
