/*
 * A change delegate that passes only the sender object and returns nothing.
 */
namespace SolteRex
{
	public delegate void NotifyControlPortDuplicateChangedHandler(object sender);
}
