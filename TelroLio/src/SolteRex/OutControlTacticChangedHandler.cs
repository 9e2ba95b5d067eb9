/*
 * A sender-only delegate with the same signature as RieltaControlProtoChangedHandler.
 */
namespace SolteRex
{
	public delegate void OutControlTacticChangedHandler(object sender);
}
