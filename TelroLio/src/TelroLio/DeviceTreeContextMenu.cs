/*
 * Builds and shows the right-click menu for the device tree and turns a menu click into an
 * operation for the code that owns the tree. Each menu item is created once in the constructor and
 * reused. Its Tag holds a DeviceTreeMenuOperation, and every item uses the same click handler.
 * ShowMenu must run before any click: it records the clicked tree entry, refills Items with the
 * entries that fit that entry's type, and opens the menu. Item_Click then reads the operation from
 * the item's Tag, narrows it for the recorded entry's type, and passes it with the entry to
 * Callback.
 */
namespace TelroLio
{
    using Controls;
    using SolteRex;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Two static RoutedCommand instances, so every binding that names them sees the same command
    /// object.
    /// </summary>
    public static class DeviceTreeCustomCommands
    {
        public static RoutedCommand DoItemDel = new RoutedCommand();
        public static RoutedCommand DoItemSel = new RoutedCommand();
    }

    public class DeviceTreeContextMenu : ContextMenu
    {
        /// <summary>
        /// Receives the operation after Item_Click has narrowed it by item type, together with the
        /// entry ShowMenu recorded, which can be null when the menu was opened on empty space.
        /// </summary>
        public delegate void MenuCallback(DeviceTreeMenuOperation oper, DeviceTreeItem item);
        /// <summary>
        /// Written only by ShowMenu and read by Item_Click, so a click always acts on the entry
        /// from the most recent ShowMenu call.
        /// </summary>
        private DeviceTreeItem _deviceItem;

        /// <summary>
        /// Public field set by the owner; while it is null, clicks on menu items do nothing.
        /// </summary>
        public MenuCallback Callback;
        /// <summary>
        /// Each of these items is built once in the constructor and kept. ShowMenu changes only its
        /// Header and whether it is in Items.
        /// </summary>
        public MenuItem RefreshPcnStateItem;
        public MenuItem AddDeviceItem;
        public MenuItem AddRazdelItem;
        public MenuItem AddSlotItem;
        public MenuItem AddRcdItem;
        public MenuItem WriteBaseItem;
        public MenuItem ReadBaseItem;
        public MenuItem WriteInterfaceItem;
        public MenuItem WriteGroupReleItem;
        public MenuItem CommandItem;
        public MenuItem ReadTemplateItem;
        public MenuItem WriteTemplateItem;
        public MenuItem MakeMasterItem;
        public MenuItem WriteSoftItem;
        public MenuItem WriteSoftAsStiItem;
        public MenuItem PropItem;
        public MenuItem DeleteItem;
        public MenuItem RestartItem;
        public MenuItem FactoryItem;
        public MenuItem ResetPassItem;
        public MenuItem TimeSyncItem;
        public MenuItem TreeCollapseItem;
        public MenuItem TreeExpandItem;

