/*
 * Builds and maintains a WPF tree of hubs, each holding relay-group, partition, device and slot
 * child nodes, from the models held by a device manager. It turns tree selections and menu
 * commands into operations on those models. Init stores the two managers and fills the tree
 * through AddDevice. After that, model changes go through UpdateDeviceEntire or
 * UpdateDeviceInTree, which recompute and save or just rebuild the hub's node while the static
 * TreeStructureBlocked flag mutes selection events. Toolbar commands and the context menu both end
 * in OnMenuCallback, which reads the hub from the clicked node or from the manager's Current, set
 * by selection changes. A DispatcherTimer polls the PCN manager's refresh flag while a server
 * state refresh is pending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using SolteRex;
using System.Windows.Threading;

namespace TelroLio
{
    public partial class DeviceTreeControl : UserControl
    {
        /// <summary>
        /// Created once in the constructor. Its Callback is OnMenuCallback, so choices made in the
        /// context menu run through the same switch as the public *_Executed toolbar methods.
        /// </summary>
        private DeviceTreeContextMenu _contextMenu;
        /// <summary>
        /// Set only by Init. It holds the hub list, the Current hub used by the hub-level
        /// operations, and the multi-selection state. The methods below dereference it without
        /// checks, so Init must run before selection or menu events reach this control.
        /// </summary>
        private MirevelDeviceManager _manager;
        /// <summary>
        /// Used only by the PCN branch of the state refresh, through IsConnected,
        /// IsRefreshPcnState, PcnDevices and QueryNow, and by the tick handler that watches
        /// IsRefreshPcnState.
        /// </summary>
        private MirevelDeviceManagerPcn _managerPcn;
        /// <summary>
        /// Non-null exactly while a PCN refresh wait is running. OnMenuCallback uses it as a guard
        /// against starting a second wait, and the tick handler stops it, unhooks Tick and sets it
        /// back to null when the wait ends.
        /// </summary>
        private DispatcherTimer _timerWaitRefreshPcnState;
        /// <summary>
        /// Ticks left in the current wait. It is set to 300 when the timer is created, lowered by
        /// one on each tick, and reset to 0 once the timer is gone, so a new wait always starts
        /// from a full count.
        /// </summary>
        private int _timerWaitRefreshPcnStateCounter;

        public DeviceTreeControl()
        {
            // Must run first, because it creates the XAML-defined PART_treeView that the event
            // hookups below use.
            InitializeComponent();

            // No wait timer exists until a PCN state refresh is requested from the menu.
            _timerWaitRefreshPcnState = null;
            _timerWaitRefreshPcnStateCounter = 0;

            // The context menu only reports the chosen operation and the clicked node. All work
            // happens in OnMenuCallback.
            _contextMenu = new DeviceTreeContextMenu();
            _contextMenu.Callback = OnMenuCallback;

            // Single selection drives the Current hub and the selection event, multi-selection
            // builds the multi-hub set in the manager, and the right-click event opens the context
            // menu for the clicked node.
            PART_treeView.OnSelChanged += PART_treeView_OnSelChanged;
            PART_treeView.OnMultiSelChanged += PART_treeView_OnMultiSelChanged;
            PART_treeView.OnContexMenu += PART_treeView_OnContexMenu;

            PART_treeView.IconSize = 24;
        }

        /// <summary>
        /// Handlers receive the selected model, the node kind, a number and a multi-selection flag.
        /// The number is the partition number for partition nodes, the device address for device
        /// nodes, and 0 for hub, relay group, slot, multi-hub and empty selections.
        /// </summary>
        public event DeviceTreeSelectionChangedHandler OnDeviceTreeSelectionChanged;


        /// <summary>
        /// Handlers are called before Current is updated. A handler that reads _manager.Current
        /// during the event therefore still sees the previously selected hub, not the one just
        /// chosen.
        /// </summary>
        private void RaiseEventDeviceTreeSelectionChanged(MirevelDeviceModel model, DeviceTreeItemTyp itemType, int adr,bool isMultipleSel)
        {
            // Nothing is raised while TreeStructureBlocked is set. For a device inside a hub,
            // Current becomes the owning hub (DeviceSti), so hub-level operations always act on
            // the hub.
            if (OnDeviceTreeSelectionChanged != null && !MirevelDeviceModel.TreeStructureBlocked)
            {
                OnDeviceTreeSelectionChanged(model, itemType, adr, isMultipleSel);

                if (model!=null)
                {
                    _manager.Current = model.DeviceSti!=null ? model.DeviceSti : model;
                }
                else
                {
                    // A null model, sent when the tree has no selection, clears Current. The
                    // hub-level menu operations that read Current then show their no-hub error
                    // instead of acting.
                    _manager.Current = null;
                }
            }
        }


        /// <summary>
        /// Replaces the whole tree with two fixed sample items, the second holding two children.
        /// These nodes carry no DeviceTreeItem in Tag, so selecting one falls through every cast in
        /// PART_treeView_OnSelChanged and reaches its trace branch.
        /// </summary>
        public void CreateTestTree()
        {
            // Removes every existing hub node before the sample items are added.
            PART_treeView.ClearAll();

            TreeViewItemEx item1 = new TreeViewItemEx();
            item1.Header = "Элемент 1";
            // Only the first sample item gets an icon, loaded from a relative image path. The
            // others show text only.
            item1.Icon = ResourcesWpf.LoadImage("Images\\image_1.png").Source;

            TreeViewItemEx item2 = new TreeViewItemEx();
            item2.Header = "Элемент 2";
    
            TreeViewItemEx item2_1 = new TreeViewItemEx();
            item2_1.Header = "Элемент 2.1";

            TreeViewItemEx item2_2 = new TreeViewItemEx();
            item2_2.Header = "Элемент 2.2";

            item2.AddItem(item2_1);
            item2.AddItem(item2_2);
    
            PART_treeView.AddItem(item1);
            PART_treeView.AddItem(item2);
        }


        /// <summary>
        /// Stores both managers and then adds one hub node per model in manager.Models. AddDevice
        /// inserts each node by ascending serial, so the tree order does not depend on the order of
        /// the manager's list.
        /// </summary>
        public void Init(MirevelDeviceManager manager, MirevelDeviceManagerPcn managerPcn)
        {
            _manager = manager;
            _managerPcn = managerPcn;

            // The loop runs with events still connected, so nodes restored as selected by
            // AddDevice can raise selection changes that read _manager, which is already set
            // above.
            foreach (MirevelDeviceModel model in manager.Models)
            {
                try
                {
                    // An exception from AddDevice is caught per model and shown with that model's
                    // serial and a hint that names its XML file under the devices folder.
                    AddDevice(model);
                }
                catch (Exception ex)
                {
                    // The loop stops at the first hub that fails to load, so the hubs after it are
                    // not shown.
                    WindowMessageBox.ShowError("Ошибка добавления устройства №" + model.Serial.ToString() + ": " + ex.Message + " Вы можете исправить это удалив файл \\devices\\" + model.Serial.ToString() + ".xml при закрытом конфигураторе, а затем создать устройство заново и прочитать его конфигурацию.");
                    break;
                }
            }

        }

        /// <summary>
        /// Same as the context menu's add-device entry with no target node. The check that refuses
        /// additions in a configurator run from the administrator therefore also applies here.
        /// </summary>
        public void ItemNew_Executed()
        {
            OnMenuCallback(DeviceTreeMenuOperation.AddDevice, null);
        }

        /// <summary>
        /// Reads the configuration for the selected node: a partition node reads one partition, a
        /// device node reads one device, and any other selection reads the whole hub. With no
        /// usable selection it shows an error instead.
        /// </summary>
        public void ReadConf_Executed()
        {
            // Partition and device nodes come back as themselves. Slot and relay group nodes come
            // back as their hub, so they trigger a full read.
            DeviceTreeItem tiSel = GetSelectedRWConfItem();
            if (tiSel != null)
            {
                // The partition type is tested before the device type, and anything else becomes a
                // full read. The full read ignores tiSel and acts on _manager.Current, which the
                // selection has already set to the owning hub.
                if (tiSel is DeviceTreeItemRazdel)
                {
                    OnMenuCallback(DeviceTreeMenuOperation.ReadBaseRazdel, tiSel);
                }
                else if (tiSel is DeviceTreeItemRcd)
                {
                    OnMenuCallback(DeviceTreeMenuOperation.ReadBasePkp, tiSel);
                }
                else
                {
                    OnMenuCallback(DeviceTreeMenuOperation.ReadBase, tiSel);
                }
            }
            else
            {
                // Reached only when no node in the first three tree levels is selected.
                WindowMessageBox.ShowError(Application.Current.FindResource("deviceNotSel").ToString());
            }
        }

        /// <summary>
        /// Mirror of ReadConf_Executed for writing. The full-hub branch goes through ShowWriteConf,
        /// which also acts on _manager.Current and runs the never-read confirmation.
        /// </summary>
        public void WriteConf_Executed()
        {
            // Same choice of target as the read command: partition and device nodes limit the
            // write, and anything else writes the whole hub.
            DeviceTreeItem tiSel = GetSelectedRWConfItem();
            if (tiSel != null)
            {
                if (tiSel is DeviceTreeItemRazdel)
                {
                    OnMenuCallback(DeviceTreeMenuOperation.WriteBaseRazdel, tiSel);
                }
                else if (tiSel is DeviceTreeItemRcd)
                {
                    OnMenuCallback(DeviceTreeMenuOperation.WriteBasePkp, tiSel);
                }
                else
                {
                    OnMenuCallback(DeviceTreeMenuOperation.WriteBase, tiSel);
                }
            }
            else
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("deviceNotSel").ToString());
            }
        }


        /// <summary>
        /// Loads a template into the selected node, searching three tree levels. A selected hub
        /// returns at once after the hub-template load. A selected partition at level two or device
        /// at level three loads a partition or device template, and ok carries the break outward.
        /// Nodes deeper than level three are not examined.
        /// </summary>
        public void LoadTemplate_Executed()
        {
            bool ok = false;
            // The search runs over every hub node in tree order and stops at the first selected
            // node it accepts.
            foreach (TreeViewItemEx item1 in PART_treeView.Items)
            {
                if (item1.IsSelected)
                {
                    // Hub nodes hand their DeviceTreeItem to the hub-template case, which edits
                    // item.Model, saves it and rebuilds the node.
                    OnMenuCallback(DeviceTreeMenuOperation.ReadTemplateSti, item1.Tag as DeviceTreeItem);
                    return;
                }

                // Level-two nodes are partitions, the relay group and the slot, as built by
                // AddDevice.
                foreach (TreeViewItemEx item2 in item1.Items)
                {
                    if (item2.IsSelected)
                    {
                        DeviceTreeItem tiRazdel = item2.Tag as DeviceTreeItem;
                        // Only Razdel and Rcd nodes at these levels have templates. Other kinds
                        // are skipped, and the search goes on through the rest of the tree.
                        if (tiRazdel.Typ != DeviceTreeItemTyp.Razdel) continue;
                        // The partition node is passed on. The template case looks up the
                        // partition's own model through GetModelByRazdel.
                        OnMenuCallback(DeviceTreeMenuOperation.ReadTemplateRazdel, tiRazdel);
                        ok = true;
                        break;
                    }

                    // Level-three nodes are the devices inside each partition.
                    foreach (TreeViewItemEx item3 in item2.Items)
                    {
                        if (item3.IsSelected)
                        {
                            DeviceTreeItem tiDevice = item3.Tag as DeviceTreeItem;
                            if (tiDevice.Typ != DeviceTreeItemTyp.Rcd) continue;
                            OnMenuCallback(DeviceTreeMenuOperation.ReadTemplateRcd, tiDevice);
                            ok = true;
                            break;
                        }

                    }
                    // The flag is needed because break leaves only the innermost loop. It is
                    // checked at each outer level so that one found node ends the whole search.
                    if (ok) break;

                }
                if (ok) break;
            }
        }

        /// <summary>
        /// Maps the selected node to a delete operation with the same three-level search as
        /// LoadTemplate_Executed: hub, partition or slot at level two, or peripheral at level
        /// three. The routed command is marked handled in every case and keyboard focus returns to
        /// this control.
        /// </summary>
        private void ItemDel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool ok = false;
            foreach (TreeViewItemEx item1 in PART_treeView.Items)
            {
                if (item1.IsSelected)
                {
                    // A selected hub ends the outer loop directly with break, so no flag is needed
                    // for this branch.
                    OnMenuCallback(DeviceTreeMenuOperation.DeleteSti, item1.Tag as DeviceTreeItem);
                    break;
                }

                // Only partition and slot nodes at this level map to a delete. Other selected
                // level-two nodes fall through to the continue below.
                foreach (TreeViewItemEx item2 in item1.Items)
                {
                    if (item2.IsSelected)
                    {
                        DeviceTreeItem tiRazdel = item2.Tag as DeviceTreeItem;
                        if (tiRazdel.Typ == DeviceTreeItemTyp.Razdel)
                        {
                            // The partition case itself refuses partition 0 and asks for
                            // confirmation before deleting anything.
                            OnMenuCallback(DeviceTreeMenuOperation.DeleteRazdel, tiRazdel);
                            ok = true;
                            break;
                        }
                        else if (tiRazdel.Typ == DeviceTreeItemTyp.Slot)
                        {
                            // The slot case removes the module and resets the hub's DVN protocol.
                            OnMenuCallback(DeviceTreeMenuOperation.DeleteSlot, tiRazdel);
                            ok = true;
                            break;
                        }
                        // Partition nodes delete a partition and slot nodes delete a slot. Other
                        // second-level nodes, such as the relay group, cannot be deleted from
                        // here.
                        continue;
                    }

                    // Only device nodes at level three lead to a delete. The address-0 and
                    // master-device checks happen inside the DeleteRcd case.
                    foreach (TreeViewItemEx item3 in item2.Items)
                    {
                        if (item3.IsSelected)
                        {
                            DeviceTreeItem tiDevice = item3.Tag as DeviceTreeItem;
                            if (tiDevice.Typ != DeviceTreeItemTyp.Rcd) continue;
                            OnMenuCallback(DeviceTreeMenuOperation.DeleteRcd, tiDevice);
                            ok = true;
                            break;
                        }

                    }
                    if (ok) break;
                }
                if (ok) break;
            }
            // Set even when nothing was selected or deleted, so the routed command stops here
            // either way.
            e.Handled = true;
            this.Focus();
        }

        /// <summary>
        /// Select-all command: the tree's multi-select marks every node, and the command is then
        /// marked handled.
        /// </summary>
        private void ItemSel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Selection changes that result go through the tree's own multi-selection handling.
            PART_treeView.MultiSelectAll();
            e.Handled = true;
            this.Focus();
        }

        /// <summary>
        /// Returns the selected hub, partition or device. A selected node of any other kind falls
        /// back to its hub, so the read/write actions always have a target.
        /// </summary>
        private DeviceTreeItem GetSelectedRWConfItem()
        {
            foreach (TreeViewItemEx item1 in PART_treeView.Items)
            {
                if (item1.IsSelected)
                {
                    // A hub node is returned as is, for a whole-hub operation.
                    return item1.Tag as DeviceTreeItem;
                }

                foreach (TreeViewItemEx item2 in item1.Items)
                {
                    if (item2.IsSelected)
                    {
                        if (item2.Tag is DeviceTreeItemRazdel)
                        {
                            return item2.Tag as DeviceTreeItem;
                        }
                        else
                        {
                            // Slot and relay group nodes are not partial read/write targets, so
                            // the hub node's item is returned instead.
                            return item1.Tag as DeviceTreeItem;
                        }
                    }

                    foreach (TreeViewItemEx item3 in item2.Items)
                    {
                        if (item3.IsSelected)
                        {
                            if (item3.Tag is DeviceTreeItemRcd)
                            {
                                return item3.Tag as DeviceTreeItem;
                            }
                            else
                            {
                                // A level-three node that is not a device falls back to the hub,
                                // like the level-two case above.
                                return item1.Tag as DeviceTreeItem;
                            }
                        }
                    }
                }
            }
            // Null means nothing in the first three levels is selected. Both callers then show the
            // device-not-selected error.
            return null;
        }



        /// <summary>
        /// Opens the context menu for the right-clicked node. A click on no node still opens it,
        /// with a null target, and the menu itself decides what to show for that case.
        /// </summary>
        private void PART_treeView_OnContexMenu(TreeViewItemEx item)
        {
            if (item == null)
            {
                // Returns early so item.Tag is never read through a null item.
                _contextMenu.ShowMenu(null);
                return;
            }

            _contextMenu.ShowMenu(item.Tag as DeviceTreeItem);
        }

        /// <summary>
        /// Adds a hub node for a newly created model. A null model, which Add can return when
        /// nothing is created, adds nothing. The SelectDevice(null) call only scrolls the current
        /// selection into view; it does not select the new hub.
        /// </summary>
        public void OnModelAdded(MirevelDeviceModel model)
        {
            if (model != null)
            {
                AddDevice(model);
                // The new hub node is selected only if its stored TreeStructure says so, because
                // AddDevice restores selection from there.
                SelectDevice(null);
            }
        }

        /// <summary>
        /// Creates a hub model from a chosen template, or from a type and serial, and adds its
        /// node. With a fixed type, the dialog is locked to that type and serial. The result is the
        /// new model, or null when the dialog is cancelled or Add creates nothing.
        /// </summary>
        public MirevelDeviceModel OnAddDevice( MirevelDeviceTyp typFixed = MirevelDeviceTyp.undef, uint serialFixed = 0, bool hideDialog = false)
        {
            MirevelDeviceModel model = null;
            // The dialog is created even when hideDialog is true, because its SelectedDevice,
            // Serial and SelectedTemplate properties carry the values used below.
            WindowAddPart wap = new WindowAddPart(DeviceTreeItemTyp.Sti,MirevelDeviceTyp.undef);

            if (typFixed == MirevelDeviceTyp.undef)
            {
                // With no fixed type, the last type the user added, kept in the program config, is
                // preselected.
                wap.SelectedDevice = Program.Config.TypLastAdded;
            }
            else
            {
                wap.Title = "Найдено новое подключение";
                wap.SelectedDevice = typFixed;
                wap.Serial = serialFixed;
                // Both editors are disabled, so the user can only accept or cancel the fixed type
                // and serial.
                wap.PART_comboDeviceTyp.IsEnabled = false;
                wap.PART_textEditSerial.IsEnabled = false;
            }

            // With hideDialog set the dialog is never shown, and the values preset on wap are used
            // as if the user had confirmed them.
            if (hideDialog || wap.ShowDialog() == true)
            {
                uint serial = wap.Serial;

                // Looked up before Add. If Add returns null, for example for an existing serial,
                // the existing hub is selected instead.
                MirevelDeviceModel existingModel = _manager.Search(serial);

                // Stored before Add so the next dialog preselects it. The non-template branch
                // below also reads the type back from this config value.
                Program.Config.TypLastAdded = wap.SelectedDevice;

                // The chosen template object is changed in place: its own serial and its version
                // and SN block serials are rewritten to the new serial before Add uses it.
                if (wap.SelectedTemplate != null)
                {
                    // Old Livi templates without SnChange take the template's original serial
                    // before the serial is replaced with the new one.
                    if (wap.SelectedTemplate.Config.BlockDvn != null &&
                         wap.SelectedTemplate.Config.BlockDvn.Proto == MirevelProto.ProtoLivi &&
                         wap.SelectedTemplate.Config.BlockDvn.Livi.SnChange == 0//Livi.SnChange дополнительная защита от незаписанных старых шаблонов (без параметра snWrite)
                        )
                    {
                        wap.SelectedTemplate.Config.BlockDvn.Livi.SnChange = wap.SelectedTemplate.Serial;
                    }

                    wap.SelectedTemplate.Serial = serial;
                    // The version and SN blocks are optional in a template, so each one is checked
                    // for null before it is written.
                    if (wap.SelectedTemplate.Config.BlockVersion != null)
                    {
                        wap.SelectedTemplate.Config.BlockVersion.Serial = serial;
                    }
                    if (wap.SelectedTemplate.Config.BlockSn != null)
                    {
                        // DeviceSerial is set to 0 and the new serial is stored as
                        // NativeDeviceSerial.
                        wap.SelectedTemplate.Config.BlockSn.DeviceSerial = 0;
                        wap.SelectedTemplate.Config.BlockSn.NativeDeviceSerial = serial;
                    }
                    // The model is built from the edited template's configuration instead of from
                    // a bare type and serial.
                    model = _manager.Add(wap.SelectedTemplate, true, true);
                }
                else
                {
                    // The type comes from the config value set above, which equals
                    // wap.SelectedDevice at this point.
                    model = _manager.Add(Program.Config.TypLastAdded, serial, true, true);
                }

                // Adds the node for a new model. A null result adds nothing here, and the existing
                // hub, if any, is selected next.
                OnModelAdded(model);

                // Example: entering serial 120 when hub 120 already exists leaves model null and
                // existingModel set, so hub 120 is selected instead of a new one being created.
                if (model == null && existingModel!=null)
                {
                    SelectDevice(existingModel);
                }
            }
            return model;
        }

        /// <summary>
        /// The timer ticks every 100 ms from a counter of 300, giving a wait of about 30 seconds.
        /// It stops early once the manager clears IsRefreshPcnState. When the counter runs out, the
        /// splash is hidden and the user is told the refresh is still running.
        /// </summary>
        private void OnTimerWaitRefreshPcnState(object sender, EventArgs e)
        {
            if (_timerWaitRefreshPcnState != null)
            {
                // Counting down from 300 at 100 ms per tick: after 150 ticks the counter is 150,
                // and it reaches 0 after about 30 seconds.
                _timerWaitRefreshPcnStateCounter -= 1;
                if (_timerWaitRefreshPcnStateCounter <= 0 || _managerPcn.IsRefreshPcnState==false)
                {
                    // Both ends of the wait, timeout and finished refresh, stop and unhook the
                    // timer and drop the reference. Dropping it is what allows OnMenuCallback to
                    // start a new refresh.
                    _timerWaitRefreshPcnState.Stop();
                    _timerWaitRefreshPcnState.Tick -= OnTimerWaitRefreshPcnState;
                    _timerWaitRefreshPcnState = null;
                }
            }

            if (_timerWaitRefreshPcnState == null)
            {
                // The splash shown by OnMenuCallback is hidden only here, whether the wait ended
                // early or by timeout.
                WindowLoading.SplashWindowHide();
            }
            // This check runs after the timer is torn down. On an early finish the counter is
            // still above zero, so no message is shown; it appears only on timeout.
            if (_timerWaitRefreshPcnStateCounter <= 0)
            {
                WindowMessageBox.ShowInformation("Время истекло, обновление состояний подключений еще выполняется");
            }

            if (_timerWaitRefreshPcnState == null)
            {
                // Reset after the timeout check. It is reset only when the timer is gone, so a
                // running wait keeps its count.
                _timerWaitRefreshPcnStateCounter = 0;
            }
        }

        /// <summary>
        /// Sets every hub node's model to offline for PCN state and reloads its icon through
        /// IconStiSelect. A hub still online over USB keeps the connected icon, because
        /// IconStiSelect also checks OnlineUsb.
        /// </summary>
        public  void CleanupOnlineAndExistStatusAfterOrBeforeDrasaren()
        {
            foreach (TreeViewItemEx item in PART_treeView.Items)
            {
                DeviceTreeItem tiProp = item.Tag as DeviceTreeItem;
                // Only the PCN state is reset. OnlineUsb is left as it is.
                tiProp.Model.OnlinePcn = MirevelOnline.Offline;
                tiProp.Node.Icon = ResourcesWpf.LoadImage(IconStiSelect(tiProp.Model)).Source;
            }
        }

        //   menu handle
        public void OnMenuCallback(DeviceTreeMenuOperation oper, DeviceTreeItem item)
        {
     
            switch (oper)
            {
                case DeviceTreeMenuOperation.RefreshPcnState:
                    {
                        // The refresh depends on the configured connection type string. For any
                        // connection type other than the two handled here, the case does nothing.
                        if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.TypePCN))
                        {
                            if (_managerPcn.IsConnected)
                            {
                                // A refresh that is still running, or a wait timer that is still
                                // alive, blocks a new refresh. This prevents two timers and two
                                // cleared device lists.
                                if (_managerPcn.IsRefreshPcnState || _timerWaitRefreshPcnState != null)
                                {
                                    WindowMessageBox.ShowInformation("Обновление состояний подключений к серверу уже выполняется");
                                    break;
                                }

                                // The splash shown here is hidden by the timer handler, not by
                                // this method.
                                WindowLoading.SplashWindowShow("Обновление состояний подключений...");

                                // The old server list is cleared and the refresh flag is set
                                // before QueryNow. The timer watches that flag to know when the
                                // answer has arrived.
                                _managerPcn.PcnDevices.Clear();
                                _managerPcn.IsRefreshPcnState = true;
                                // The method returns right after QueryNow. Completion is detected
                                // only by the timer seeing IsRefreshPcnState become false.
                                _managerPcn.QueryNow();

                                if (_timerWaitRefreshPcnState == null)
                                {
                                    // The guard above means no timer exists here, so a new timer
                                    // is always created with the full count of 300 ticks of 100
                                    // ms.
                                    _timerWaitRefreshPcnStateCounter = 300;
                                    _timerWaitRefreshPcnState = new DispatcherTimer();
                                    _timerWaitRefreshPcnState.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                    _timerWaitRefreshPcnState.Tick += OnTimerWaitRefreshPcnState;
                                    _timerWaitRefreshPcnState.Start();
                                }


                            }
                            else
                            {
                                WindowMessageBox.ShowInformation("Нет подключения к серверу");
                            }
                        }
                        else if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.TypeDrasaren))
                        {
                            // The serials of all hub nodes are collected as decimal strings. The
                            // same ToString form is used below to match the server's answer.
                            List<string> lstSern = new List<string>();
                            foreach (TreeViewItemEx treeItem in PART_treeView.Items)
                            {
                                DeviceTreeItem tiProp = treeItem.Tag as DeviceTreeItem;
                                lstSern.Add(tiProp.Model.Serial.ToString());
                            }

                            // A missing server base address stops the refresh before the splash is
                            // shown, so there is nothing to hide.
                            if (Program.Config.DrasarenBaseAddress == "")
                            {
                                WindowMessageBox.ShowInformation("Ошибка обновления состояния подключений: Адрес ASCSMOS сервера не заполнен");
                                break;
                            }

                            WindowLoading.SplashWindowShow("Обновление состояний подключений...");

                            string asResult = "";
                            MirevelComApiClient client = new MirevelComApiClient(MirevelComApiClient.GetCertificateFromStore(Program.Config.DrasarenCert, ref asResult));
                            // A non-empty asResult means the certificate lookup failed. Each
                            // failure path hides the splash before showing its error.
                            if (asResult != "")
                            {
                                WindowLoading.SplashWindowHide();
                                WindowMessageBox.ShowInformation("Ошибка обновления состояния подключений: " + asResult);
                                break;
                            }
                            client.SetBaseAddress(Program.Config.DrasarenBaseAddress);
     
                            if (!client.UpdateSession())
                            {
                                WindowLoading.SplashWindowHide();
                                WindowMessageBox.ShowInformation("Ошибка обновления состояния подключений: обновление сессии");
                                break;
                            }

                            string[] asOnline = null;
                            string[] asExist = null;
                            // The call fills two arrays of serial strings through ref parameters
                            // and returns 0 on success. Any other code is turned into a message by
                            // ProtoDrasaren.ErrorFromDrasaren.
                            int code = client.GetConnectionState(lstSern.ToArray(), ref asOnline, ref asExist);
                            if (code != 0 )
                            {
                                WindowLoading.SplashWindowHide();
                                WindowMessageBox.ShowInformation("Ошибка обновления состояния подключений: " + ProtoDrasaren.ErrorFromDrasaren(code));
                                break;
                            }
                            if (asOnline == null || asExist == null)
                            {
                                WindowLoading.SplashWindowHide();
                                WindowMessageBox.ShowInformation("Ошибка обновления состояния подключений: нет информации о состоянии");
                                break;
                            }

                            // Example: if the server lists "100" as online and "200" as existing,
                            // hubs 100, 200 and 300 are set to Online, Exist and Offline, and
                            // their icons become connected, disconnected and plain.
                            foreach (TreeViewItemEx treeItem in PART_treeView.Items)
                            {
                                DeviceTreeItem tiProp = treeItem.Tag as DeviceTreeItem;

                                // A serial found in the online list wins over the exist list. A
                                // serial in neither list is marked offline. Every hub node's icon
                                // is reloaded afterwards.
                                if (Array.IndexOf<string>(asOnline, tiProp.Model.Serial.ToString()) >= 0)
                                {
                                    tiProp.Model.OnlinePcn = MirevelOnline.Online;
                                }
                                else if (Array.IndexOf<string>(asExist, tiProp.Model.Serial.ToString()) >= 0)
                                {
                                    tiProp.Model.OnlinePcn = MirevelOnline.Exist;
                                }
                                else
                                {
                                    tiProp.Model.OnlinePcn = MirevelOnline.Offline;
                                }

                                tiProp.Node.Icon = ResourcesWpf.LoadImage(IconStiSelect(tiProp.Model)).Source;
                            }

                            // Reached only on success. Every error branch above hides the splash
                            // before its own break.
                            WindowLoading.SplashWindowHide();
                        }
                    }
                    break;

                case DeviceTreeMenuOperation.AddDevice:
                    // In a configurator started from the administrator tool, adding hubs is
                    // refused before any dialog appears.
                    if (_manager.IsRunFromAdministrator)
                    {
                        WindowMessageBox.ShowInformation("В Конфигураторе запущенном из Администратора невозможно добавлять устройства");
                        break;
                    }

                    // Called with the defaults: the dialog is shown and the type and serial are
                    // not fixed.
                    OnAddDevice();                   
                    break;


                case DeviceTreeMenuOperation.AddRazdel:
                    {
                        // item is the hub node the partition goes into and must not be null here.
                        MirevelDeviceModel subMod = item.Model;
                        // Leonardo and Korpus hubs never take partitions, whatever their
                        // configuration.
                        if (subMod.Typ == MirevelDeviceTyp.Leonardo || subMod.Typ == MirevelDeviceTyp.Korpus)
                        {
                            WindowMessageBox.ShowInformation( Application.Current.FindResource("sectionCannotAdd").ToString()+". "+ Application.Current.FindResource("sectionCannotAddTryPpk").ToString());
                            break;
                        }

                        // The hub's base partition number. The dialog and messages show absolute
                        // numbers, which are the tree's relative partition numbers plus this base.
                        int subRzspBaseAddr = subMod.PartiteGetSelfNumber();
     
                        // A hub type without an RS-485 child list cannot host peripherals, so it
                        // cannot have partitions either.
                        if (MirevelDeviceModelConst.GetChildsRs485(subMod.Typ) == null)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("sectionCannotAdd").ToString()+". "+ Application.Current.FindResource("liviNotSuppByHw").ToString());
                            break;
                        }

                        // The split-element check below applies to StiSkat hubs and to hubs whose
                        // partitions are visible.
                        if (subMod.Typ == MirevelDeviceTyp.StiSkat || subMod.IsPartitionsVisible())
                        {

                            if (subMod.Typ != MirevelDeviceTyp.Leonardo && subMod.Typ != MirevelDeviceTyp.Korpus )
                            {
                                // Collects, comma separated, the name of each kind of the hub's
                                // own elements that is not all in one partition: loops, radio
                                // sensors, keys and control outputs. With loops and keys split,
                                // the text is "шлейфов, ключей".
                                string sPartiteSlave = "";
                                if (subMod.IsAllInOneShls() == false)
                                {
                                    sPartiteSlave += "шлейфов";
                                }

                                if (subMod.IsAllInOneLiviSensors() == false)
                                {
                                    if (sPartiteSlave != "")
                                    {
                                        sPartiteSlave += ", ";
                                    }
                                    sPartiteSlave += "радиодатчиков";
                                }

                                if (subMod.IsAllInOneKeys() == false)
                                {
                                    if (sPartiteSlave != "")
                                    {
                                        sPartiteSlave += ", ";
                                    }
                                    sPartiteSlave += "ключей";
                                }

                                string sPartiteSlave2 = "";
                                bool isPartiteOEx = false;

                                // IsAllInOneOuts also returns detail text in sPartiteSlave2. It is
                                // added on a new line only when outputs are one of the split
                                // kinds.
                                if (subMod.IsAllInOneOuts(ref sPartiteSlave2) == false)
                                {
                                    if (sPartiteSlave != "")
                                    {
                                        sPartiteSlave += ", ";
                                    }
                                    sPartiteSlave += "выходов управления";
                                    isPartiteOEx = true;
                                }

                                // Any split kind blocks the new partition. The message names the
                                // kinds and the base number that their partition parameter must be
                                // set to.
                                if (sPartiteSlave != "")
                                {
                                    string sStr = "Для добавления раздела, установите параметр 'Раздел' всех собственных " + sPartiteSlave + " в " + subRzspBaseAddr.ToString() + ".";
                                    if (sPartiteSlave2 != "" && isPartiteOEx == true)
                                    {
                                        sStr += "\n" + sPartiteSlave2;
                                    }
                                    WindowMessageBox.ShowInformation(sStr);
                                    break;
                                }
                            }
                        }

                        // Filled by the approval call: the suggested partition and address plus
                        // the occupancy arrays used to validate the user's input.
                        int newRazdel;
                        int newAdr;
                        bool[] exRazdels, exDevices;

                        // The approval call gives the first free partition and address, plus
                        // occupancy arrays. The partition array is indexed 0..15 relative to the
                        // hub's base number, and the address array is indexed 1..16.
                        if (subMod.GetRazdelAddApproval(out newRazdel, out newAdr, out exRazdels, out exDevices) == false)
                            break;

                        WindowAddPart wap = new WindowAddPart(DeviceTreeItemTyp.Razdel, subMod.Typ);
                        // The dialog shows absolute partition numbers, so the base number is added
                        // here and subtracted again after input. With base 0, a free slot 3 shows
                        // as 3.
                        wap.Razdel = newRazdel + subRzspBaseAddr;
                        wap.Addr = newAdr;
                        wap.SelectedDevice = subMod.TypLastAdded;

                        // Nothing is changed when the dialog is cancelled. The model's last-added
                        // type is updated only on confirmation.
                        if (wap.ShowDialog() == true)
                        {
                            // The per-hub last-added type is used for the new partition's device
                            // and preselected the next time.
                            subMod.TypLastAdded = wap.SelectedDevice;
                            newAdr = wap.Addr;
                            int newRazdel2 = wap.Razdel - subRzspBaseAddr;
                            // The relative partition must be 0..15 before it indexes exRazdels.
                            // The address must be 1..16 before it indexes exDevices.
                            if (newRazdel2 < 0 || newRazdel2 >= 16)
                            {
                                WindowMessageBox.ShowError("Ошибка ввода раздела, значение за пределами диапазона [" + (1 + subRzspBaseAddr).ToString() + " - " + (15).ToString() + "]");
                                break;
                            }
                            if (exRazdels[newRazdel2] == true)
                            {
                                WindowMessageBox.ShowWarning("Раздел уже существует");
                                break;
                            }

                            // Example: an entry of 17 is rejected before exDevices is indexed, and
                            // an entry of 16 is checked against exDevices[16].
                            if (newAdr < 1 || newAdr >= 17)
                            {
                                WindowMessageBox.ShowError("Ошибка ввода адреса устройства, значение за пределами диапазона [1 - " + (16).ToString() + "]");
                                break;
                            }
                            // exDevices is indexed directly by the entered address.
                            if (exDevices[newAdr] == true)
                            {
                                WindowMessageBox.ShowWarning("Устройство с указанным адресом уже существует в разделе");
                                break;
                            }

                            // AddRazdel creates the partition together with its first device at
                            // the entered address and returns that device's model, which receives
                            // the template.
                            MirevelDeviceModel mRcd = subMod.AddRazdel(subMod.TypLastAdded, newRazdel2, newAdr);
                            if (wap.SelectedTemplate != null)
                            {
                                mRcd.ApplyTemplate(wap.SelectedTemplate, DeviceTreeItemTyp.Razdel);
                                // The template is applied twice, first as a partition and then,
                                // after its type is switched to Rcd, to the device. Note that this
                                // changes TemplateTyp on the selected template object itself.
                                wap.SelectedTemplate.TemplateTyp = DeviceTreeItemTyp.Rcd;
                                mRcd.ApplyTemplate(wap.SelectedTemplate, DeviceTreeItemTyp.Rcd);
                            }
                            // Recomputes RS-485, relays and partitions, saves, and rebuilds the
                            // hub's node so the new partition appears.
                            UpdateDeviceEntire(subMod);
                        }

                   
                    }
                    break;


                case DeviceTreeMenuOperation.AddSlot:
                    {
                        // item is the hub or slot node whose hub receives the module.
                        MirevelDeviceModel subMod = item.Model;
             
                        // Hub types with no slot list refuse a module before any dialog is shown.
                        if (MirevelDeviceModelConst.GetSlots(subMod.Typ).Count == 0)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("extensionModuleCannotInstalled").ToString());
                            break;
                        }


                        WindowAddPart wap = new WindowAddPart(DeviceTreeItemTyp.Slot, subMod.Typ);
                        // The last slot chosen, kept in the program config, is preselected and
                        // written back only on confirmation.
                        wap.SelectedSlot = Program.Config.SlotLastAdded;
                        wap.Title = "Модуль расширения";

                        if (wap.ShowDialog() == true)
                        {
                            Program.Config.SlotLastAdded = wap.SelectedSlot;

                            // isChg marks the DVN block dirty only when the protocol really
                            // changed, so an unchanged block is not rewritten.
                            bool isChg=false; //если меняется тип протокола, то перезапись DVN

                            // The chosen module sets the hub's DVN protocol: EKEY needs Radiodet
                            // and LIVI_RZE needs Rcd. For other modules, a StiLeonardo hub gets
                            // Leonardo, and any other hub gets MirevelSlave unless it is already
                            // on MirevelSlave, Livi or Rs485.
                            if (wap.SelectedSlot == MirevelSlot.UNSLOT_EKEY)
                            {
                                if (subMod.Config.BlockDvn.Proto != MirevelProto.ProtoRadiodet )
                                {
                                    subMod.Config.BlockDvn.Proto = MirevelProto.ProtoRadiodet;
                                    isChg = true;
                                }
                            }
                            else if ( wap.SelectedSlot == MirevelSlot.UNSLOT_LIVI_RZE)
                            {
                                // A Leonardo module and an RZE Livi device cannot be present
                                // together. A non-zero RZE address blocks this slot.
                                if (subMod.GetRzeAddr() == 0)
                                {
                                    if (subMod.Config.BlockDvn.Proto != MirevelProto.ProtoRcd)
                                    {
                                        subMod.Config.BlockDvn.Proto = MirevelProto.ProtoRcd;
                                        isChg = true;
                                    }
                                }
                                else
                                {
                                    WindowMessageBox.ShowInformation("Невозможно добавить UN Leonardo. Сначала удалите RZE Livi");
                                    // This break comes before the slot and protocol are written,
                                    // so the hub configuration stays as it was.
                                    break;
                                }
                            }
                            else if (subMod.Typ == MirevelDeviceTyp.StiLeonardo)
                            {
                                if (subMod.Config.BlockDvn.Proto != MirevelProto.ProtoLeonardo)
                                {
                                    subMod.Config.BlockDvn.Proto = MirevelProto.ProtoLeonardo;
                                    isChg = true;
                                }
                            }
                            else if (subMod.Config.BlockDvn.Proto != MirevelProto.ProtoMirevelSlave && subMod.Config.BlockDvn.Proto != MirevelProto.ProtoLivi && subMod.Config.BlockDvn.Proto != MirevelProto.ProtoRs485)
                            {
                                subMod.Config.BlockDvn.Proto = MirevelProto.ProtoMirevelSlave;
                                isChg = true;
                            }

                            if (isChg)
                            {
                                subMod.Config.BlockDvn.IsDirty = true;
                            }


                            // Like the protocol, the slot is written and marked dirty only when it
                            // differs from the stored value.
                            if (subMod.Config.BlockRcd.Slot != wap.SelectedSlot)
                            {
                                subMod.Config.BlockRcd.Slot = wap.SelectedSlot;
                                subMod.Config.BlockRcd.IsDirty = true;
                            }
                            // The rebuild adds the slot node when the new module is one of the
                            // kinds AddDevice displays.
                            UpdateDeviceEntire(subMod);
                        }
                    }
                    break;



                case DeviceTreeMenuOperation.AddRcd:
                    {
                        MirevelDeviceModel subMod = item.Model;
                        // item must be a partition node, because the cast result is dereferenced
                        // at once. Its partition number is the one the new devices join.
                        int subRazdel = (item as DeviceTreeItemRazdel).RazdelOfTree;
     
                        // The base partition number only appears in the split-element message
                        // below.
                        int subRzspBaseAddr = subMod.PartiteGetSelfNumber();
           

                        // Hub types without an RS-485 child list cannot take peripherals at all.
                        if (MirevelDeviceModelConst.GetChildsRs485(subMod.Typ) == null)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("unableAddPeripheralNotSupported").ToString());
                            break;
                        }

                        // The dialog is created before the checks so that they can remove device
                        // kinds from its list through the exclusion flags.
                        WindowAddPart wap = new WindowAddPart(DeviceTreeItemTyp.Rcd, subMod.Typ);

                        if (subMod.Typ == MirevelDeviceTyp.StiSkat || subMod.IsPartitionsVisible())
                        {
                            if (subMod.Typ != MirevelDeviceTyp.Leonardo && subMod.Typ != MirevelDeviceTyp.Korpus)
                            {
                                string sPartiteSlave = "";
                                if (subMod.IsAllInOneShls() == false)
                                {
                                    sPartiteSlave += "шлейфов";
                                }

                                if (subMod.IsAllInOneLiviSensors() == false)
                                {
                                    if (sPartiteSlave != "")
                                    {
                                        sPartiteSlave += ", ";
                                    }
                                    sPartiteSlave += "радиодатчиков";
                                }

                                if (subMod.IsAllInOneKeys() == false)
                                {
                                    if (sPartiteSlave != "")
                                    {
                                        sPartiteSlave += ", ";
                                    }
                                    sPartiteSlave += "ключей";
                                }

                                string sPartiteSlave2 = "";
                                bool isPartiteOEx = false;

                                if (subMod.IsAllInOneOuts(ref sPartiteSlave2) == false)
                                {
                                    if (sPartiteSlave != "")
                                    {
                                        sPartiteSlave += ", ";
                                    }
                                    sPartiteSlave += "выходов управления";
                                    isPartiteOEx = true;
                                }

                                if (sPartiteSlave != "")
                                {
                                    string sStr = "Для добавления СКП, установите параметр 'Раздел' всех собственных " + sPartiteSlave + " в " + subRzspBaseAddr.ToString() + ".";
                                    if (sPartiteSlave2 != "" && isPartiteOEx == true)
                                    {
                                        sStr += "\n" + sPartiteSlave2;
                                    }
                                    WindowMessageBox.ShowInformation(sStr);
                                    // When the hub's own inputs are split across partitions,
                                    // adding a peripheral is not refused; the peripheral type is
                                    // only removed from the list.
                                    wap.IsSkpExcludedFromList = true;
                                }
                            }
                        }


                        int newAdrBegSkp;
                        int newCountSkp;
                        bool[] exSkp;

                        // The approval call gives the first free peripheral address, the number of
                        // free addresses and exSkp, the occupancy array indexed by address. A
                        // false result ends the case.
                        if (subMod.GetRcdAddSkpApproval(out newAdrBegSkp, out newCountSkp, out exSkp) == false)
                            break;

                        // With no free peripheral address, regular peripherals and RZE are both
                        // removed from the dialog list.
                        if (newCountSkp <= 0)
                        {
                            wap.IsSkpExcludedFromList = true;
                            wap.IsRzeExcludedFromList = true;
                        }

                        int newAdrBegSmku;
                        int newCountSmku;
                        bool[] exSmku;
                        // The same kind of approval for the SMKU address range, whose occupancy
                        // array exSmku is indexed by address minus 20.
                        if (subMod.GetRcdAddSmkuApproval(out newAdrBegSmku, out newCountSmku, out exSmku) == false)
                            break;

                        if (newCountSmku <= 0)
                        {
                            wap.IsSmkuExcludedFromList = true;
                        }

                        if (!wap.IsSmkuExcludedFromList)
                        {
                            // SMKU and RZE can be added only to partition 0.
                            wap.IsSmkuExcludedFromList = subRazdel != 0;
                        }

                        // An RZE already on the hub stops the whole case with a warning, whatever
                        // the other exclusion flags say.
                        if (subMod.GetRzeAddr() != 0)
                        {
                            wap.IsRzeExcludedFromList = true;
                            wap.IsSkpExcludedFromList = true;
                            wap.IsSmkuExcludedFromList = true;
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralWithRZE").ToString());
                            break;
                        }

                        // As for SMKU, RZE is offered only in partition 0 if it has not been
                        // removed already.
                        if (!wap.IsRzeExcludedFromList)
                        {
                            wap.IsRzeExcludedFromList = subRazdel != 0;
                        }

                        // RZE is allowed only while the hub has no other peripherals.
                        if (subMod.Devices.Count != 0)
                        {
                            wap.IsRzeExcludedFromList = true;
                        }

                        // When neither regular peripherals nor SMKU can be added, the dialog is
                        // not opened. The RZE flag is not part of this check.
                        if (wap.IsSkpExcludedFromList && wap.IsSmkuExcludedFromList)
                        {
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralAllAvailable").ToString());
                            break;
                        }

                        // The dialog gets the suggested start addresses and the available counts
                        // for both ranges.
                        wap.SkpAddr = newAdrBegSkp;
                        wap.SkpCount = newCountSkp;
                        wap.SmkuAddr = newAdrBegSmku;
                        wap.SmkuCount = newCountSmku;
                        wap.SelectedDevice = subMod.TypLastAdded;


                        if (wap.ShowDialog() == true)
                        {
                            // The chosen type is remembered on the hub and used for every AddRcd
                            // call below.
                            subMod.TypLastAdded = wap.SelectedDevice;

                            // SMKU devices use their own address range and occupancy array. Every
                            // other type goes through the regular branch.
                            if (wap.SelectedDevice == MirevelDeviceTyp.StiSmku)
                            {
                                //RCD СМКУ
                                newAdrBegSmku = wap.Addr;
                                // CountRcd is how many devices to add in one batch, starting at
                                // the entered address.
                                newCountSmku = wap.CountRcd;

                                // SMKU addresses are 20..23 and are stored in exSmku at address
                                // minus 20.
                                if (newAdrBegSmku < 20 || newAdrBegSmku > 23)
                                {
                                    WindowMessageBox.ShowError("Ошибка ввода адреса ППК, значение за пределами диапазона [" + (20).ToString() + " - " + (23).ToString() + "]");
                                    break;
                                }

                                // With an entered address of 21, exSmku[1] is checked.
                                if (exSmku[newAdrBegSmku - 20] == true)
                                {
                                    WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralSpecifiedAddress").ToString());
                                    break;
                                }

                                // For a batch, after each add the code searches up to 4 positions
                                // forward, wrapping from 23 back to 20, for the next free SMKU
                                // address. If none is free it stops with an error, but devices
                                // already added stay.
                                for (int n = 0; n < newCountSmku; n++)
                                {
                                    // Each device is added at the current address and partition.
                                    // The search below then moves the address on for the next one.
                                    MirevelDeviceModel mRcd = subMod.AddRcd(subMod.TypLastAdded, subRazdel, newAdrBegSmku, false);
                                    if (wap.SelectedTemplate != null)
                                    {
                                        // For each device a templates manager for the added type
                                        // is created, and the template is looked up by name. The
                                        // device receives that found template, not the dialog's
                                        // own object.
                                        MirevelTemplatesManager tMan = new MirevelTemplatesManager(subMod.TypLastAdded,DeviceTreeItemTyp.Rcd);
                                        mRcd.ApplyTemplate(tMan.Search(wap.SelectedTemplate.TemplateName), DeviceTreeItemTyp.Rcd);
                                    }

                                    //поиск след еоступного
                                    int k;
                                    // Example: with 23 free, starting at 22 the next address is
                                    // 23. From 23 the search wraps to 20 and tries 20, 21 and 22
                                    // in turn.
                                    for (k = 0; k < 4; k++)
                                    {
                                        newAdrBegSmku++;
                                        if (newAdrBegSmku > 23)
                                        {
                                            newAdrBegSmku = 20;
                                        }

                                        if (exSmku[newAdrBegSmku - 20] == false)
                                            break;
                                    }
                                    // k reaches 4 only when all four positions tried are marked
                                    // taken in exSmku.
                                    if (k >= 4)
                                    {
                                        WindowMessageBox.ShowError("Ошибка группового добавления ППК");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                //обычное
                                if (wap.SelectedDevice == MirevelDeviceTyp.StiRze && subMod.Config.BlockRcd != null)
                                {
                                    // return rather than break: nothing has been added yet, and
                                    // UpdateDeviceEntire is skipped.
                                    if (subMod.Config.BlockRcd.Slot == MirevelSlot.UNSLOT_LIVI_RZE) 
                                    {
                                        WindowMessageBox.ShowInformation("Невозможно добавить RZE Livi. Сначала удалите UN Leonardo");
                                        return;
                                    }
                                }

                                // The dialog's address and count replace the suggested values from
                                // the approval call.
                                newAdrBegSkp = wap.Addr;
                                newCountSkp = wap.CountRcd;

                                // Leonardo and Korpus hubs allow addresses up to 15; other hubs
                                // allow up to 16.
                                int mxAdr = 16;
                                if (subMod.Typ == MirevelDeviceTyp.Leonardo || subMod.Typ == MirevelDeviceTyp.Korpus)
                                {
                                    mxAdr--;
                                }

                                if (newAdrBegSkp < 1 || newAdrBegSkp > mxAdr)
                                {
                                    WindowMessageBox.ShowError("Ошибка ввода адреса ППК, значение за пределами диапазона [1 - " + (mxAdr).ToString() + "]");
                                    break;
                                }

                                // exSkp is indexed directly by the entered address, after the
                                // range check above.
                                if (exSkp[newAdrBegSkp] == true)
                                {
                                    WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralSpecifiedAddress").ToString());
                                    break;
                                }

                                // Example: with addresses 1 and 2 taken, start 3 and count 2,
                                // device 3 is added and the search moves to 4. Device 4 is added
                                // and the search moves to 5.
                                for (int n = 0; n < newCountSkp; n++)
                                {
                                    MirevelDeviceModel mRcd = subMod.AddRcd(subMod.TypLastAdded, subRazdel, newAdrBegSkp, false);
                                    if (wap.SelectedTemplate != null)
                                    {
                                        MirevelTemplatesManager tMan = new MirevelTemplatesManager(subMod.TypLastAdded,DeviceTreeItemTyp.Rcd);
                                        mRcd.ApplyTemplate(tMan.Search(wap.SelectedTemplate.TemplateName), DeviceTreeItemTyp.Rcd);
                                    }

                                    //поиск след еоступного
                                    int k;
                                    // The peripheral search scans up to 17 positions and wraps
                                    // from 16 back to 0. Address 0 is the hub itself, and the
                                    // search depends on exSkp[0] being marked as taken.
                                    for (k = 0; k < 17; k++)
                                    {
                                        newAdrBegSkp++;
                                        if (newAdrBegSkp >= 17)
                                        {
                                            newAdrBegSkp = 0;
                                        }

                                        // exSkp comes from the approval call made before the
                                        // dialog, not from the devices added in this loop.
                                        if (exSkp[newAdrBegSkp] == false)
                                            break;
                                    }
                                    // k reaches 17 only when every position tried is marked taken.
                                    // Devices added earlier in the batch remain.
                                    if (k >= 17)
                                    {
                                        WindowMessageBox.ShowError("Ошибка группового добавления ППК");
                                        break;
                                    }

                                    //при RZE перезапись DVN
                                    if (mRcd.Typ == MirevelDeviceTyp.StiRze && subMod.Config.BlockDvn!=null)
                                    {
                                        subMod.Config.BlockDvn.Proto = MirevelProto.ProtoLivi;
                                        subMod.Config.BlockDvn.IsDirty = true;
                                    }
                                }
                            }

                            // Runs after either branch, including after an early break out of a
                            // batch loop, so devices already added are saved and shown.
                            UpdateDeviceEntire(subMod);

                        }

                    }
                    break;





                case DeviceTreeMenuOperation.DeleteSti:
                    {
                        // item is the hub node to delete. Its serial and description appear in the
                        // confirmation.
                        MirevelDeviceModel pmod = item.Model;
                        string serialName = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                        if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("hub").ToString()+ " " + serialName + " "+ Application.Current.FindResource("willBeRemoved").ToString()) == MessageBoxResult.Yes)
                        {
                            // The hub's position in the list is taken before deletion, so the
                            // neighbour at the same index, or the previous one if it was last, can
                            // be selected afterwards. With three hubs and the last one deleted, ix
                            // goes from 2 to 1.
                            int ix = _manager.Models.IndexOf(pmod);
                            // The model is removed from the manager before the neighbour index is
                            // adjusted, so Models.Count already excludes it. Its tree node is
                            // removed next.
                            _manager.Delete(pmod.Serial);
                            DeleteDevice(pmod);
                            // When no hubs remain, nothing is selected afterwards.
                            if (_manager.Models.Count > 0)
                            {
                                if (ix >= _manager.Models.Count)
                                {
                                    ix--;
                                }
                                // StiSelectedChange changes the neighbour's stored selection. The
                                // rebuild in UpdateDeviceEntire turns that stored state into a
                                // selected node.
                                _manager.Models[ix].TreeStructure.StiSelectedChange(true);
                                UpdateDeviceEntire(_manager.Models[ix]);
                            }
                        }
                    }
                    break;

                case DeviceTreeMenuOperation.DeleteRazdel:
                    {
                        // item must be a partition node, because RazdelOfTree is read without a
                        // null check.
                        DeviceTreeItemRazdel subItem = item as DeviceTreeItemRazdel;
                        MirevelDeviceModel pmod = item.Model;
                        // RazdelOfTree is relative to the hub's base number, so 0 always means the
                        // hub's own partition.
                        if (subItem.RazdelOfTree == 0)
                        {
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("partitionBelongsDevice").ToString());
                            break;
                        }

                        // The question shows the absolute partition number, which is the tree
                        // number plus the base number.
                        if (WindowMessageBox.ShowQuestion( string.Format("{0} {1}", Application.Current.FindResource("raz").ToString(), subItem.RazdelOfTree+pmod.PartiteGetSelfNumber()) + " "+ Application.Current.FindResource("willDeletedProceed").ToString()) == MessageBoxResult.Yes)
                        {
                            int raz2 = 0;
                            // DeleteRazdel returns the index where the partition used to start, or
                            // -1 if it was not found. The selection moves to the partition of the
                            // device now at that index, or the previous one, or partition 0 when
                            // no devices are left.
                            int r = pmod.DeleteRazdel(subItem.RazdelOfTree);
                            if (r == -1)
                            {
                                WindowMessageBox.ShowError(Application.Current.FindResource("sectionNotFoundDeletionError").ToString());
                                break;
                            }
                            // Example: with devices in partitions 1, 2 and 3 at indexes 0 to 2,
                            // deleting partition 3 returns 2. Only two devices remain, so r
                            // becomes 1 and partition 2 is selected.
                            if (pmod.Devices.Count > 0)
                            {
                                if (r >= pmod.Devices.Count)
                                {
                                    r--;
                                }
                                if (r >= 0)
                                {
                                    raz2 = pmod.Devices[r].Razdel;
                                }
                                else
                                {
                                    raz2 = 0;
                                }
                            }
                            // The old partition's stored selection is cleared before the new one
                            // is set. The rebuild below applies both.
                            pmod.TreeStructure.RazdelSelectedChange(subItem.RazdelOfTree, false);
                            pmod.TreeStructure.RazdelSelectedChange(raz2, true);

                            UpdateDeviceEntire(pmod);
                        }
                    }
                    break;

                case DeviceTreeMenuOperation.DeleteSlot:
                    {
                        // item's model is the hub whose module is removed. Its current slot name
                        // appears in the question.
                        MirevelDeviceModel pmod = item.Model;
                        if (WindowMessageBox.ShowQuestion(Attributes.ToText(pmod.Config.BlockRcd.Slot) +" "+ Application.Current.FindResource("willDeletedProceed").ToString()) == MessageBoxResult.Yes)
                        {
                            // NON (0xff) is the value for "no module". It is written only when
                            // different, so the block is not marked dirty for nothing.
                            if (pmod.Config.BlockRcd.Slot != MirevelSlot.NON)// unslot
                            {
                                pmod.Config.BlockRcd.Slot = MirevelSlot.NON;// unslot
                                pmod.Config.BlockRcd.IsDirty = true;
                            }

                            // Follows AddSlot's fallback: a StiLeonardo hub returns to Leonardo,
                            // and other hubs return to MirevelSlave unless they are on
                            // MirevelSlave, Livi or Rs485. A Radiodet protocol set for an EKEY
                            // module is therefore replaced by MirevelSlave.
                            bool isChg = false; //если меняется тип протокола, то перезапись DVN

                            if (pmod.Typ == MirevelDeviceTyp.StiLeonardo)
                            {
                                if (pmod.Config.BlockDvn.Proto != MirevelProto.ProtoLeonardo)
                                {
                                    pmod.Config.BlockDvn.Proto = MirevelProto.ProtoLeonardo;
                                    isChg = true;
                                }
                            }
                            else if (pmod.Config.BlockDvn.Proto != MirevelProto.ProtoMirevelSlave && pmod.Config.BlockDvn.Proto != MirevelProto.ProtoLivi && pmod.Config.BlockDvn.Proto != MirevelProto.ProtoRs485)
                            {
                                pmod.Config.BlockDvn.Proto = MirevelProto.ProtoMirevelSlave;
                                isChg = true;
                            }

                            if (isChg)
                            {
                                pmod.Config.BlockDvn.IsDirty = true;
                            }


                            // The slot node disappears in the rebuild, so the stored selection
                            // moves to the hub node.
                            pmod.TreeStructure.StiSelectedChange(true);

                            UpdateDeviceEntire(pmod);
                        }
                    }
                    break;


                case DeviceTreeMenuOperation.DeleteRcd:
                    {
                        DeviceTreeItemRcd subItem = item as DeviceTreeItemRcd;//как устройство
                        MirevelDeviceModel pmod = item.Model;
                        // mr is the peripheral model at the node's address, used for the checks,
                        // the question and the removal.
                        MirevelDeviceModel mr = pmod.GetModelByAddr(subItem.Adr);
                        // Address 0 is the hub's own device and cannot be deleted. Note that mr is
                        // looked up before this check.
                        if (subItem.Adr == 0)
                        {
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("deviceBelongsToPartition").ToString());
                            break;                           
                        }
                        // A master device must first have its role moved to another device with
                        // MakeMaster.
                        if (mr.IsMaster)
                        {
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("deviceIsMasterBeforeDeleting").ToString());
                            break;
                        }

                        // Peripherals are named by address and description in the confirmation,
                        // not by serial.
                        string serialName = string.Format("[{0}] - {1}", mr.Addr, mr.Desc);
                        if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("hub").ToString()+" " + serialName + " "+ Application.Current.FindResource("willBeRemoved").ToString()) == MessageBoxResult.Yes)
                        {
                            // The index and partition are taken before DeleteRcd, so a neighbour
                            // can be chosen once the device is gone.
                            int i = pmod.Devices.IndexOf(mr);
                            int r = mr.Razdel;
                            pmod.DeleteRcd(mr);
                            int adr2=0;                       
                            // Example: with A (partition 1, index 0), B (partition 1, index 1) and
                            // C (partition 2, index 2), deleting B leaves C at index 1. C is in
                            // another partition, so i becomes 0 and A is selected.
                            if (pmod.Devices.Count > 0)
                            {
                                if (i >= pmod.Devices.Count)
                                {
                                    i--;
                                }
                                else
                                {
                                    // After removal, index i holds the next device. If that device
                                    // is in another partition, the selection steps back to the
                                    // previous device, so it stays in the same partition where
                                    // possible.
                                    if (pmod.Devices[i].Razdel != r)
                                    {
                                        i--;
                                    }
                                }

                                if (i >= 0)
                                {
                                    adr2 = pmod.Devices[i].Addr;
                                }
                                else
                                {
                                    adr2 = 0;
                                }
                            }
                            // The deleted address loses its stored selection and the neighbour's
                            // address gains it. When no devices remain, address 0, the hub's own
                            // device, is selected.
                            pmod.TreeStructure.RcdSelectedChange(mr.Addr, false);
                            pmod.TreeStructure.RcdSelectedChange(adr2, true);
                            UpdateDeviceEntire(pmod);
                        }
                    }
                    break;

                case DeviceTreeMenuOperation.WriteBase:
                    // The whole-hub write; the result of ShowWriteConf is not used here.
                    ShowWriteConf();
                    break;

                case DeviceTreeMenuOperation.WriteBaseRazdel:
                    {
                        DeviceTreeItemRazdel subRazd = item as DeviceTreeItemRazdel;
                        // The target hub is Current, which the selection set to the owning hub,
                        // not item.Model.
                        MirevelDeviceModel pmod = _manager.Current;
                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }
                        // A true result stops the write. No message is shown from this method.
                        if (pmod.IsForbiddenRazdelMasterTypMB(false))
                        {
                            break;
                        }
                        // A model flagged as never read needs explicit confirmation before a
                        // write. Any answer other than Yes ends the case with nothing written.
                        if (pmod.ModelWasNeverRead)
                        {
                            string sernum = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("configuration").ToString()+" " + sernum + " "+ Application.Current.FindResource("configurationNeverRead").ToString() +"\n" + Application.Current.FindResource("executeWrite").ToString() + "?") != MessageBoxResult.Yes)
                            {
                                break;
                            }
                        }



                        // The write dialog is limited to the node's partition below, except for
                        // the hub types that are always written whole.
                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Write, pmod);
                        // Leonardo, Korpus and Ashs are always read and written whole; partition
                        // or device limits are not passed to them.
                        if (pmod.Typ != MirevelDeviceTyp.Leonardo
                            && pmod.Typ != MirevelDeviceTyp.Korpus
                            && pmod.Typ != MirevelDeviceTyp.Ashs)
                        {
                            wwb.RWBaseRazdel = subRazd.RazdelOfTree;
                        }
                        // SmartIO equal to 1 in the program config turns on the dialog's IsSmartIO
                        // mode. Only the write paths set it.
                        wwb.IsSmartIO = (Program.Config.SmartIO == 1);
                        wwb.ShowDialog();
                        // Only a fully completed write clears ModelWasNeverRead. The tree is
                        // rebuilt whether or not it completed.
                        if (wwb.AllComplete)
                        {
                            pmod.ModelWasNeverRead = false;
                        }
                        UpdateDeviceEntire(pmod);
                    }
                    break;


                case DeviceTreeMenuOperation.WriteBasePkp:
                    {
                        // Same flow as the partition write, but the write is limited to the device
                        // at the node's address. item must be a device node.
                        DeviceTreeItemRcd subPkp = item as DeviceTreeItemRcd;
                        MirevelDeviceModel pmod = _manager.Current;
                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }
                        if (pmod.IsForbiddenRazdelMasterTypMB(false))
                        {
                            break;
                        }
                        if (pmod.ModelWasNeverRead)
                        {
                            string sernum = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("configuration").ToString()+ " " + sernum + " "+ Application.Current.FindResource("configurationNeverRead").ToString()+"\n" + Application.Current.FindResource("executeWrite").ToString() + "?") != MessageBoxResult.Yes)
                            {
                                break;
                            }
                        }

                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Write, pmod);
                        if (pmod.Typ != MirevelDeviceTyp.Leonardo
                            && pmod.Typ != MirevelDeviceTyp.Korpus
                            && pmod.Typ != MirevelDeviceTyp.Ashs)
                        {
                            // Leonardo, Korpus and Ashs hubs get a whole-hub write even when a
                            // single device was chosen.
                            wwb.RWBasePkp = subPkp.Adr;
                        }
                        wwb.IsSmartIO = (Program.Config.SmartIO == 1);
                        wwb.ShowDialog();
                        if (wwb.AllComplete)
                        {
                            pmod.ModelWasNeverRead = false;
                        }
                        UpdateDeviceEntire(pmod);
                    }
                    break;






                case DeviceTreeMenuOperation.ReadBase:
                    {

                        // The full read acts on Current, not on the clicked node.
                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }



                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Read, pmod);
                        wwb.ShowDialog();
                        // A completed full read clears ModelWasNeverRead, so later writes run
                        // without the confirmation.
                        if (wwb.AllComplete)
                        {
                            pmod.ModelWasNeverRead = false;
                        }
                        UpdateDeviceEntire(pmod);
                    }
                    break;


                case DeviceTreeMenuOperation.ReadBaseRazdel:
                    {

                        // item must be a partition node; its tree partition number limits the
                        // read.
                        DeviceTreeItemRazdel pmodRazd = item as DeviceTreeItemRazdel;

                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }
                        
                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Read, pmod);
                        if (pmod.Typ != MirevelDeviceTyp.Leonardo
                            && pmod.Typ != MirevelDeviceTyp.Korpus
                            && pmod.Typ != MirevelDeviceTyp.Ashs)
                        {
                            wwb.RWBaseRazdel = pmodRazd.RazdelOfTree;
                        }
                        // Unlike the full read, the partition and device reads never clear
                        // ModelWasNeverRead.
                        wwb.ShowDialog();

                        UpdateDeviceEntire(pmod);
                    }
                    break;


                case DeviceTreeMenuOperation.ReadBasePkp:
                    {

                        // item must be a device node; its address limits the read except on the
                        // hub types that are read whole.
                        DeviceTreeItemRcd pmodRcd = item as DeviceTreeItemRcd;

                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }


                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Read, pmod);
                        if (pmod.Typ != MirevelDeviceTyp.Leonardo
                            && pmod.Typ != MirevelDeviceTyp.Korpus
                            && pmod.Typ != MirevelDeviceTyp.Ashs)
                        {
                            wwb.RWBasePkp = pmodRcd.Adr;
                        }
                        wwb.ShowDialog();

                        UpdateDeviceEntire(pmod);
                    }
                    break;



                case DeviceTreeMenuOperation.WriteInterface:
                    {
                        // Writes only the RS-485 interface settings of the Current hub.
                        MirevelDeviceModel pmod = _manager.Current;
                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }

                        if (pmod.IsForbiddenRazdelMasterTypMB(false))
                        {
                            break;
                        }

                        // A hub without an RS-485 block in its configuration cannot have its
                        // interface written.
                        if (pmod.Config.BlockRs485 == null)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("unableWriteInterfaceConfiguration").ToString());
                            break;
                        }

                        // Rebuilt afterwards so any model changes made by the dialog are
                        // recomputed and saved.
                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.WriteRs485, pmod);
                        wwb.ShowDialog();

                        UpdateDeviceEntire(pmod);
                    }
                    break;


                case DeviceTreeMenuOperation.WriteGroupRele:
                    {
                        // Writes the relay group of the Current hub. The tree is not rebuilt
                        // afterwards.
                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }
                        if (pmod.Config.BlockRelays == null)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("liviNotSuppByHw").ToString());
                            break;
                        }
                        // Reached only when the hub's configuration has a relays block.
                        WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.WriteRele, pmod);
                        wwb.ShowDialog();
                    }
                    break;




                case DeviceTreeMenuOperation.MakeMaster:
                    {
                        // item must be a device node. mr is the peripheral at its address on the
                        // node's hub.
                        DeviceTreeItemRcd subItemRcd = item as DeviceTreeItemRcd;
                        MirevelDeviceModel mod = item.Model;

                        MirevelDeviceModel mr = mod.GetModelByAddr(subItemRcd.Adr);

                        if (mr.IsMaster)
                        {
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("deviceIsAlreadyMaster").ToString());
                            break;
                        }

                        // Partition 0 is the hub's own partition, and its master is not changed
                        // here.
                        if (mr.Razdel == 0)
                        {
                            WindowMessageBox.ShowWarning("Невозможно изменить мастера в собственом разделе устройства");
                            break;
                        }

                        // Some device types may never be partition masters. IsForbiddenRazdelTyp
                        // decides which, by type.
                        if (MirevelDeviceModel.IsForbiddenRazdelTyp(mr.Typ))
                        {
                            WindowMessageBox.ShowWarning("Невозможно сделать мастером данный тип устройства: "+MirevelDevices.GetDesc(mr.Typ));
                            break;
                        }


                        // Only one master per partition: the chosen device is set as master and
                        // all others in the same partition are cleared. RS-485 settings are then
                        // recomputed.
                        foreach (MirevelDeviceModel mr2 in mod.Devices)
                        {
                            if (mr2.Razdel == mr.Razdel)
                            {
                                if (mr2.Addr == mr.Addr)
                                {
                                    mr2.IsMaster = true;
                                }
                                else
                                {
                                    mr2.IsMaster = false;
                                }
                            }
                        }

                        // Only RS-485 settings are recomputed, and UpdateDeviceInTree is used
                        // instead of UpdateDeviceEntire. The model is therefore not saved here,
                        // and relays and partitions are not recomputed.
                        mod.SetRs485();

                        // The rebuild redraws the master flags on the device nodes.
                        UpdateDeviceInTree(mod);
                    }
                    break;


                case DeviceTreeMenuOperation.PropViewSti:
                    {
                        // item is the hub node whose properties window opens.
                        MirevelDeviceModel pmod = item.Model;

                        // RconBox types have no properties window; the case ends with a message.
                        if (pmod.Typ == MirevelDeviceTyp.RconBox || pmod.Typ == MirevelDeviceTyp.RconBoxSvj)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("liviNotSuppByHw").ToString());
                            break;
                        }

                        WindowParameters wp = new WindowParameters(pmod);
                        wp.Title = Application.Current.FindResource("properties").ToString() + " " + MirevelDevices.GetDesc(pmod.Typ) + ", " + Application.Current.FindResource("fwVerSerial").ToString() +" " + pmod.Serial.ToString();
                        wp.ShowDialog();

                        // The properties window can request a link password write and a serial
                        // number write. Each is run as a separate operation after the window
                        // closes.
                        if (wp.LinkPassWriteRequest)
                        {
                            WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.WriteLinkPass, pmod);
                            wwb.ShowDialog();
                            if (!wwb.AllComplete)
                            {
                                
                                // Not attempted means nothing was sent. Attempted but not complete
                                // means the device did not confirm, so the password state is
                                // unknown.
                                if (!wwb.IsLinkPassWriteAttempted)
                                {
                                    WindowMessageBox.ShowWarning(Application.Current.FindResource("communicationPasswordNotChanged").ToString());
                                }
                                else
                                {
                                    WindowMessageBox.ShowWarning("Попытка изменения пароля на связь не подтверждена устройством.\nПароль либо изменен, либо остался прежним.\nПопробуйте записать сначала новый пароль, если не будет успешного завершения попробуйте записать прежний пароль.");
                                }
                            }

                        }

                        // The serial number write is not offered over the server connection type.
                        if (wp.SerialWriteRequest)
                        {
                            if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.TypeDrasaren ))
                            {
                                WindowMessageBox.ShowInformation("Функция записи серийного номера не доступна для подключения через ASCSMOS");
                            }
                            else
                            {
                                WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.WriteSn, pmod);
                                wwb.ShowDialog();
                                if (!wwb.AllComplete)
                                {
                                    if (!wwb.IsSerialNumberWriteAttempted)
                                    {
                                        WindowMessageBox.ShowWarning("Серийный номер не был изменен");

                                    }
                                    else
                                    {
                                        WindowMessageBox.ShowWarning("Попытка изменения серийного номера не подтверждена устройством.\nНомер либо изменен, либо остался прежним.\nДо перезагрузки устройства прежний номер в любом случае в силе.\nПопробуйте повторить процедуру смены номера.");
                                    }
                                }
                                else
                                {
                                    // A new serial number takes effect only after a restart, so a
                                    // restart is run once the write is confirmed.
                                    WindowWriteReadBase wwb2 = new WindowWriteReadBase(DeviceBaseOperation.Restart, pmod);
                                    wwb2.ShowDialog();
                                }
                            }
                        }

                        // The node is rebuilt to show changed properties. No save is done here.
                        UpdateDeviceInTree(pmod);

                    }
                    break;



                case DeviceTreeMenuOperation.PropViewRazdel:
                    {

                        // item must be a partition node. Its tree partition number indexes
                        // ObjNameRazdel.
                        MirevelDeviceModel pmod = item.Model;
                        DeviceTreeItemRazdel razdelItem = item as DeviceTreeItemRazdel;

                        WindowPromt wp = new WindowPromt(Application.Current.FindResource("objectName").ToString(), false, false);
                        // The prompt starts with the stored name. On confirmation the new name is
                        // written back and the node rebuilt, without a save.
                        wp.Text = pmod.TreeStructure.ObjNameRazdel[razdelItem.RazdelOfTree];
                        if (wp.ShowDialog() == true)
                        {
                            pmod.TreeStructure.ObjNameRazdel[razdelItem.RazdelOfTree] = wp.Text;
                            UpdateDeviceInTree(pmod);
                        }
                    }
                    break;

                case DeviceTreeMenuOperation.WriteSoft:
                    {
                        if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.TypeDrasaren))
                        {
                            WindowMessageBox.ShowInformation("Функция обновления ПО не доступна для подключения через ASCSMOS, Вы можете выполнить обновление ПО средствами ASCSMOS");
                            break;
                        }

                        // item's model is the hub. For a device node at a non-zero address, the
                        // target may become that peripheral.
                        MirevelDeviceModel pmod = item.Model;

                        DeviceTreeItemRcd rcdItem = item as DeviceTreeItemRcd;


                        // Defaults to the hub itself with DVN address 0. A hub node, a partition
                        // node and the address-0 device all keep this default.
                        MirevelDeviceModel mRcdOrDvn = pmod;
                        int addrDvn = 0;

                        if (rcdItem != null)
                        {
                            // Address 0 is the hub's own device, so its firmware goes to the hub.
                            if (rcdItem.Adr != 0)
                            {
                                mRcdOrDvn = pmod.GetModelByAddr(rcdItem.Adr);

                                // A key reader needs its panel number before the update. The
                                // prompt is empty when the stored serial is 0, and shows the
                                // stored serial otherwise.
                                if (mRcdOrDvn.Typ == MirevelDeviceTyp.StiKeyReader)
                                {
                                    WindowPromt wp = new WindowPromt(Application.Current.FindResource("ekeyEnterPanelNum").ToString(), false, false);
                                    // Serial 0 is shown as an empty field rather than as "0".
                                    if (mRcdOrDvn.Config.BlockVersion.Serial == 0)
                                    {
                                        wp.Text = "";
                                    }
                                    else
                                    {
                                        wp.Text = mRcdOrDvn.Config.BlockVersion.Serial.ToString();
                                    }
                                    if (wp.ShowDialog() == true)
                                    {
                                        // A serial that parses to 0 is treated as invalid and
                                        // cancels the operation. Note the entered value has
                                        // already been stored on the model at that point.
                                        mRcdOrDvn.Config.BlockVersion.Serial = wp.Text.ToUInt32Ex(10);
    
                                        if (mRcdOrDvn.Config.BlockVersion.Serial == 0)
                                        {
                                            WindowMessageBox.ShowError("Серийный номер введен с ошибкой, отмена операции");
                                            return;
                                        }
                                        // The model's Serial follows the entered value, so the
                                        // checklist message and the firmware window use it.
                                        mRcdOrDvn.Serial = mRcdOrDvn.Config.BlockVersion.Serial;

                                        WindowMessageBox.ShowInformation("Проверьте, что:\r\n   1. Устройство " + MirevelDevices.GetDesc(mRcdOrDvn.Typ) + " " + Application.Current.FindResource("fwVerSerial").ToString()+" " + mRcdOrDvn.Serial.ToString() + " подключено через RS-232 адаптер\r\n   2. В настройках канал подключения 'RS-232 адаптер', правильный порт, скорость 19200");
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else if (mRcdOrDvn.Typ == MirevelDeviceTyp.StiUsb)
                                {
                                    // The checklists for StiUsb, Rkng, StiSmku and the key reader
                                    // differ only in the stated speed: 115200 for StiUsb and 19200
                                    // for the others.
                                    WindowMessageBox.ShowInformation("Проверьте, что:\r\n   1. Устройство " + MirevelDevices.GetDesc(mRcdOrDvn.Typ) + " подключено через RS-232 адаптер\r\n   2. В настройках канал подключения 'RS-232 адаптер', правильный порт, скорость 115200");
                                }
                                else if (mRcdOrDvn.Typ == MirevelDeviceTyp.Rkng)
                                {
                                    WindowMessageBox.ShowInformation("Проверьте, что:\r\n   1. Устройство " + MirevelDevices.GetDesc(mRcdOrDvn.Typ) + " подключено через RS-232 адаптер\r\n   2. В настройках канал подключения 'RS-232 адаптер', правильный порт, скорость 19200");
                                }
                                else if (mRcdOrDvn.Typ == MirevelDeviceTyp.StiSmku)
                                {
                                    WindowMessageBox.ShowInformation("Проверьте, что:\r\n   1. Устройство " + MirevelDevices.GetDesc(mRcdOrDvn.Typ) + " подключено через RS-232 адаптер\r\n   2. В настройках канал подключения 'RS-232 адаптер', правильный порт, скорость 19200");
                                }
                                else if (mRcdOrDvn.Typ == MirevelDeviceTyp.RconBox || mRcdOrDvn.Typ == MirevelDeviceTyp.RconBoxSvj)
                                {
                                    // For RconBox types the firmware window targets the hub, with
                                    // the box's address passed as addrDvn.
                                    addrDvn = mRcdOrDvn.Addr;
                                    mRcdOrDvn = pmod;
                                }
                                else if (mRcdOrDvn.Typ == MirevelDeviceTyp.Ashs)
                                {
                                    // Ashs and KdeLivi end the case with return after a message,
                                    // so no firmware window opens for them.
                                    WindowMessageBox.ShowInformation(Application.Current.FindResource("updZe").ToString());
                                    return;
                                }
                                else if (mRcdOrDvn.Typ == MirevelDeviceTyp.KdeLivi)
                                {
                                    WindowMessageBox.ShowInformation(Application.Current.FindResource("updZe").ToString()+" "+Application.Current.FindResource("updZe2").ToString());
                                    return;
                                }
                            }
                        }

                        // The third argument is empty here. WriteSoftAsSti passes the peripheral's
                        // description in its place.
                        WindowWriteSbin wsbin = new WindowWriteSbin(mRcdOrDvn, addrDvn, "");
                        wsbin.ShowDialog();
                    }
                    break;


                case DeviceTreeMenuOperation.WriteSoftAsSti:
                    {
                        if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.TypeDrasaren))
                        {
                            WindowMessageBox.ShowInformation("Функция обновления ПО не доступна для подключения через ASCSMOS, Вы можете выполнить обновление ПО средствами ASCSMOS");
                            break;
                        }

                        // Writes firmware through the hub at address 0 while passing the selected
                        // peripheral's description.
                        MirevelDeviceModel pmod = item.Model;
                        DeviceTreeItemRcd pmodRcd = item as DeviceTreeItemRcd;
                        // The hub node and the address-0 device do nothing here, and so does an
                        // address that has no model.
                        if (pmodRcd != null && pmodRcd.Adr != 0)
                        {
                            MirevelDeviceModel mr = pmod.GetModelByAddr(pmodRcd.Adr);
                            if (mr != null)
                            {
                                WindowWriteSbin wsbin2 = new WindowWriteSbin(pmod, 0, mr.Desc);
                                wsbin2.ShowDialog();
                            }
                        }

                    }
                    break;


                case DeviceTreeMenuOperation.ReadTemplateSti:
                    {
                        // The template window edits the hub model itself. The model is then saved
                        // and its node rebuilt, whether or not a template was loaded.
                        WindowTemplates wp = new WindowTemplates(item.Model, TemplatesBaseOperation.Load, DeviceTreeItemTyp.Sti);
                        wp.ShowDialog();

                        // item.Model is saved before the rebuild. UpdateDeviceEntire then saves
                        // through the manager again after recomputing.
                        item.Model.Save();
                        UpdateDeviceEntire(item.Model);

                    }
                    break;

                case DeviceTreeMenuOperation.ReadTemplateRazdel:
                    {
                        DeviceTreeItemRazdel tlSel = item as DeviceTreeItemRazdel;
                        // The template window edits the partition's model found by
                        // GetModelByRazdel. The partition data is then recomputed on the hub
                        // model.
                        WindowTemplates wp = new WindowTemplates(item.Model.GetModelByRazdel(tlSel.RazdelOfTree), TemplatesBaseOperation.Load, DeviceTreeItemTyp.Razdel);
                        wp.ShowDialog();
                        // After a template is loaded, derived partition data (and relays, for
                        // devices) is recomputed and then saved. The rebuild via
                        // UpdateDeviceEntire follows.
                        item.Model.SetPartite2();
                        item.Model.Save();
                        UpdateDeviceEntire(item.Model);
                    }
                    break;

                case DeviceTreeMenuOperation.ReadTemplateRcd:
                    {
                        DeviceTreeItemRcd tlSel = item as DeviceTreeItemRcd;
                        // The template window edits the peripheral at the node's address.
                        WindowTemplates wp = new WindowTemplates(item.Model.GetModelByAddr(tlSel.Adr), TemplatesBaseOperation.Load, DeviceTreeItemTyp.Rcd);
                        wp.ShowDialog();
                        // Relays and then partitions are recomputed before the save, because a
                        // device template can change both.
                        item.Model.SetRelays();
                        item.Model.SetPartite2();
                        item.Model.Save();
                        UpdateDeviceEntire(item.Model);
                    }
                    break;

                case DeviceTreeMenuOperation.WriteTemplateSti:
                    {
                        // Saving a template only opens the template window on the model. No save
                        // or rebuild follows.
                        WindowTemplates wp = new WindowTemplates(item.Model, TemplatesBaseOperation.Save, DeviceTreeItemTyp.Sti);
                        wp.ShowDialog();
                    }
                    break;

                case DeviceTreeMenuOperation.WriteTemplateRazdel:
                    {
                        DeviceTreeItemRazdel tlSel = item as DeviceTreeItemRazdel;
                        WindowTemplates wp = new WindowTemplates(item.Model.GetModelByRazdel(tlSel.RazdelOfTree), TemplatesBaseOperation.Save, DeviceTreeItemTyp.Razdel);
                        wp.ShowDialog();
                    }
                    break;

                case DeviceTreeMenuOperation.WriteTemplateRcd:
                    {
                        DeviceTreeItemRcd tlSel = item as DeviceTreeItemRcd;
                        WindowTemplates wp = new WindowTemplates(item.Model.GetModelByAddr(tlSel.Adr), TemplatesBaseOperation.Save, DeviceTreeItemTyp.Rcd);
                        wp.ShowDialog();
                    }
                    break;

                case DeviceTreeMenuOperation.Restart:
                    {
                        // Restarts the Current hub after a confirmation that names its serial and
                        // description.
                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }

                        string serialName = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                        if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("hub").ToString()+" " + serialName + " "+ Application.Current.FindResource("willBeReloaded").ToString()) == MessageBoxResult.Yes)
                        {
                            // Runs only on a Yes answer; the model and tree stay as they were.
                            WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Restart, pmod);
                            wwb.ShowDialog();
                        }
                    }
                    break;


                case DeviceTreeMenuOperation.Factory:
                    {

                        // Factory reset acts on the Current hub after confirmation. It then offers
                        // to write the fresh configuration to the device.
                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }

                        string serialName = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                        if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("configuration").ToString()+" " + serialName + " "+ Application.Current.FindResource("resetToFactorySettings").ToString()) == MessageBoxResult.Yes)
                        {
                            // Factory reset rebuilds the model from scratch with the same type and
                            // serial. The link password is saved first and set back, so
                            // communication still works afterwards.
                            string linkPass = pmod.LinkPassGet();
                            _manager.Delete(pmod.Serial);
                            DeleteDevice(pmod);
                            // pmod is replaced by the new model. Typ and Serial are still read
                            // from the old model, since the arguments are evaluated before the
                            // assignment.
                            pmod = _manager.Add(pmod.Typ, pmod.Serial, true, true);
                            pmod.LinkPassSet(linkPass);
                            // Adds the node for the rebuilt model. The old node was removed just
                            // above.
                            OnModelAdded(pmod);

                            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("configurationReset").ToString()+"\r\n"+ Application.Current.FindResource("writeToDevice").ToString()) == MessageBoxResult.Yes)
                            {
                                // ResetByAnyTypeOfConfigurator is set only for this post-reset
                                // write. A failed log-config write only shows a warning.
                                WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Write, pmod){ResetByAnyTypeOfConfigurator=true};
                                wwb.ShowDialog();
                                if (wwb.AllComplete)
                                {
                                    pmod.ModelWasNeverRead = false;
                                    UpdateDeviceInTree(pmod);
                                }

                                // The log configuration write runs after the main write whether or
                                // not that write completed.
                                WindowWriteReadBase wwbLog = new WindowWriteReadBase(DeviceBaseOperation.WriteLogConfig, pmod);
                                wwbLog.ShowDialog();
                                if (!wwbLog.AllComplete)
                                {
                                    WindowMessageBox.ShowWarning(Application.Current.FindResource("logConfigurationNotReset").ToString());
                                }
                            }
                        }
                    }
                    break;


                case DeviceTreeMenuOperation.ResetPass:
                    {
                        // Password reset is refused over the server connection type, like the
                        // serial write and firmware update.
                        if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.TypeDrasaren))
                        {
                            WindowMessageBox.ShowInformation("Функция сброса пароля не доступна для подключения через ASCSMOS");
                            break;
                        }

                        MirevelDeviceModel pmod = _manager.Current;

                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }

                        string serialName = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);


                        // StiUsbRs485 hubs do not support this reset.
                        if (pmod.Typ == MirevelDeviceTyp.StiUsbRs485)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("hub").ToString() + " " + serialName + " "+ Application.Current.FindResource("notSupportResetSettings").ToString());
                            break;
                        }

                        if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("communicationPassword").ToString()+" " + serialName + " "+ Application.Current.FindResource("resetToDefaultValue").ToString() +"\n" + Application.Current.FindResource("attentionFunctionWorks").ToString()+"\n" + Application.Current.FindResource("deviceConfigurationAlsoReset").ToString()+"\n" + Application.Current.FindResource("attentionIfFactorySerialNumber").ToString()+"\n" + Application.Current.FindResource("proceed").ToString()+"?") == MessageBoxResult.Yes)
                        {
                            // The confirmed action runs the Factory operation on the device. The
                            // model and tree are not changed here.
                            WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Factory, pmod);
                            wwb.ShowDialog();
                        }
                    }
                    break;


                case DeviceTreeMenuOperation.SyncTimeByReqest:
                    {
                        // Sets the Current hub's clock from this computer after confirmation.
                        MirevelDeviceModel pmod = _manager.Current;
                        if (pmod == null)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                            break;
                        }

                        string serialName = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                        if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("timeOnDevice").ToString()+" " + serialName + " "+ Application.Current.FindResource("willBeSetThisComputer").ToString()) == MessageBoxResult.Yes)
                        {
                            WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.SyncTime, pmod);
                            wwb.ShowDialog();
                        }
                    }
                    break;


                // Hub and slot commands pass address 0.
                case DeviceTreeMenuOperation.CommandSti:
                    SelectExecuteCommands(item.Model, DeviceTreeItemTyp.Sti,0);
                    break;
                case DeviceTreeMenuOperation.CommandRazdel:
                    {
                        DeviceTreeItemRazdel subItemRazd = item as DeviceTreeItemRazdel;
                        MirevelDeviceModel mr = item.Model.GetModelByRazdel(subItemRazd.RazdelOfTree);
                        // A partition command uses the address of the partition's model found by
                        // GetModelByRazdel.
                        SelectExecuteCommands(item.Model, DeviceTreeItemTyp.Razdel, mr.Addr);
                    }
                    break;
                case DeviceTreeMenuOperation.CommandRcd:
                    {
                        DeviceTreeItemRcd subItemRcd2 = item as DeviceTreeItemRcd;
                        // A device command uses the node's own address.
                        SelectExecuteCommands(item.Model, DeviceTreeItemTyp.Rcd, subItemRcd2.Adr);
                    }
                    break;
                case DeviceTreeMenuOperation.CommandSlot:
                    SelectExecuteCommands(item.Model, DeviceTreeItemTyp.Slot, 0);
                    break;

                // Collapse and expand act on the whole tree, whatever node was clicked.
                case DeviceTreeMenuOperation.TreeCollapse:
                    PART_treeView.CollapseAll();
                    break;

                case DeviceTreeMenuOperation.TreeExpand:
                    PART_treeView.ExpandAll();
                    break;
            }
        }


        /// <summary>
        /// Writes the whole Current hub with the same guards as the partial writes. Returns true
        /// only when the dialog reports AllComplete, and false when a guard stops it or the write
        /// is incomplete.
        /// </summary>
        public bool ShowWriteConf()
        {
            MirevelDeviceModel pmod = _manager.Current;

            if (pmod == null)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                return false;
            }

            if (pmod.IsForbiddenRazdelMasterTypMB(false))
            {
                return false;
            }

            if (pmod.ModelWasNeverRead)
            {
                string sernum = string.Format("[{0}] - {1}", pmod.Serial, pmod.Desc);
                if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("configuration").ToString()+" " + sernum + " "+ Application.Current.FindResource("configurationNeverRead").ToString() +"\n" + Application.Current.FindResource("executeWrite").ToString() + "?") != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            // No partition or device limit is set, so the whole configuration is written.
            WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Write, pmod);
            wwb.IsSmartIO = (Program.Config.SmartIO == 1);
            wwb.ShowDialog();
            // The tree is rebuilt after the dialog whether or not the write completed.
            bool Ret = false;
            if (wwb.AllComplete)
            {
                pmod.ModelWasNeverRead = false;
                Ret = true;
            }
            UpdateDeviceEntire(pmod);
            return Ret;
        }

        /// <summary>
        /// Shows the command-selection dialog for a hub, partition, device or slot and then runs
        /// the chosen commands on the hub model. addr is passed only to the selection dialog.
        /// </summary>
        private void SelectExecuteCommands(MirevelDeviceModel model, DeviceTreeItemTyp treeItemTyp, int addr)
        {
            WindowWriteReadCommand wc = new WindowWriteReadCommand(model, treeItemTyp, addr);
            // A cancelled dialog runs nothing and does not rebuild the tree.
            if (wc.ShowDialog() == true)
            {
                // A confirmed dialog with no commands checked runs nothing.
                if (wc.CheckedItems == 0)
                {
                    WindowMessageBox.ShowInformation(Application.Current.FindResource("noCommandsSelectedExecute").ToString());
                    return;
                }

                // The Command operation gets only the hub model. The commands picked in the
                // selection dialog are not passed here.
                WindowWriteReadBase wwb = new WindowWriteReadBase(DeviceBaseOperation.Command, model);
                wwb.ShowDialog();
                UpdateDeviceEntire(model);
            }
        }

        /// <summary>
        /// Derived settings (RS-485, relays, partitions) are recomputed before saving and
        /// rebuilding the tree. The current selection is then raised again so the panels show the
        /// rebuilt model.
        /// </summary>
        public void UpdateDeviceEntire(MirevelDeviceModel model)
        {
            // The order is RS-485, then relays, then partitions, and all of them come before the
            // save.
            model.SetRs485();
            model.SetRelays();
            model.SetPartite2();
            // Saves through the manager rather than the single model, so every model the manager
            // holds is written.
            _manager.Save();

            UpdateDeviceInTree(model);
            // The tree was just rebuilt, so the selection event is raised by hand. The rebuild
            // itself ran with events blocked.
            PART_treeView_OnSelChanged(PART_treeView.GetSelectedItem());
            // Refreshes the manager's connection type and PCN connection state after the change.
            _manager.UpdateConnectTyp();
            _manager.UpdatePcnConnected();
        }


        //task tree handle 

        private void PART_treeView_OnSelChanged(TreeViewItemEx item)
        {
            // An empty selection reports the Unknow kind and clears Current.
            if (item == null)
            {
                RaiseEventDeviceTreeSelectionChanged(null, DeviceTreeItemTyp.Unknow, 0,false);
                return;
            }

            // Each tag is tried against all five node types. The first non-null result in the
            // order below decides the node kind.
            DeviceTreeItemSti tiSti = item.Tag as DeviceTreeItemSti;
            DeviceTreeItemRazdel tiRazdel = item.Tag as DeviceTreeItemRazdel;
            DeviceTreeItemRcd tiRcd = item.Tag as DeviceTreeItemRcd;
            DeviceTreeItemGroupRele tiGroupRele= item.Tag as DeviceTreeItemGroupRele;
            DeviceTreeItemSlot tiSlot = item.Tag as DeviceTreeItemSlot;

            // Hub nodes report address 0 and no multi-selection.
            if (tiSti != null)
            {
                RaiseEventDeviceTreeSelectionChanged(tiSti.Model, DeviceTreeItemTyp.Sti, 0,false);
            }
            else if (tiRazdel != null)
            {
                RaiseEventDeviceTreeSelectionChanged(tiRazdel.Model, DeviceTreeItemTyp.Razdel, tiRazdel.RazdelOfTree,false);

            }
            else if (tiRcd != null)
            {
                RaiseEventDeviceTreeSelectionChanged(tiRcd.Model, DeviceTreeItemTyp.Rcd, tiRcd.Adr,false);
            }
            else if (tiGroupRele != null)
            {
                RaiseEventDeviceTreeSelectionChanged(tiGroupRele.Model, DeviceTreeItemTyp.GroupRele, 0,false);
            }
            else if (tiSlot != null)
            {
                RaiseEventDeviceTreeSelectionChanged(tiSlot.Model, DeviceTreeItemTyp.Slot, 0, false);
            }
            else
            {
                // An unknown tag is only traced. No event is raised, so Current keeps its previous
                // value.
                Program.TraceMod(DebugLevel.Normal, "DevTree", "Выделенный элемент дерева устройств: Не известный! ");
            }
        }


        /// <summary>
        /// Keeps the manager's multi-hub set in step with the tree's multi-selection. The set is
        /// rebuilt from the selected hub nodes each time.
        /// </summary>
        private void PART_treeView_OnMultiSelChanged(Dictionary<TreeViewItemEx, string> multiSelectedItems)
        {
            // A single selected item resets the multi-hub set and records the first hub as the
            // anchor. A larger selection is treated as multi-hub only when an anchor exists and at
            // least two hub nodes are selected.
            if (multiSelectedItems.Count == 1)
            {
                _manager.ModelsMultiSti.Clear();
                _manager.CurrentMultiSti= null;
                // With one selected item, the anchor is set only if that item is a hub node.
                // Otherwise it stays null and later larger selections are ignored.
                foreach (TreeViewItemEx item in multiSelectedItems.Keys)
                {
                    DeviceTreeItemSti tiSti = item.Tag as DeviceTreeItemSti;
                    if (tiSti != null)
                    {
                        _manager.CurrentMultiSti = tiSti.Model;
                    }
                }
            }
            else if (multiSelectedItems.Count > 1)
            {
                // Example: select hub 10, then add hub 20 to the selection. The count is 2 and the
                // anchor is hub 10, so the set becomes {10, 20} and the event is raised with hub
                // 10 and the multi flag set.
                if (_manager.CurrentMultiSti != null)
                {
                    _manager.ModelsMultiSti.Clear();
                    foreach (TreeViewItemEx item in multiSelectedItems.Keys)
                    {
                        DeviceTreeItemSti tiSti = item.Tag as DeviceTreeItemSti;
                        if (tiSti != null)
                        {
                            _manager.ModelsMultiSti.Add(tiSti.Model);
                        }
                    }
                    // A larger selection with fewer than two hub nodes raises nothing, and the set
                    // keeps the hubs it found.
                    if (_manager.ModelsMultiSti.Count > 1)
                    {
                        // Clearing StiTabName makes the multi-selection view start without a
                        // remembered tab.
                        _manager.CurrentMultiSti.TreeStructure.StiTabName = "";
                        RaiseEventDeviceTreeSelectionChanged(_manager.CurrentMultiSti, DeviceTreeItemTyp.Sti, 0, true);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a hub icon from the connection state. USB or PCN online wins over PCN existing,
        /// and anything else gets the plain icon.
        /// </summary>
        public static string IconStiSelect(MirevelDeviceModel model)
        {
            string iconHub;
            // Example: OnlineUsb is Usb and OnlinePcn is Exist, so the connected icon is chosen.
            if (model.OnlineUsb == MirevelOnline.Usb || model.OnlinePcn == MirevelOnline.Online)
            {
                iconHub = "pack://application:,,,/Controls/DeviceTree/Images/device.sti.connect.ico";
            }
            else if (model.OnlinePcn == MirevelOnline.Exist)
            {
                iconHub = "pack://application:,,,/Controls/DeviceTree/Images/device.sti.disconnect.ico";
            }
            else
            {
                iconHub = "pack://application:,,,/Controls/DeviceTree/Images/device.sti.ico";
            }
            return iconHub;
        }


        /// <summary>
        /// Updates only the icon of the first hub node whose serial matches the model. Hubs are
        /// matched by serial, not by reference.
        /// </summary>
        public void RefreshOnlineStatus(MirevelDeviceModel model)
        {
            foreach (TreeViewItemEx item in PART_treeView.Items)
            {
                DeviceTreeItem tiSti = item.Tag as DeviceTreeItem;
                // Every top-level node is cast without a null check, so the tree must hold only
                // DeviceTreeItem-tagged hub nodes here.
                if (tiSti.Model.Serial == model.Serial)
                {
                    tiSti.Node.Icon = ResourcesWpf.LoadImage(IconStiSelect(model)).Source;
                    break;
                }
            }
        }


        /// <summary>
        /// Sets the text shown after a hub's header to the version text followed by the tasks text,
        /// for the first hub node with a matching serial.
        /// </summary>
        public void RefreshAfterHeaderStatus(MirevelDeviceModel model)
        {
            foreach (TreeViewItemEx item in PART_treeView.Items)
            {
                DeviceTreeItem tiSti = item.Tag as DeviceTreeItem;
                if (tiSti.Model.Serial == model.Serial)
                {
                    // The two texts are joined directly, without a separator.
                    tiSti.Node.AfterHeader = model.VersionTextGet() + model.TasksTextGet();
                    break;
                }
            }
        }

        /// <summary>
        /// Selects the hub node matching the model's serial and scrolls it into view. A null model
        /// only scrolls the current selection into view.
        /// </summary>
        public void SelectDevice(MirevelDeviceModel model)
        {
            // No node is selected or changed for a null model.
            if (model == null)
            {
                PART_treeView.BringSelectedIntoView();
            }
            else foreach (TreeViewItemEx item in PART_treeView.Items)
                {
   
                    DeviceTreeItem tiSti = item.Tag as DeviceTreeItem;
                    if (tiSti !=null && tiSti.Model.Serial == model.Serial)
                    {
                        // If a child of the hub is already selected, the selection is left alone
                        // and the hub row is only scrolled into view, using a rectangle about 80%
                        // of the control's height (minimum 30).
                        if (IsFoundSelectedItemRecursive(item) == false)
                        {
                            // Setting IsSelected to false and then back to true forces a
                            // selection-changed notification even when the node was already
                            // selected.
                            if (tiSti.Node.IsSelected == false)
                            {
                                tiSti.Node.IsSelected = true; 
                            }
                            else
                            {
                                tiSti.Node.IsSelected = false;
                                tiSti.Node.IsSelected = true;
                            }

                            PART_treeView.BringSelectedIntoView();
                        }
                        else
                        {                             
                            // Example: a tree 500 units high gives a 400-unit rectangle. A tree 20
                            // units high gets the 30-unit minimum.
                            double d = PART_treeView.ActualHeight > 30 ? PART_treeView.ActualHeight * 8 / 10 : 30;
                            item.BringIntoView(new Rect(0, 0, 1, d));
                        }

                        break;
                    }
                }
        }

        /// <summary>
        /// Depth-first search of a node's descendants for a selected node. Children whose Tag is
        /// not a DeviceTreeItem are skipped with their whole subtree.
        /// </summary>
        private bool IsFoundSelectedItemRecursive(TreeViewItemEx item)
        {
            foreach (TreeViewItemEx subItem in item.Items)
            {
                DeviceTreeItem tiProp = subItem.Tag as DeviceTreeItem;
                // The selection flag is read through the item's Node rather than from the loop's
                // TreeViewItemEx.
                if (tiProp != null)
                {
                    if (tiProp.Node.IsSelected)
                    {
                        return true;
                    }
                    else if (IsFoundSelectedItemRecursive(subItem))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Opens the keys tab of a given partition on the hub with the given serial and selects key
        /// entry index there. Only the first matching hub is handled, and nothing changes if the
        /// partition node is missing.
        /// </summary>
        public void SelectKeysTab (uint serial, int razdel, int index)
        {
            foreach (TreeViewItemEx item in PART_treeView.Items)
            {

                DeviceTreeItem tiSti = item.Tag as DeviceTreeItem;
                if (tiSti != null && tiSti.Model.Serial == serial)
                {
                    // The hub is selected first, which sets Current, before its partition node is
                    // selected below.
                    SelectDevice(tiSti.Model);
                    
                    foreach (TreeViewItemEx itemR in item.Items)
                    {
                        DeviceTreeItemRazdel tiSubItem = itemR.Tag as DeviceTreeItemRazdel;

                        if (tiSubItem != null && tiSubItem.Typ == DeviceTreeItemTyp.Razdel && tiSubItem.RazdelOfTree == razdel)
                        {
                            // The tab name and key index are stored on the model before the node
                            // is selected, so the selection handler can read them. Partition 0
                            // keeps the key index on the hub model; other partitions keep it on
                            // each device in that partition.
                            tiSti.Model.TreeStructure.RazdelTabName[razdel] = "PART_tabRazdelKeys";
                            if (razdel == 0)
                            {
                                tiSti.Model.KeySelected = index;
                            }
                            else
                            {
                                foreach (MirevelDeviceModel m in tiSti.Model.Devices)
                                {
                                    if (m.Razdel == razdel)
                                    {
                                        m.KeySelected = index;
                                    }
                                }
                            }

                            // Same false/true toggle as in SelectDevice, so the keys tab is shown
                            // even when the partition was already selected.
                            if (tiSubItem.Node.IsSelected == false)
                            {
                                tiSubItem.Node.IsSelected = true;
                            }
                            else
                            {
                                tiSubItem.Node.IsSelected = false;
                                tiSubItem.Node.IsSelected = true;
                            }

                            PART_treeView.BringSelectedIntoView();
                            break;
                        }
                    }
                    // Stops after the first hub with a matching serial, whether or not the
                    // partition was found.
                    break;
                }

            }
        }


        /// <summary>
        /// Builds a hub node with its children off-tree and inserts it by serial. The children come
        /// in this order: relay group when present, partition 0 with device 0, the other partitions
        /// with their devices, then the slot. Expanded and selected states are restored from the
        /// model's TreeStructure. A null model adds nothing.
        /// </summary>
        public void AddDevice(MirevelDeviceModel model)
        {
            if (model != null)
            {
                // The hub item is created first, and its Node collects the child nodes before the
                // hub is inserted into the tree.
                DeviceTreeItemSti tiSti = new DeviceTreeItemSti(model);


                // Partition 0 and the address-0 device use the hub model itself.
                DeviceTreeItemRazdel tiSubRazd0 = new DeviceTreeItemRazdel(model, 0);
                // The address-0 device takes its master flag from the hub model's own IsMaster.
                DeviceTreeItemRcd tiDevice_0 = new DeviceTreeItemRcd(model, 0, model.IsMaster);

                // The relay group node is shown only when the hub has relays. Otherwise a stored
                // selection on it is moved to the hub node, so the selection never points at a
                // node that does not exist.
                if (model.ReleGroup.RelaysCount > 0)
                {
                    DeviceTreeItemGroupRele tiSubRG = new DeviceTreeItemGroupRele(model);

                    // A stored relay-group selection is applied only when the group node exists.
                    if (model.TreeStructure.GroupReleSelected == true)
                    {
                        tiSubRG.Node.IsSelected = true;
                    }

                    tiSti.Node.AddItem(tiSubRG.Node);
                }
                else
                {
                    if (model.TreeStructure.GroupReleSelected == true)
                    {
                        model.TreeStructure.GroupReleSelected = false;
                        model.TreeStructure.StiSelected = true;
                    }
                }    

                // Partition 0 and the hub's own device at address 0 are always created first, even
                // when Devices is empty.
                tiSubRazd0.Node.IsExpanded = model.TreeStructure.RazdelExpanded[0]; //тут ! так как с начала в дереве подразделов идет 0 подраздел, разворачиваем его
                if (model.TreeStructure.RazdelSelected[0] == true)
                {
                    tiSubRazd0.Node.IsSelected = true;
                }

                tiSti.Node.AddItem(tiSubRazd0.Node);


                if (model.TreeStructure.RcdSelected[0] == true)
                {
                    tiDevice_0.Node.IsSelected = true;
                }

                tiSubRazd0.Node.AddItem(tiDevice_0.Node);



                int razdel = 0;
                DeviceTreeItemRazdel tiSubRazd = tiSubRazd0;
                // Devices is walked in list order. tiSubRazd starts as partition 0, so devices
                // with partition 0 land under it.
                foreach (MirevelDeviceModel mr in model.Devices)
                {
                    // Each device node gets the hub model and the device's address, not the device
                    // model.
                    DeviceTreeItemRcd tiDevice = new DeviceTreeItemRcd(model, mr.Addr, mr.IsMaster);

                    // A new partition node starts whenever the device's Razdel differs from the
                    // previous one. This assumes Devices is grouped by partition; a partition that
                    // appears again after a gap gets a second node.
                    if (mr.Razdel != razdel)
                    {
                        razdel = mr.Razdel;

                        tiSubRazd = new DeviceTreeItemRazdel(model, razdel);

                        // RazdelExpanded and RazdelSelected are indexed by the tree partition
                        // number.
                        tiSubRazd.Node.IsExpanded = model.TreeStructure.RazdelExpanded[razdel];
                        if (model.TreeStructure.RazdelSelected[razdel] == true)
                        {
                            tiSubRazd.Node.IsSelected = true;
                        }

                        // Partition nodes are appended to the hub in the order they first appear
                        // in Devices.
                        tiSti.Node.AddItem(tiSubRazd.Node);
                    }

                    // RcdSelected is indexed by address 0..16. Addresses 20..23 are stored in
                    // SmkuSelected at address minus 20, so address 22 maps to slot 2. Any other
                    // address gets no restored selection.
                    if (mr.Addr < 17)//max addr + 1
                    {
                        if (model.TreeStructure.RcdSelected[mr.Addr] == true)
                        {
                            tiDevice.Node.IsSelected = true;
                        }
                    }
                    else
                    {
                        if (mr.Addr >= 20 && mr.Addr <= 23)
                        {
                            if (model.TreeStructure.SmkuSelected[mr.Addr - 20] == true)
                            {
                                tiDevice.Node.IsSelected = true;
                            }
                        }
                    }


                    // The device node goes under the most recently created partition node.
                    tiSubRazd.Node.AddItem(tiDevice.Node);

                }

                // The same fallback applies to the slot node. It is shown only for the four listed
                // module kinds and only on hub types that have slots.
                if (model.Config.BlockRcd != null)
                {
                    // The slot node is shown only for hub types that have slots.
                    if (MirevelDeviceModelConst.GetSlots(model.Typ).Count > 0)
                    {
                        // Only UPR1, UPR8, EKEY and LIVI_RZE modules get a slot node. For any
                        // other slot value, a stored slot selection moves to the hub.
                        if (model.Config.BlockRcd.Slot == MirevelSlot.UNSLOT_UPR1
                            || model.Config.BlockRcd.Slot == MirevelSlot.UNSLOT_UPR8
                            || model.Config.BlockRcd.Slot == MirevelSlot.UNSLOT_EKEY
                            || model.Config.BlockRcd.Slot == MirevelSlot.UNSLOT_LIVI_RZE
                            )
                        {
                            DeviceTreeItemSlot tiSubSlot = new DeviceTreeItemSlot(model);

                            if (model.TreeStructure.SlotSelected == true)
                            {
                                tiSubSlot.Node.IsSelected = true;
                            }

                            tiSti.Node.AddItem(tiSubSlot.Node);
                        }
                        else
                        {
                            if (model.TreeStructure.SlotSelected == true)
                            {
                                model.TreeStructure.SlotSelected = false;
                                model.TreeStructure.StiSelected = true;
                            }
                        }
                    }
                    else
                    {
                        if (model.TreeStructure.SlotSelected == true)
                        {
                            model.TreeStructure.SlotSelected = false;
                            model.TreeStructure.StiSelected = true;
                        }
                    }
                }

                // Hub nodes are kept in ascending serial order. The loop walks back from the end
                // until it finds a node with a smaller serial, so the new node goes right after
                // it. With serials 10, 30, 50, adding 40 gives index 2. With an empty tree, or
                // when every serial is larger, the index is 0.
                int itAdd = PART_treeView.Items.Count;

                // Example: serials 10, 30 and 50 with 40 added: 50 is not smaller, so itAdd goes
                // from 3 to 2, then 30 is smaller and the loop stops at 2.
                while (itAdd > 0)
                {
                    var tag =  (PART_treeView.Items[itAdd - 1] as TreeViewItemEx).Tag;
                    var tree_serial = (tag as DeviceTreeItem).Model.Serial;
                    if (tree_serial < model.Serial)
                        break;

                    itAdd--;
                }


                // States are set before insertion, so the node appears with its stored expanded
                // and selected state.
                tiSti.Node.IsExpanded = model.TreeStructure.StiExpanded;
                if (model.TreeStructure.StiSelected == true)
                {
                    tiSti.Node.IsSelected = true;
                }

                // The node is inserted at the serial-ordered index found above, not appended.
                PART_treeView.InsertItem(itAdd, tiSti.Node);
            }
        }

        /// <summary>
        /// Removes the first hub node whose serial matches the model. Nothing happens when no node
        /// matches.
        /// </summary>
        public void DeleteDevice(MirevelDeviceModel model)
        {
            foreach (TreeViewItemEx item in PART_treeView.Items)
            {
                // Hub nodes are matched by serial, so a new model object for the same hub, as
                // built by the factory reset, still finds its node.
                if ((item.Tag as DeviceTreeItem).Model.Serial == model.Serial)
                {
                    PART_treeView.DeleteItem(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds one hub's node from its model without recomputing or saving. UpdateDeviceEntire
        /// does both and then calls this.
        /// </summary>
        public void UpdateDeviceInTree(MirevelDeviceModel model)
        {
            // TreeStructureBlocked stays true while the hub's node is removed and rebuilt, so the
            // selection events raised by removing and re-adding nodes do not reach
            // OnDeviceTreeSelectionChanged and do not change _manager.Current. It must be cleared
            // afterwards, and if AddDevice throws it stays set and selection events stay muted.
            MirevelDeviceModel.TreeStructureBlocked = true;
            DeleteDevice(model);
            // The rebuilt node goes back to its serial-ordered place, with expanded and selected
            // states taken from the model's TreeStructure.
            AddDevice(model);
            MirevelDeviceModel.TreeStructureBlocked = false;
        }

    }
}
