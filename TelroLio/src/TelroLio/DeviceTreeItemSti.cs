/*
 * Tree entry for the top-level device of a model. Its icon and trailing version and task text come
 * from the model. Expand, collapse and selection changes are written into the model's
 * TreeStructure, and expand or collapse saves the model when the stored flag changes. The header
 * is rebuilt whenever Serial or Title is set: a valid Title is shown, and otherwise the serial and
 * model description are shown.
 */
namespace TelroLio
{
    using Controls;
    using SolteRex;
    using System;
    using System.Windows.Controls;

    public class DeviceTreeItemSti : DeviceTreeItem
    {
        private uint _serial;
        private string _title;

        /// <summary>
        /// Both setters call UpdateTitle, so changing either one refreshes the node header at once.
        /// </summary>
        public uint Serial
        {
            get { return _serial; }
            set { _serial = value; this.UpdateTitle(); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; this.UpdateTitle(); }
        }

        public DeviceTreeItemSti(MirevelDeviceModel model) : base(DeviceTreeItemTyp.Sti, model)
        {
            this.Node.Icon = ResourcesWpf.LoadImage(DeviceTreeControl.IconStiSelect(model)).Source;
            // The version text and task text are joined with no separator between them.
            this.Node.AfterHeader = model.VersionTextGet() + model.TasksTextGet();
            this.Node.Expanded += this.Node_Expanded;
            this.Node.Collapsed += this.Node_Collapsed;
            this.Node.Selected += this.Node_Selected;
            this.Node.Unselected += this.Node_Unselected;

            // Assigned through the fields rather than the properties, so UpdateTitle runs once
            // after both values are set. For example, ObjName "Store" with serial 1234 gives the
            // title "Store [1234]", and an empty ObjName gives "".
            this._serial = this.Model.Serial;
            this._title = this.Model.ObjName != "" ? this.Model.ObjName + " [" + this.Model.Serial.ToString() + "]" : "";
            this.UpdateTitle();
        }

        /// <summary>
        /// The flag is saved only on a real change. Handling the bubbling Expanded event stops it
        /// at this node.
        /// </summary>
        private void Node_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.Model.TreeStructure.StiExpanded)
            {
                this.Model.TreeStructure.StiExpanded = true;
                this.Model.Save();
            }

            e.Handled = true;
        }
        private void Node_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Model.TreeStructure.StiExpanded)
            {
                this.Model.TreeStructure.StiExpanded = false;
                this.Model.Save();
            }

            e.Handled = true;
        }
        private void Node_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Model.TreeStructure.StiSelectedChange(true);
            e.Handled = true;
        }
        private void Node_Unselected(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Model.TreeStructure.StiSelectedChange(false);
            e.Handled = true;
        }
        /// <summary>
        /// Shows Title followed by a space when ExtensionString.IsValid accepts it. Otherwise it
        /// falls back to the serial and the model description; for example, serial 1234 with
        /// description "Hub" gives "[1234] - Hub ".
        /// </summary>
        private void UpdateTitle()
        {
            if (ExtensionString.IsValid(this.Title))
                this.Node.Header = String.Format("{0} ", this.Title);
            else
                this.Node.Header = String.Format("[{0}] - {1} ", this.Serial, this.Model.Desc);
        }
    }
}
