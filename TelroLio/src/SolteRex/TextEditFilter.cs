/*
 * Seven text filter modes, with None = 0 as the default value.
 */
namespace SolteRex
{
	public enum TextEditFilter
	{
		None,
		Digits,
		Letters,
		DigitsAndLetter,
		Hex,
		Mask,
		Password
	}
}
