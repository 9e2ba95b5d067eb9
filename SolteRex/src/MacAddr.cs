namespace SolteRex
{
	/// <summary>
	/// MAC-адрес модуля: 6 байт в порядке передачи.
	/// </summary>
	public class MacAddr
	{
		public byte[] Buffer { get; set; } = new byte[6];
	}
}
