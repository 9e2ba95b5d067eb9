/*
 * Declares a callback delegate that receives only the sender object and returns nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SolteRex
{
	public delegate void ComboWithCheckboxesHandler(object sender);
}
