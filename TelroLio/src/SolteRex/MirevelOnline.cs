/*
 * Four connection states, numbered by position from Offline = 0 through Usb = 3.
 */
namespace SolteRex
{
	public enum MirevelOnline
	{
		Offline,
		Exist,
		Online,
		Usb
	}
}
