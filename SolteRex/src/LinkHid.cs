/*
 * Carries protocol frames over the USB HID device whose device path equals LinkName. OnSend cuts
 * each frame into output reports of the length read at open, and OnReceive unpacks input reports
 * into a byte queue from which LinkBase pulls as many bytes as it asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HidSharp;

namespace SolteRex
{
/// <summary>
/// Канал через USB HID. Кадр протокола режется на отчёты: байт номера отчёта (0), число полезных
/// байт в отчёте, затем сами байты кадра; остаток отчёта заполняется нулями. Входящие отчёты устроены так же.
/// </summary>
public class LinkHid : LinkBase
{
	HidStream _stream;
	int _outLen;
	int _inLen;
	readonly Queue<byte> _received = new Queue<byte>();

	public LinkHid(string devicePath) : base(ModuleTyp.LinkHid, devicePath)
	{
	}

	protected override bool OnOpen()
	{
		HidDevice dev = DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == LinkName);
		if (dev == null || !dev.TryOpen(out _stream))
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " +
				System.Windows.Application.Current.FindResource("deviceNotConnected").ToString());
			return false;
		}
		_outLen = dev.GetMaxOutputReportLength();
		_inLen = dev.GetMaxInputReportLength();
		_received.Clear();
		return true;
	}
	protected override bool OnClose()
	{
		_stream.Dispose();
		return true;
	}
	protected override bool OnSend(byte[] buffer)
	{
		// Bytes left over from an earlier answer are dropped, so they cannot be read as the answer
		// to this frame.
		_received.Clear();
		// Two report bytes go to the report number and the count. With 65-byte output reports, a
		// 100-byte frame goes out as 63 bytes, then 37.
		int chunk = _outLen - 2;
		for (int pos = 0; pos < buffer.Length; pos += chunk)
		{
			int n = Math.Min(chunk, buffer.Length - pos);
			byte[] report = new byte[_outLen];
			report[1] = (byte)n;
			Array.Copy(buffer, pos, report, 2, n);
			_stream.Write(report);
		}
		return true;
	}
	protected override int OnReceive(byte[] buffer, int offset, int count, int timeoutMs)
	{
		// A new report is read only when the queue is empty. Bytes beyond count stay queued for
		// the next call.
		if (_received.Count == 0)
		{
			byte[] report = new byte[_inLen];
			_stream.ReadTimeout = timeoutMs;
			try
			{
				int len = _stream.Read(report, 0, report.Length);
				// The count byte is capped by what the read returned. A read shorter than 2 bytes
				// adds nothing, so the call returns 0, which LinkBase treats as a timeout.
				for (int i = 0; i < Math.Min(report[1], len - 2); i++)
					_received.Enqueue(report[2 + i]);
			}
			catch (TimeoutException)
			{
				return 0;
			}
		}
		int k = 0;
		while (k < count && _received.Count > 0)
			buffer[offset + k++] = _received.Dequeue();
		return k;
	}
}
}
