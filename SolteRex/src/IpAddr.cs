using System;
using System.Net;
using System.Xml.Serialization;

namespace SolteRex
{
	/// <summary>
	/// IPv4-адрес, как его передает прибор: 32 бита, первый октет в младшем байте
	/// (байты 192 168 1 10 читаются числом 0x0A01A8C0 и показываются как 192.168.1.10).
	/// </summary>
	public class IpAddr
	{
		public UInt32 Value { get; set; }

		/// <summary>
		/// Текст, который не разбирается как IPv4-адрес, дает 0.0.0.0.
		/// </summary>
		[XmlIgnore]
		public string Text
		{
			get { return new IPAddress(Value).ToString(); }
			set
			{
				IPAddress a;
				Value = IPAddress.TryParse(value, out a) && a.GetAddressBytes().Length == 4
					? BitConverter.ToUInt32(a.GetAddressBytes(), 0) : 0;
			}
		}
	}
}
