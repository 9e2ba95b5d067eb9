using System;

namespace SolteRex
{
	/// <summary>
	/// Прибор, известный серверу ПЦН: тип и серийный номер.
	/// </summary>
	public class MirevelPcnDevices
	{
		public MirevelDeviceTyp DevTyp { get; set; }
		public UInt32 Serial { get; set; }
	}
}
