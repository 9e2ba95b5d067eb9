/*
 * Connects as a TCP client to the given address and port and moves frame bytes over the socket.
 * Each read waits with Poll, so LinkBase's per-call deadline bounds every receive.
 */
using System;
using System.Net.Sockets;

namespace SolteRex
{
/// <summary>
/// Канал через TCP/IP: клиентское соединение с прибором (его Ethernet/GPRS-модулем) по адресу и порту.
/// </summary>
public class LinkTcp : LinkBase
{
	const int TIMEOUT_CONNECT = 5000; // мс на установку соединения

	readonly string _address;
	readonly int _port;
	TcpClient _client;

	public LinkTcp(string address, int port) : base(ModuleTyp.LinkTcp, address + ":" + port.ToStringEx())
	{
		_address = address;
		_port = port;
	}

	protected override bool OnOpen()
	{
		_client = new TcpClient();
		// If the connect attempt fails rather than times out, Wait throws, and LinkBase.Open
		// records the base exception's message.
		if (!_client.ConnectAsync(_address, _port).Wait(TIMEOUT_CONNECT))
		{
			_client.Dispose();
			LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " +
				System.Windows.Application.Current.FindResource("timeOut").ToString());
			return false;
		}
		_client.NoDelay = true;
		return true;
	}
	protected override bool OnClose()
	{
		_client.Dispose();
		return true;
	}
	protected override bool OnSend(byte[] buffer)
	{
		_client.Client.Send(buffer);
		return true;
	}
	protected override int OnReceive(byte[] buffer, int offset, int count, int timeoutMs)
	{
		// Poll takes microseconds, so 3000 ms becomes 3000000.
		if (!_client.Client.Poll(timeoutMs * 1000, SelectMode.SelectRead)) return 0;
		int n = _client.Client.Receive(buffer, offset, count, SocketFlags.None);
		// The exception makes SendPacketGetAnswer close the link.
		if (n == 0) throw new SocketException((int)SocketError.ConnectionReset); // прибор закрыл соединение
		return n;
	}
}
}
