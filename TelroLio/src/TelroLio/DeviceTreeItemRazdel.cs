/*
 * Tree entry for one partition of a device model. It builds the node's title from the partition's
 * object name and number. It also writes expand, collapse and selection changes back into the
 * model's TreeStructure, so the tree layout is kept in the model.
 */
namespace TelroLio
{
    using Controls;
    using SolteRex;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class DeviceTreeItemRazdel : DeviceTreeItem
    {
        private const String IMAGE_RAZDEL = "pack://application:,,,/Controls/DeviceTree/Images/device.razdel.ico";
        private int _razdelOfTree;

        public int RazdelOfTree
        {
            get { return _razdelOfTree; }
            set { _razdelOfTree = value; }
        }

        /// <summary>
        /// The razdel index must be valid for both ObjNameRazdel and RazdelExpanded. For example,
        /// with razdel 2 and PartiteGetSelfNumber returning 1, a partition named Hall shows "Hall
        /// [3] ", and an unnamed one shows the "raz" resource text followed by " 3 ".
        /// </summary>
        public DeviceTreeItemRazdel(MirevelDeviceModel model, int razdel) : base(DeviceTreeItemTyp.Razdel, model)
        {
            _razdelOfTree = razdel;

            String name = this.Model.TreeStructure.ObjNameRazdel[this.RazdelOfTree];
            int razdel_num = this.RazdelOfTree + model.PartiteGetSelfNumber();

            String title = name != "" ? name + " [" + razdel_num.ToString() + "]" : Application.Current.FindResource("raz").ToString() + " " + razdel_num.ToString();

            this.Node.Icon = ResourcesWpf.LoadImage(IMAGE_RAZDEL).Source;
            this.Node.Header = title + " ";
            this.Node.Expanded += this.Node_Expanded;
            this.Node.Collapsed += this.Node_Collapsed;
            this.Node.Selected += this.Node_Selected;
            this.Node.Unselected += this.Node_Unselected;
        }

        /// <summary>
        /// The flag is written and the model saved only when the stored state changes, so repeated
        /// events cause no extra saves. Expanded is a bubbling routed event, and marking it handled
        /// keeps the parent Sti node's handler from treating the event as its own expansion.
        /// </summary>
        private void Node_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.Model.TreeStructure.RazdelExpanded[this.RazdelOfTree])
            {
                this.Model.TreeStructure.RazdelExpanded[this.RazdelOfTree] = true;
                this.Model.Save();
            }

            e.Handled = true;
        }
        private void Node_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Model.TreeStructure.RazdelExpanded[this.RazdelOfTree])
            {
                this.Model.TreeStructure.RazdelExpanded[this.RazdelOfTree] = false;
                this.Model.Save();
            }

            e.Handled = true;
        }
        /// <summary>
        /// Selection is reported by partition index. Handling the bubbling Selected event keeps
        /// parent nodes from also reporting themselves as selected.
        /// </summary>
        private void Node_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Model.TreeStructure.RazdelSelectedChange(this.RazdelOfTree, true);
            e.Handled = true;
        }
        private void Node_Unselected(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Model.TreeStructure.RazdelSelectedChange(this.RazdelOfTree, false);
            e.Handled = true;
        }
    }
}
