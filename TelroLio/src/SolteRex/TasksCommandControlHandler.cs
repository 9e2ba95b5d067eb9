/*
 * A delegate that takes one untyped data object and returns nothing.
 */
namespace SolteRex
{
	public delegate void TasksCommandControlHandler(object data);
}
