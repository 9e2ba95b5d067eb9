/*
 * A delegate that passes an int percent and returns nothing.
 */
namespace SolteRex
{
	public delegate void ImportProgressHandler(int percent);
}
