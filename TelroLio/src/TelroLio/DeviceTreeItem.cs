/*
 * Base class for device tree entries. It pairs a type tag and a device model with a TreeViewItemEx
 * node whose Tag points back to the entry, so code handling tree events can get the entry from the
 * node.
 */
namespace TelroLio
{
    using System.Windows.Controls;
    using SolteRex;

    public class DeviceTreeItem
    {
        protected const string IMAGE_PATH = "pack://application:,,,/Controls/DeviceTree/Images/";
        private DeviceTreeItemTyp _typ;
        private MirevelDeviceModel _model;
        private TreeViewItemEx _node;

        public DeviceTreeItemTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }
        public MirevelDeviceModel Model
        {
            get { return _model; }
        }
        public TreeViewItemEx Node
        {
            get { return _node; }
        }

        /// <summary>
        /// Protected, so entries are created only through subclasses. Typ can change later; Model
        /// and Node are fixed here.
        /// </summary>
        protected DeviceTreeItem(DeviceTreeItemTyp typ, MirevelDeviceModel model)
        {
            _typ = typ;
            _model = model;

            _node = new TreeViewItemEx();
            _node.Tag = this;
        }
    }
}