        /// <summary>
        /// Creates every menu item up front with its operation in Tag and the shared click handler.
        /// No Header is set here; ShowMenu fills headers from application resources just before the
        /// menu opens.
        /// </summary>
        public DeviceTreeContextMenu()
        {
            this.RefreshPcnStateItem = new MenuItem();
            this.RefreshPcnStateItem.Tag = DeviceTreeMenuOperation.RefreshPcnState;
            this.RefreshPcnStateItem.Icon = GuiImages.IconRefresh;
            this.RefreshPcnStateItem.Click += this.Item_Click;

            this.AddDeviceItem = new MenuItem();
            this.AddDeviceItem.Tag = DeviceTreeMenuOperation.AddDevice;
            this.AddDeviceItem.Icon = GuiImages.IconAdd;
            this.AddDeviceItem.Click += this.Item_Click;
            // InputGestureText only displays the shortcut text beside the item; it does not bind
            // the key, so pressing the shortcut must be handled by key bindings outside this menu.
            this.AddDeviceItem.InputGestureText = "Ctrl+N";

            this.AddRazdelItem = new MenuItem();
            this.AddRazdelItem.Tag = DeviceTreeMenuOperation.AddRazdel;
            this.AddRazdelItem.Icon = GuiImages.IconAdd;
            this.AddRazdelItem.Click += this.Item_Click;

            this.AddSlotItem = new MenuItem();
            this.AddSlotItem.Tag = DeviceTreeMenuOperation.AddSlot;
            this.AddSlotItem.Click += this.Item_Click;

            this.AddRcdItem = new MenuItem();
            this.AddRcdItem.Tag = DeviceTreeMenuOperation.AddRcd;
            this.AddRcdItem.Icon = GuiImages.IconAdd;
            this.AddRcdItem.Click += this.Item_Click;

            this.WriteBaseItem = new MenuItem();
            this.WriteBaseItem.Tag = DeviceTreeMenuOperation.WriteBase;
            this.WriteBaseItem.Click += this.Item_Click;
            this.WriteBaseItem.InputGestureText = "F2";

            this.ReadBaseItem = new MenuItem();
            this.ReadBaseItem.Tag = DeviceTreeMenuOperation.ReadBase;
            this.ReadBaseItem.Click += this.Item_Click;
            this.ReadBaseItem.InputGestureText = "F5";

            this.WriteInterfaceItem = new MenuItem();
            this.WriteInterfaceItem.Tag = DeviceTreeMenuOperation.WriteInterface;
            this.WriteInterfaceItem.Click += this.Item_Click;

            this.WriteGroupReleItem = new MenuItem();
            this.WriteGroupReleItem.Tag = DeviceTreeMenuOperation.WriteGroupRele;
            this.WriteGroupReleItem.Click += this.Item_Click;

            this.CommandItem = new MenuItem();
            this.CommandItem.Tag = DeviceTreeMenuOperation.Command;
            this.CommandItem.Click += this.Item_Click;

            this.ReadTemplateItem = new MenuItem();
            this.ReadTemplateItem.Tag = DeviceTreeMenuOperation.ReadTemplate;
            this.ReadTemplateItem.Click += this.Item_Click;
            this.ReadTemplateItem.InputGestureText = "F6";

            this.WriteTemplateItem = new MenuItem();
            this.WriteTemplateItem.Tag = DeviceTreeMenuOperation.WriteTemplate;
            this.WriteTemplateItem.Click += this.Item_Click;

            this.PropItem = new MenuItem();
            this.PropItem.Tag = DeviceTreeMenuOperation.PropView;
            this.PropItem.Icon = GuiImages.IconSettings;
            this.PropItem.Click += this.Item_Click;

            this.WriteSoftItem = new MenuItem();
            this.WriteSoftItem.Tag = DeviceTreeMenuOperation.WriteSoft;
            this.WriteSoftItem.Click += this.Item_Click;

            this.WriteSoftAsStiItem = new MenuItem();
            this.WriteSoftAsStiItem.Tag = DeviceTreeMenuOperation.WriteSoftAsSti;
            this.WriteSoftAsStiItem.Click += this.Item_Click;

            this.MakeMasterItem = new MenuItem();
            this.MakeMasterItem.Tag = DeviceTreeMenuOperation.MakeMaster;
            this.MakeMasterItem.Click += this.Item_Click;

            this.DeleteItem = new MenuItem();
            this.DeleteItem.Tag = DeviceTreeMenuOperation.Delete;
            this.DeleteItem.Icon = GuiImages.IconDeleteLight;
            this.DeleteItem.Click += this.Item_Click;
            this.DeleteItem.InputGestureText = "Del";

            this.RestartItem = new MenuItem();
            this.RestartItem.Tag = DeviceTreeMenuOperation.Restart;
            this.RestartItem.Click += this.Item_Click;

            this.FactoryItem = new MenuItem();
            this.FactoryItem.Tag = DeviceTreeMenuOperation.Factory;
            this.FactoryItem.Click += this.Item_Click;

            this.ResetPassItem = new MenuItem();
            this.ResetPassItem.Tag = DeviceTreeMenuOperation.ResetPass;
            this.ResetPassItem.Click += this.Item_Click;

            this.TimeSyncItem = new MenuItem();
            this.TimeSyncItem.Tag = DeviceTreeMenuOperation.SyncTimeByReqest;
            this.TimeSyncItem.Click += this.Item_Click;

            this.TreeCollapseItem = new MenuItem();
            this.TreeCollapseItem.Tag = DeviceTreeMenuOperation.TreeCollapse;
            this.TreeCollapseItem.Click += this.Item_Click;

            this.TreeExpandItem = new MenuItem();
            this.TreeExpandItem.Tag = DeviceTreeMenuOperation.TreeExpand;
            this.TreeExpandItem.Click += this.Item_Click;
        }

