/*
 * A sender-only delegate with the same signature as OutControlTacticChangedHandler.
 */
namespace SolteRex
{
	public delegate void RieltaControlProtoChangedHandler(object sender);
}
