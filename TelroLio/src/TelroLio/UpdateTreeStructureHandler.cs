/*
 * A delegate that takes a MirevelDeviceModel and returns nothing.
 */
using SolteRex;

namespace TelroLio
{
	public delegate void UpdateTreeStructureHandler(MirevelDeviceModel model);
}
