/*
 * Two numeric modes: IntegerData = 0, which is the default, and DoubleData = 1.
 */
namespace SolteRex
{
	public enum TextUpDownMode
	{
		IntegerData,
		DoubleData,
	}
}
