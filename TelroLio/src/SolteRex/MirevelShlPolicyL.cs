/*
 * Four policy members, numbered by declaration order from TwoSmoke = 0 through One = 3.
 */
namespace SolteRex
{
	public enum MirevelShlPolicyL
	{
		TwoSmoke,
		OneSmoke,
		TwoHot,
		One
	}
}
