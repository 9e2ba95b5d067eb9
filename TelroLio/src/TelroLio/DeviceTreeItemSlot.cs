/*
 * A device-tree node for a device model's slot. It shows a slot icon and the block record's slot
 * text, and reports selection changes to the model's tree structure as handled routed events.
 */
using System.Windows;
using System.Windows.Controls;
using SolteRex;

namespace TelroLio
{
	public class DeviceTreeItemSlot : DeviceTreeItem
	{
		const string IMAGE_SLOT = "pack://application:,,,/Controls/DeviceTree/Images/device.slot.ico";

		public DeviceTreeItemSlot(MirevelDeviceModel model)
			: base(DeviceTreeItemTyp.Slot, model)
		{
			Node.Icon			= ResourcesWpf.LoadImage(IMAGE_SLOT).Source;
			// The header is computed once at construction, so later changes to the config's slot
			// are not reflected.
			Node.Header			= $"{Model.Config.BlockRcd.Slot.ToText()} ";
			Node.Selected		+= Node_Selected;
			Node.Unselected		+= Node_Unselected;
		}

		private void Node_Selected(object sender, RoutedEventArgs e)
		{
			// Selecting passes true and unselecting passes false, so the tree structure always
			// sees the current state.
			this.Model.TreeStructure.SlotSelectedChange(true);
			e.Handled = true;
		}

		private void Node_Unselected(object sender, RoutedEventArgs e)
		{
			this.Model.TreeStructure.SlotSelectedChange(false);
			e.Handled = true;
		}
	}
}
