/*
 * A callback that receives a single DeviceBaseOperation value and returns nothing.
 */
namespace SolteRex
{
	public delegate void MirevelMirevelBkgndIoHandler(DeviceBaseOperation oper);
}