        /// <summary>
        /// Turns a click into a Callback call. A generic operation such as Delete is replaced by a
        /// type-specific one when the recorded entry's type has a mapping; otherwise the generic
        /// value passes through unchanged.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if (Callback != null)
            {
                // Every item built in the constructor carries a DeviceTreeMenuOperation in its
                // Tag, so this cast holds only for those items; a sender with no such Tag would
                // fail here.
                DeviceTreeMenuOperation oper = (DeviceTreeMenuOperation)(sender as MenuItem).Tag;
                // With no recorded entry the operation is sent as-is. That covers AddDevice from
                // the empty-space menu.
                if (_deviceItem != null)
                {
                    // ReadBase on an Sti entry stays ReadBase, while a Razdel entry becomes
                    // ReadBaseRazdel. Types not listed, such as Slot or GroupRele, also reach the
                    // callback as plain ReadBase, so the callback must look at item.Typ to tell
                    // them apart.
                    if (oper == DeviceTreeMenuOperation.ReadBase)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.ReadBase; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.ReadBaseRazdel; break;
                            case DeviceTreeItemTyp.Rcd: oper = DeviceTreeMenuOperation.ReadBasePkp; break;
                        }
                    else if (oper == DeviceTreeMenuOperation.WriteBase)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.WriteBase; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.WriteBaseRazdel; break;
                            case DeviceTreeItemTyp.Rcd: oper = DeviceTreeMenuOperation.WriteBasePkp; break;
                        }
                    else if (oper == DeviceTreeMenuOperation.Delete)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.DeleteSti; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.DeleteRazdel; break;
                            case DeviceTreeItemTyp.Rcd: oper = DeviceTreeMenuOperation.DeleteRcd; break;
                            case DeviceTreeItemTyp.Slot: oper = DeviceTreeMenuOperation.DeleteSlot; break;
                        }
                    else if (oper == DeviceTreeMenuOperation.ReadTemplate)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.ReadTemplateSti; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.ReadTemplateRazdel; break;
                            case DeviceTreeItemTyp.Rcd: oper = DeviceTreeMenuOperation.ReadTemplateRcd; break;
                        }
                    else if (oper == DeviceTreeMenuOperation.WriteTemplate)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.WriteTemplateSti; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.WriteTemplateRazdel; break;
                            case DeviceTreeItemTyp.Rcd: oper = DeviceTreeMenuOperation.WriteTemplateRcd; break;
                        }
                    else if (oper == DeviceTreeMenuOperation.PropView)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.PropViewSti; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.PropViewRazdel; break;
                        }
                    else if (oper == DeviceTreeMenuOperation.Command)
                        switch (_deviceItem.Typ)
                        {
                            case DeviceTreeItemTyp.Sti: oper = DeviceTreeMenuOperation.CommandSti; break;
                            case DeviceTreeItemTyp.Razdel: oper = DeviceTreeMenuOperation.CommandRazdel; break;
                            case DeviceTreeItemTyp.Rcd: oper = DeviceTreeMenuOperation.CommandRcd; break;
                            case DeviceTreeItemTyp.Slot: oper = DeviceTreeMenuOperation.CommandSlot; break;
                        }
                }

                // Operations with no mapping, such as MakeMaster, WriteSoftAsSti, Restart or
                // TreeExpand, arrive with their constructor Tag value.
                Callback(oper, _deviceItem);
            }
        }

        /// <summary>
        /// Rebuilds the menu contents for the given entry and opens it. Passing null gives the same
        /// menu as an Unknow entry: only the add-hub item.
        /// </summary>
        public void ShowMenu(DeviceTreeItem item)
        {
            // Stored before the menu opens, so Item_Click can send this entry to the callback
            // later.
            _deviceItem = item;

            // Clearing first means each cached item is added at most once per opening. Separators
            // are created anew each time because they are not cached.
            this.Items.Clear();

            // A null entry is treated as Unknow, so the switch below never reads Typ from null.
            DeviceTreeItemTyp typ = _deviceItem == null ? DeviceTreeItemTyp.Unknow : _deviceItem.Typ;
            switch (typ)
            {
                case DeviceTreeItemTyp.Unknow:
                // Any type without its own case falls here with Unknow and also gets only the
                // add-hub item.
                default:
                    // Headers are looked up on every call rather than once in the constructor.
                    // FindResource throws when the key is missing, so every key used here must
                    // exist in the application resources.
                    this.AddDeviceItem.Header = Application.Current.FindResource("addHub").ToString();
                    this.Items.Add(this.AddDeviceItem);
                    break;

                case DeviceTreeItemTyp.Sti:
                    // The Sti menu is the fullest. Every header it shows is refreshed first,
                    // because the same item objects may have been given other headers by a
                    // different case.
                    this.RefreshPcnStateItem.Header = Application.Current.FindResource("updateStatusOfConnectionsToServer").ToString();
                    this.AddDeviceItem.Header = Application.Current.FindResource("addHub").ToString();
                    this.AddRazdelItem.Header = Application.Current.FindResource("addPartition").ToString();
                    this.AddSlotItem.Header = Application.Current.FindResource("installExtensionModule").ToString();
                    this.WriteBaseItem.Header = Application.Current.FindResource("writeConfiguration").ToString();
                    this.ReadBaseItem.Header = Application.Current.FindResource("readConfiguration").ToString();
                    this.CommandItem.Header = Application.Current.FindResource("runCommand").ToString();
                    this.WriteInterfaceItem.Header = Application.Current.FindResource("writeInterfaceConfiguration").ToString();
                    this.WriteGroupReleItem.Header = Application.Current.FindResource("writeReleControl").ToString();
                    this.WriteTemplateItem.Header = Application.Current.FindResource("savePreset").ToString();
                    this.ReadTemplateItem.Header = Application.Current.FindResource("downloadPreset").ToString();
                    this.RestartItem.Header = Application.Current.FindResource("rebootDevice").ToString();
                    this.WriteSoftItem.Header = Application.Current.FindResource("writeFirmware").ToString();
                    this.FactoryItem.Header = Application.Current.FindResource("resetConfiguration").ToString();
                    this.ResetPassItem.Header = Application.Current.FindResource("resetPasswordOnCommunication").ToString();
                    this.TimeSyncItem.Header = Application.Current.FindResource("setTime").ToString();
                    this.DeleteItem.Header = Application.Current.FindResource("delete").ToString();
                    this.PropItem.Header = Application.Current.FindResource("properties").ToString();
                    this.TreeExpandItem.Header = Application.Current.FindResource("treeExpand").ToString();
                    this.TreeCollapseItem.Header = Application.Current.FindResource("treeCollapse").ToString();

                    // The refresh item appears only when the configured connection type string
                    // equals the text form of Pcn or PcnSocket. Any other value, including an
                    // empty one, hides it.
                    if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.Pcn) || Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.PcnSocket))
                        this.Items.Add(this.RefreshPcnStateItem);
                    this.Items.Add(this.AddDeviceItem);
                    this.Items.Add(this.AddRazdelItem);
                    this.Items.Add(this.AddSlotItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.WriteBaseItem);
                    this.Items.Add(this.ReadBaseItem);
                    // CommandItem is added only when the application language name is exactly
                    // "ru-RU". This same check appears in the Razdel, Rcd and Slot cases.
                    if (App.Language.Name == "ru-RU")
                        this.Items.Add(this.CommandItem);
                    this.Items.Add(this.WriteInterfaceItem);
                    this.Items.Add(this.WriteGroupReleItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.WriteTemplateItem);
                    this.Items.Add(this.ReadTemplateItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.RestartItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.WriteSoftItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.FactoryItem);
                    this.Items.Add(this.ResetPassItem);
                    this.Items.Add(this.TimeSyncItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.DeleteItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.PropItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.TreeExpandItem);
                    this.Items.Add(this.TreeCollapseItem);
                    break;

                case DeviceTreeItemTyp.Razdel:
                    // The Razdel menu omits device-level actions such as restart, firmware and
                    // factory reset, and offers AddRcdItem instead of adding devices or slots.
                    this.AddRcdItem.Header = Application.Current.FindResource("addPeripheral").ToString();
                    this.WriteBaseItem.Header = Application.Current.FindResource("writeConfiguration").ToString();
                    this.ReadBaseItem.Header = Application.Current.FindResource("readConfiguration").ToString();
                    this.CommandItem.Header = Application.Current.FindResource("runCommand").ToString();
                    this.WriteTemplateItem.Header = Application.Current.FindResource("savePreset").ToString();
                    this.ReadTemplateItem.Header = Application.Current.FindResource("downloadPreset").ToString();
                    this.DeleteItem.Header = Application.Current.FindResource("delete").ToString();
                    this.PropItem.Header = Application.Current.FindResource("properties").ToString();
                    
                    this.Items.Add(this.AddRcdItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.WriteBaseItem);
                    this.Items.Add(this.ReadBaseItem);
                    if (App.Language.Name == "ru-RU")
                        this.Items.Add(this.CommandItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.WriteTemplateItem);
                    this.Items.Add(this.ReadTemplateItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.DeleteItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.PropItem);
                    break;

                case DeviceTreeItemTyp.Rcd:
                    this.MakeMasterItem.Header = Application.Current.FindResource("makeMaster").ToString();
                    this.WriteBaseItem.Header = Application.Current.FindResource("writeConfiguration").ToString();
                    this.ReadBaseItem.Header = Application.Current.FindResource("readConfiguration").ToString();
                    this.CommandItem.Header = Application.Current.FindResource("runCommand").ToString();
                    this.WriteTemplateItem.Header = Application.Current.FindResource("savePreset").ToString();
                    this.ReadTemplateItem.Header = Application.Current.FindResource("downloadPreset").ToString();
                    this.WriteSoftItem.Header = Application.Current.FindResource("writeFirmware").ToString();
                    // WriteSoftAsStiItem is given the same header resource as WriteSoftItem, so
                    // both read the same way. Only one of them is added for a given Rcd entry.
                    this.WriteSoftAsStiItem.Header = Application.Current.FindResource("writeFirmware").ToString();
                    this.DeleteItem.Header = Application.Current.FindResource("delete").ToString();

                    // If the entry is not a DeviceTreeItemRcd or has no model, rcd_model_ret stays
                    // null and the general branch below is taken.
                    DeviceTreeItemRcd rcd = item as DeviceTreeItemRcd;
                    MirevelDeviceModel rcd_model_ret = null;
                    // The model found at the entry's address decides the layout. For example, a
                    // D069 model gets only the firmware-as-Sti item and Delete.
                    if (rcd != null && item.Model != null)
                        rcd_model_ret = item.Model.GetModelByAddr(rcd.Adr);
                    if (rcd_model_ret != null && rcd_model_ret.Typ == MirevelDeviceTyp.D069)
                    {
                        this.Items.Add(this.WriteSoftAsStiItem);
                        this.Items.Add(new Separator());
                        this.Items.Add(this.DeleteItem);
                    }
                    else
                    {
                        // All models other than D069 get MakeMaster, base read/write, firmware and
                        // Delete. The command and template section is added only when the check
                        // below passes.
                        this.Items.Add(this.MakeMasterItem);
                        this.Items.Add(new Separator());
                        this.Items.Add(this.WriteBaseItem);
                        this.Items.Add(this.ReadBaseItem);
                        // When the lookup returned no model, the node is treated like any model
                        // other than D111.
                        if (rcd_model_ret == null || rcd_model_ret.Typ != MirevelDeviceTyp.D111)
                        {
                            if (App.Language.Name == "ru-RU")
                                this.Items.Add(this.CommandItem);
                            this.Items.Add(new Separator());
                            this.Items.Add(this.WriteTemplateItem);
                            this.Items.Add(this.ReadTemplateItem);
                            this.Items.Add(new Separator());
                        }
                        this.Items.Add(this.WriteSoftItem);
                        this.Items.Add(new Separator());
                        this.Items.Add(this.DeleteItem);
                    }
                    break;

                // GroupRele entries get only base read/write and the group relay write, with no
                // separators and no Delete. Their ReadBase and WriteBase reach the callback
                // unmapped.
                case DeviceTreeItemTyp.GroupRele:
                    this.WriteBaseItem.Header = Application.Current.FindResource("writeConfiguration").ToString();
                    this.ReadBaseItem.Header = Application.Current.FindResource("readConfiguration").ToString();
                    this.WriteGroupReleItem.Header = Application.Current.FindResource("writeReleControl").ToString();

                    this.Items.Add(this.WriteBaseItem);
                    this.Items.Add(this.ReadBaseItem);
                    this.Items.Add(this.WriteGroupReleItem);
                    break;

                // Slot entries have no template or property items. Their ReadBase and WriteBase
                // pass through unmapped, while Delete and Command map to the Slot variants.
                case DeviceTreeItemTyp.Slot:
                    this.WriteBaseItem.Header = Application.Current.FindResource("writeConfiguration").ToString();
                    this.ReadBaseItem.Header = Application.Current.FindResource("readConfiguration").ToString();
                    this.CommandItem.Header = Application.Current.FindResource("runCommand").ToString();
                    this.DeleteItem.Header = Application.Current.FindResource("delete").ToString();

                    this.Items.Add(this.WriteBaseItem);
                    this.Items.Add(this.ReadBaseItem);
                    if (App.Language.Name == "ru-RU")
                        this.Items.Add(this.CommandItem);
                    this.Items.Add(new Separator());
                    this.Items.Add(this.DeleteItem);
                    break;
            }

            // Setting IsOpen shows the menu that was just filled; without it, ShowMenu would only
            // rebuild the items.
            this.IsOpen = true;
        }
    }
}
