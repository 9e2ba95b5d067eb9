/*
 * Tree entry for a peripheral device at a bus address. Its header shows the address, the
 * description of the model found at that address and, for positive addresses, that model's version
 * text. The Master flag swaps the node icon, and selection changes are reported to the model's
 * TreeStructure by address.
 */
namespace TelroLio
{
    using Controls;
    using SolteRex;
    using System;
    using System.Windows.Controls;
    using System.Windows;

    public class DeviceTreeItemRcd : DeviceTreeItem
    {
        private const String IMAGE_RCD = "pack://application:,,,/Controls/DeviceTree/Images/device.rcd.ico";
        private const String IMAGE_RCD_MASTER = "pack://application:,,,/Controls/DeviceTree/Images/device.rcd.master.ico";
        private int _adr;
        private bool _master;

        public int Adr
        {
            get { return _adr; }
            set { _adr = value; }
        }
        /// <summary>
        /// The setter changes the icon as well as the flag, so the constructor's assignment also
        /// sets the node's first icon.
        /// </summary>
        public bool Master
        {
            get { return _master; }
            set 
            {
                _master = value;
                if (value)
                    this.Node.Icon = ResourcesWpf.LoadImage(IMAGE_RCD_MASTER).Source;
                else
                    this.Node.Icon = ResourcesWpf.LoadImage(IMAGE_RCD).Source;
            }
        }

        public DeviceTreeItemRcd(MirevelDeviceModel model, int adr, bool master) : base(DeviceTreeItemTyp.Rcd, model)
        {
            this.Adr = adr;
            this.Master = master;

            // This lookup may not resolve to a model; the description is then left empty. The
            // version text below is likewise checked for null.
            MirevelDeviceModel adrModel = this.Model.GetModelByAddr(adr);
            this.Node.Header = String.Format("[{0}] - {1} ", this.Adr, adrModel != null ? adrModel.Desc : String.Empty);

            // Entries with an address of zero or below get no version text after the header, even
            // when a model is found.
            if (adr > 0)
            {
                MirevelDeviceModel model1 = model.GetModelByAddr(adr);
                if (model1 != null)
                    this.Node.AfterHeader = model1.VersionTextGet();
            }

            this.Node.Selected += this.Node_Selected;
            this.Node.Unselected += this.Node_Unselected;
        }

        /// <summary>
        /// Selection is reported by address. Marking the event handled stops the bubbling Selected
        /// event at this node so parent entries do not react to it.
        /// </summary>
        private void Node_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Model.TreeStructure.RcdSelectedChange(this.Adr, true);
            e.Handled = true;
        }
        private void Node_Unselected(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Model.TreeStructure.RcdSelectedChange(this.Adr, false);
            e.Handled = true;
        }
    }
}
