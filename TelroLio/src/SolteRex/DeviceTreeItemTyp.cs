/*
 * Device tree item kinds numbered by position, so Unknow is 0 and the default value.
 */
namespace SolteRex
{
	public enum DeviceTreeItemTyp
	{
		Unknow,
		Sti,
		Razdel,
		Rcd,
		GroupRele,
		Slot,
		Module,
		Ifaces,
		Diagnostics
	}
}
