/*
 * Eight attribute members, numbered by position from Quick = 0 through Sched = 7.
 */
namespace SolteRex
{
	public enum MirevelShlAttribL
	{
		Quick,
		Pause,
		Auto,
		Always,
		Invert,
		Quiet,
		Night,
		Sched
	}
}
