/*
 * A callback that passes the sender, a MirevelOnline state, untyped data and a uint serial.
 */
namespace SolteRex
{
	public delegate void MirevelDeviceManagerPcnHandler(
			object sender, MirevelOnline online, object data, uint serial);
}
