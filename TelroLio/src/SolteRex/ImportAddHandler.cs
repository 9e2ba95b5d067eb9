/*
 * A delegate that takes a MirevelDeviceModel and returns a string result.
 */
namespace SolteRex
{
	public delegate string ImportAddHandler(MirevelDeviceModel model);
}
