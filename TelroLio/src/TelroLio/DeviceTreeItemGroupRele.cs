/*
 * A device-tree node for a device model's relay group. It shows a group icon and a resource-based
 * header, and reports selection changes to the model's tree structure. It marks each routed event
 * handled.
 */
using System.Windows;
using System.Windows.Controls;
using SolteRex;

namespace TelroLio
{
	public class DeviceTreeItemGroupRele: DeviceTreeItem
	{
		const string IMAGE_GROUP = "pack://application:,,,/Controls/DeviceTree/Images/device.group.ico";

		public DeviceTreeItemGroupRele(MirevelDeviceModel model)
			: base(DeviceTreeItemTyp.GroupRele, model)
		{
			Node.Icon			= ResourcesWpf.LoadImage(IMAGE_GROUP).Source;
			// FindResource throws if the "rel" key is missing. The header is read once here, so a
			// later language switch won't relabel this node.
			Node.Header			= Application.Current.FindResource("rel").ToString() + " ";
			Node.Selected		+= Node_Selected;
			Node.Unselected		+= Node_Unselected;
		}

		private void Node_Selected(object sender, RoutedEventArgs e)
		{
			// Passing true on select and false on unselect lets the tree structure track this
			// node's selection state.
			this.Model.TreeStructure.GroupReleSelectedChange(true);
			e.Handled = true;
		}

		private void Node_Unselected(object sender, RoutedEventArgs e)
		{
			this.Model.TreeStructure.GroupReleSelectedChange(false);
			e.Handled = true;
		}
	}
}
