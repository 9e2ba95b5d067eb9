/*
 * Notification targets Device, Slot and Module, numbered 0, 1 and 2.
 */
namespace SolteRex
{
	public enum NotifyTyp
	{
		Device,
		Slot,
		Module
	}
}
