using System;
using System.Text;

namespace SolteRex
{
/// <summary>
/// Канал через GPRS (DATA) модем на COM-порту: при открытии модем инициализируется и дозванивается
/// до прибора, дальше идут те же кадры, что и по COM-порту; при закрытии - разрыв соединения.
/// </summary>
public class LinkModem : LinkSerial
{
	const int TIMEOUT_AT = 3000;     // мс на ответ модема на AT-команду
	const int TIMEOUT_DIAL = 60000;  // мс на дозвон

	readonly string _telNum;
	readonly string _initString;

	public LinkModem(string portName, int baudrate, string telNum, string initString)
		: base(ModuleTyp.LinkModem, portName, baudrate)
	{
		_telNum = telNum;
		_initString = initString;
	}

	protected override bool OnOpen()
	{
		base.OnOpen();
		if (Command("AT", "OK", TIMEOUT_AT)
			&& (_initString == null || _initString == "" || Command(_initString, "OK", TIMEOUT_AT))
			&& Command("ATD" + _telNum, "CONNECT", TIMEOUT_DIAL))
			return true;
		base.OnClose();
		return false;
	}
	protected override bool OnClose()
	{
		// Выход в командный режим: пауза, "+++", пауза; затем положить трубку.
		System.Threading.Thread.Sleep(1000);
		_port.Write("+++");
		System.Threading.Thread.Sleep(1000);
		Command("ATH", "OK", TIMEOUT_AT);
		return base.OnClose();
	}

	/// <summary>
	/// Послать AT-команду и ждать ответ с expected; ответы ERROR, BUSY, NO CARRIER... - отказ.
	/// </summary>
	bool Command(string cmd, string expected, int timeoutMs)
	{
		_port.DiscardInBuffer();
		_port.Write(cmd + "\r");
		var answer = new StringBuilder();
		byte[] buf = new byte[64];
		DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
		while (DateTime.Now < deadline)
		{
			int n = OnReceive(buf, 0, buf.Length, Math.Max(1, (int)(deadline - DateTime.Now).TotalMilliseconds));
			answer.Append(Encoding.ASCII.GetString(buf, 0, n));
			string s = answer.ToString();
			if (s.Contains(expected)) return true;
			foreach (string fail in new[] { "ERROR", "BUSY", "NO CARRIER", "NO ANSWER", "NO DIALTONE" })
			{
				if (s.Contains(fail))
				{
					LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " + cmd + " - " + fail);
					return false;
				}
			}
		}
		LastError = new ModuleError(ModuleErrorCode.Exception, LinkName + ": " + cmd + " - " +
			System.Windows.Application.Current.FindResource("timeOut").ToString());
		return false;
	}
}
}
