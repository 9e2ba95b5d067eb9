/*
 * Two delegates, each taking one TreeViewItemEx and returning nothing.
 */
namespace SolteRex
{
	public delegate void TreeViewContexMenu(TreeViewItemEx item);

	public delegate void TreeViewSelectionChangedHandler(TreeViewItemEx item);
}
