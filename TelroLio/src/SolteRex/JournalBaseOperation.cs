/*
 * Three journal operations. Unknow comes first, so it is 0 and the default value.
 */
namespace SolteRex
{
	public enum JournalBaseOperation
	{
		Unknow,
		Read,
		Delete
	}
}
