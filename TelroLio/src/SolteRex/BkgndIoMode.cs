/*
 * A two-value enum for background I/O modes: MonitorTab is 0 and the default, and PartiteTab is 1.
 */
namespace SolteRex
{
	public enum BkgndIoMode
	{
		MonitorTab,
		PartiteTab
	}
}
