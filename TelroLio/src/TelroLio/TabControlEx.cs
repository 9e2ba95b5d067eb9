/*
 * A delegate that takes no parameters and returns nothing.
 */
using System.Windows.Controls;

namespace TelroLio
{
	public delegate void TabSelectionChangedHandler();
}
