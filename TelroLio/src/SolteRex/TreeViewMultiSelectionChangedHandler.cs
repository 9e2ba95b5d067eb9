/*
 * A delegate that receives the multi-selection as a dictionary from TreeViewItemEx to string.
 */
using System.Collections.Generic;

namespace SolteRex
{
	public delegate void TreeViewMultiSelectionChangedHandler(Dictionary<TreeViewItemEx, string> multiSelectedItems);
}
