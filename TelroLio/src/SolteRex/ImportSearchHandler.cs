/*
 * A delegate that maps a uint serial to a MirevelDeviceModel result.
 */
namespace SolteRex
{
	public delegate MirevelDeviceModel ImportSearchHandler(uint serial);
}
