/*
 * Shows a dialog that lists read and write commands for the configuration blocks of a device
 * model, and reports how many were chosen. The constructor stores the model, the tree item kind
 * and an address, and calls the model's RecursiveBlockOperationClear before any UI is built. When
 * the window loads, Window_Loaded picks blocks by tree item kind, device type, slot and firmware
 * support. It adds two ExecCommand items per block, one with false and one with true as the last
 * argument. Row clicks, the unselect button and CommandSetGroup change only each command's Check
 * flag. OkClick then derives CheckedItems from the IsRead and IsWrite flags of the blocks
 * themselves, not from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    ///     Окно выбора нужных комманд для чтения настроек с устройства или записи на устройства.
    /// </summary>
    public partial class WindowWriteReadCommand
    {
        /// <summary>
        /// Root device model. Its Config supplies most blocks, and GetModelByAddr resolves
        /// sub-models from it.
        /// </summary>
        private readonly MirevelDeviceModel _model;

        /// <summary>
        /// Kind of tree node the dialog was opened for. It alone selects the branch in
        /// Window_Loaded, and Module produces no commands.
        /// </summary>
        private readonly DeviceTreeItemTyp _treeTyp;

        /// <summary>
        /// Address passed to GetModelByAddr. Only the Razdel and Rcd branches read it; the other
        /// node kinds ignore it.
        /// </summary>
        private readonly int _addr;

        /// <summary>
        /// Backing value for CheckedItems. It stays zero unless OkClick runs, so a cancelled
        /// dialog, or one closed for having no commands, reports zero.
        /// </summary>
        private int _checkedItems;

        /// <summary>
        /// Количество выбранных комманд.
        /// </summary>
        public int CheckedItems
        {
            get { return _checkedItems; }
        }

        /// <summary>
        /// Only stores state and prepares the window. The command list is filled later, in
        /// Window_Loaded, once the Loaded event fires.
        /// </summary>
        public WindowWriteReadCommand(MirevelDeviceModel model, DeviceTreeItemTyp treeTyp, int addr)
        {
            _treeTyp = treeTyp;
            _model = model;
            _addr = addr;

            // Called before InitializeComponent, so the model's clear runs before any command list
            // exists or any Check is toggled in this dialog.
            _model.RecursiveBlockOperationClear();

            InitializeComponent();
            
            // The dialog is owned by Program.CurrentWindow and kept off the taskbar, so it behaves
            // as a child of that window rather than as a separate taskbar entry.
            Owner = Program.CurrentWindow;
            
            ShowInTaskbar = false;
            
            // Bindings in the XAML resolve against the window itself, which exposes CheckedItems.
            DataContext = this;
            
            // Explicit start value. OkClick recomputes the count from scratch anyway.
            _checkedItems = 0;
        }

        /// <summary>
        /// Each block that passes its checks adds a false command and then a true command, so the
        /// list always has an even length and is grouped by block in the order written below. For
        /// example, an Sti node whose config has only BlockMi and BlockSti yields four items: Mi
        /// false, Mi true, Sti false, Sti true.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var commands = new List<ExecCommand>();

            switch (_treeTyp)
            {
                // Sti node: every block in this branch comes from the root model's Config, and any
                // null block is simply skipped.
                case DeviceTreeItemTyp.Sti:

                    if (_model.Config.BlockMi != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockMi, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockMi, true));
                    }

                    if (_model.Config.BlockMi2 != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockMi2, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockMi2, true));
                    }

                    if (_model.Config.BlockDns != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockDns, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockDns, true));
                    }

                    if (_model.Config.BlockDns2 != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockDns2, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockDns2, true));
                    }

                    if (_model.Config.BlockData != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockData, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockData, true));
                    }

                    if (_model.Config.BlockSms != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockSms, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockSms, true));
                    }

                    if (_model.Config.BlockVoice != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockVoice, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockVoice, true));
                    }

                    if (_model.Config.BlockTranzit != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockTranzit, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockTranzit, true));
                    }

                    // Ethernet blocks are offered only for the device types listed. For any other
                    // type, BlockEth and BlockEth2 are left out even when present.
                    if (_model.Typ == MirevelDeviceTyp.Sti ||
                        _model.Typ == MirevelDeviceTyp.Sti32 ||
                        _model.Typ == MirevelDeviceTyp.Lan ||
                        _model.Typ == MirevelDeviceTyp.Lan2 ||
                        _model.Typ == MirevelDeviceTyp.Moser48 ||
                        _model.Typ == MirevelDeviceTyp.Lgk ||
                        _model.Typ == MirevelDeviceTyp.KtsUsb ||
                        _model.Typ == MirevelDeviceTyp.MoserUsb ||
                        _model.Typ == MirevelDeviceTyp.MoserUsb2 ||
                        _model.Typ == MirevelDeviceTyp.MoserUsb8 ||
                        _model.Typ == MirevelDeviceTyp.KtsUsb8 ||
                        _model.Typ == MirevelDeviceTyp.Moser ||
                        _model.Typ == MirevelDeviceTyp.KtsUsbLife ||
                        _model.Typ == MirevelDeviceTyp.KtsUsb32 ||
                        _model.Typ == MirevelDeviceTyp.Seism
                    )
                    {
                        if (_model.Config.BlockEth != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockEth, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockEth, true));
                        }

                        if (_model.Config.BlockEth2 != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockEth2, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockEth2, true));
                        }
                    }

                    // Wi-Fi and Sti blocks have no device-type condition; they appear for any type
                    // whenever the block exists.
                    if (_model.Config.BlockWifi != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockWifi, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockWifi, true));
                    }

                    if (_model.Config.BlockSti != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockSti, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockSti, true));
                    }

                    // In the Sti node the DVN block is offered only for Kts, MoserUsb2 and Kts32,
                    // and only when it exists. The Rcd and Slot branches offer the same root block
                    // under different conditions.
                    if ((_model.Typ == MirevelDeviceTyp.Kts || _model.Typ == MirevelDeviceTyp.MoserUsb2 || _model.Typ == MirevelDeviceTyp.Kts32)
                        && _model.Config.BlockDvn != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockDvn, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockDvn, true));
                    }

                    break;

                // Razdel node: blocks come from the sub-model returned by GetModelByAddr for
                // _addr, not from the root model.
                case DeviceTreeItemTyp.Razdel:
                    
                    var model = _model.GetModelByAddr(_addr);

                    if (model.Config.BlockRcd != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockRcd, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockRcd, true));
                    }

                    if (model.Config.BlockRcdMars != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockRcdMars, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockRcdMars, true));
                    }

                    if (model.Config.BlockPresence != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockPresence, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockPresence, true));
                    }

                    if (model.Config.BlockKeysTransCod != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockKeysTransCod, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockKeysTransCod, true));
                    }

                    // Keys, Keys2 and KeysMars are separate checks, so several key blocks can
                    // appear together, each as its own pair.
                    if (model.Config.BlockKeys != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockKeys, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockKeys, true));
                    }

                    if (model.Config.BlockKeys2 != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockKeys2, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockKeys2, true));
                    }

                    if (model.Config.BlockKeysMars != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockKeysMars, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockKeysMars, true));
                    }

                    if (model.Config.BlockKts != null)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockKts, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockKts, true));
                    }

                    // Partite blocks need both a non-null block and IsSupportedByFirmware. A
                    // present block whose firmware support is false is not listed. The three
                    // Partite blocks are tested independently.
                    if (model.Config.BlockPartite != null && model.Config.BlockPartite.IsSupportedByFirmware)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockPartite, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockPartite, true));
                    }

                    if (model.Config.BlockPartite2 != null && model.Config.BlockPartite2.IsSupportedByFirmware)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockPartite2, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockPartite2, true));
                    }

                    if (model.Config.BlockPartite3 != null && model.Config.BlockPartite3.IsSupportedByFirmware)
                    {
                        commands.Add(new ExecCommand(this, model.Config.BlockPartite3, false));
                        commands.Add(new ExecCommand(this, model.Config.BlockPartite3, true));
                    }

                    break;

                // Rcd node mixes sources. Shls, ShlsMars, Schedules, Power, the Outputs and Tamper
                // blocks, RelaysPanel, Partite and Smku come from the addressed sub-model. Dvn,
                // DvnEx, Dallas, Telem and TelemEasy are read from the root model.
                case DeviceTreeItemTyp.Rcd:
                    
                    var rcd = _model.GetModelByAddr(_addr);

                    // The type test is on the root model. When it is KtsGsm, KtsGsm8 or KtsGsm32,
                    // the sub-model's BlockShls is never offered. BlockShlsMars below has no such
                    // exclusion.
                    if ((_model.Typ != MirevelDeviceTyp.KtsGsm && _model.Typ != MirevelDeviceTyp.KtsGsm8 && _model.Typ != MirevelDeviceTyp.KtsGsm32) &&
                        rcd.Config.BlockShls != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockShls, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockShls, true));
                    }

                    if (rcd.Config.BlockShlsMars != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockShlsMars, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockShlsMars, true));
                    }

                    if (rcd.Config.BlockSchedules != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockSchedules, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockSchedules, true));
                    }

                    // Root-model DVN and extended DVN blocks are offered only when the root type
                    // is one of those listed.
                    if (_model.Typ == MirevelDeviceTyp.Sti ||
                        _model.Typ == MirevelDeviceTyp.Sti32 ||
                        _model.Typ == MirevelDeviceTyp.GsmUsb ||
                        _model.Typ == MirevelDeviceTyp.GsmUsb32 ||
                        _model.Typ == MirevelDeviceTyp.MoserUsb4G ||
                        _model.Typ == MirevelDeviceTyp.KtsUsb8 ||
                        _model.Typ == MirevelDeviceTyp.Moser ||
                        _model.Typ == MirevelDeviceTyp.KtsShlsShpls ||
                        _model.Typ == MirevelDeviceTyp.Lan ||
                        _model.Typ == MirevelDeviceTyp.Lan2 ||
                        _model.Typ == MirevelDeviceTyp.Lgk ||
                        _model.Typ == MirevelDeviceTyp.KtsUsb ||
                        _model.Typ == MirevelDeviceTyp.Radar ||
                        _model.Typ == MirevelDeviceTyp.Sti2 ||
                        _model.Typ == MirevelDeviceTyp.MoserLan ||
                        _model.Typ == MirevelDeviceTyp.KtsUsbLife ||
                        _model.Typ == MirevelDeviceTyp.RRev ||
                        _model.Typ == MirevelDeviceTyp.KtsUsb32 ||
                        _model.Typ == MirevelDeviceTyp.Seism ||
                        _model.Typ == MirevelDeviceTyp.Kats2 ||
                        _model.Typ == MirevelDeviceTyp.MoserUsb ||
                        _model.Typ == MirevelDeviceTyp.MoserUsb2
                    )
                    {
                        if (_model.Config.BlockDvn != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockDvn, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockDvn, true));
                        }

                        if (_model.Config.BlockDvnEx != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockDvnEx, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockDvnEx, true));
                        }
                    }

                    // This test uses the sub-model's own type. For Scs or Sts it adds the
                    // sub-model's BlockDvn. If the root type also matched the list above, both the
                    // root and the sub-model DVN blocks appear, as separate pairs.
                    if (rcd.Typ == MirevelDeviceTyp.Scs || rcd.Typ == MirevelDeviceTyp.Sts)
                    {
                        if (rcd.Config.BlockDvn != null)
                        {
                            commands.Add(new ExecCommand(this, rcd.Config.BlockDvn, false));
                            commands.Add(new ExecCommand(this, rcd.Config.BlockDvn, true));
                        }
                    }

                    if (rcd.Config.BlockPower != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockPower, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockPower, true));
                    }

                    if (rcd.Config.BlockOutputs != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputs, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputs, true));
                    }

                    if (rcd.Config.BlockOutputs2 != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputs2, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputs2, true));
                    }

                    if (rcd.Config.BlockOutputs2Remote != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputs2Remote, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputs2Remote, true));
                    }

                    if (rcd.Config.BlockOutputsMars != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputsMars, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockOutputsMars, true));
                    }

                    if (rcd.Config.BlockTamper != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockTamper, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockTamper, true));
                    }

                    if (rcd.Config.BlockTamperMars != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockTamperMars, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockTamperMars, true));
                    }

                    if (rcd.Config.BlockRelaysPanel != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockRelaysPanel, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockRelaysPanel, true));
                    }

                    // Same firmware-support rule as in the Razdel branch, but only the first
                    // Partite block is considered for an Rcd node.
                    if (rcd.Config.BlockPartite != null && rcd.Config.BlockPartite.IsSupportedByFirmware)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockPartite, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockPartite, true));
                    }

                    if (rcd.Config.BlockSmku != null)
                    {
                        commands.Add(new ExecCommand(this, rcd.Config.BlockSmku, false));
                        commands.Add(new ExecCommand(this, rcd.Config.BlockSmku, true));
                    }

                    // Dallas and both telemetry blocks are read from the root model even though
                    // the node is an Rcd.
                    if (_model.Config.BlockDallas != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockDallas, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockDallas, true));
                    }

                    if (_model.Config.BlockTelem != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockTelem, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockTelem, true));
                    }

                    if (_model.Config.BlockTelemEasy != null)
                    {
                        commands.Add(new ExecCommand(this, _model.Config.BlockTelemEasy, false));
                        commands.Add(new ExecCommand(this, _model.Config.BlockTelemEasy, true));
                    }

                    break;

                // Slot node: the slot position is taken from the root model's BlockRcd.
                case DeviceTreeItemTyp.Slot:

                    var slot = _model.Config.BlockRcd.Slot;

                    // An Upper slot offers the Ethernet and Telecom blocks, Down2 or Down3 offers
                    // DVN, and any other slot value leaves the list empty.
                    if (slot == MirevelSlot.Upper)
                    {
                        if (_model.Config.BlockEth != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockEth, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockEth, true));
                        }

                        if (_model.Config.BlockTelecom != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockTelecom, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockTelecom, true));
                        }
                    }
                    else
                    {
                        if ((slot == MirevelSlot.Down2 || slot == MirevelSlot.Down3) && _model.Config.BlockDvn != null)
                        {
                            commands.Add(new ExecCommand(this, _model.Config.BlockDvn, false));
                            commands.Add(new ExecCommand(this, _model.Config.BlockDvn, true));
                        }
                    }

                    break;

                // Module nodes add nothing, so the empty-list path below closes the dialog.
                case DeviceTreeItemTyp.Module:
                    break;
            }

            // The list view shows this list. PART_buttonUnselect_Click and CommandSetGroup read
            // the same objects back through Items.
            PART_listViewCommands.ItemsSource = commands;

            // Commands come in pairs, so a count below 3 means zero blocks or one block. The hint
            // is hidden in that case. Two blocks give 4 items and keep it visible.
            if (commands.Count < 3)
            {
                PART_labelHint.Visibility = Visibility.Collapsed;
            }

            // With nothing to choose, the user is told so and the dialog closes with a false
            // result. Setting DialogResult closes a window shown with ShowDialog. CheckedItems
            // stays zero.
            if (commands.Count == 0)
            {
                WindowMessageBox.ShowInformation("Нет команд доступных для выполнения.");
                DialogResult = false;
            }
        }

        /// <summary>
        /// Нажата кнопка "Ок".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Reset first, so a repeated call does not add to an earlier total.
            _checkedItems = 0;

            // Each block contributes up to two: one for IsRead and one for IsWrite. Root blocks
            // are counted here, and below, the blocks of each entry in Devices; nothing deeper
            // than that level is visited. Example: a root block with both flags set plus a device
            // block with only IsWrite gives 3.
            foreach (var block in _model.Config.Blocks)
            {
                if (block.IsRead)
                {
                    _checkedItems++;
                }

                if (block.IsWrite)
                {
                    _checkedItems++;
                }
            }

            foreach (var device in _model.Devices)
            {
                foreach (var block in device.Config.Blocks)
                {
                    if (block.IsRead)
                    {
                        _checkedItems++;
                    }

                    if (block.IsWrite)
                    {
                        _checkedItems++;
                    }
                }
            }

            // A true result closes the dialog after the count is final, so CheckedItems is already
            // set when the dialog closes.
            DialogResult = true;
        }
        
        /// <summary>
        /// Нажата кнопка "Отмена".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Closes with a false result without touching CheckedItems.
            DialogResult = false;
        }

        /// <summary>
        /// Был нажат Enter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter accepts through OkClick, so CheckedItems is counted the same way as for the
            // OK button.
            if (e.Key == Key.Return)
            {
                OkClick(sender, e);
            }
        }

        /// <summary>
        /// Отработка клика по строке в списке.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_listViewHandleClick(object sender, MouseButtonEventArgs e)
        {
            // Hooked per list row: sender is the clicked ListViewItem, and its Content is the
            // ExecCommand bound to that row.
            var item = (ListViewItem) sender;

            if (item != null)
            {
                var command = (ExecCommand) item.Content;
                // Toggles, so a second click on the same row restores the earlier state.
                command.Check = !command.Check;
            }
        }

        /// <summary>
        /// Нажата кнопка "Сбросить выделение".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_buttonUnselect_Click(object sender, RoutedEventArgs e)
        {
            // Clears Check on every listed command, both the false and the true variant of each
            // block.
            for (var i = 0; i < PART_listViewCommands.Items.Count; i++)
            {
                var command = (ExecCommand) PART_listViewCommands.Items[i];
                command.Check = false;
            }
        }

        /// <summary>
        /// Группировка по чтению/записи.
        /// </summary>
        /// <param name="isRead"></param>
        /// <param name="value"></param>
        public void CommandSetGroup(bool isRead, bool value)
        {
            // Public and callable from outside the window; each ExecCommand receives this window
            // in its constructor. It sets Check to value on every command whose IsRead equals
            // isRead and leaves the rest alone. For example, isRead true with value false unchecks
            // every command with IsRead true, while the others keep their state.
            for (var i = 0; i < PART_listViewCommands.Items.Count; i++)
            {
                var command = (ExecCommand) PART_listViewCommands.Items[i];

                if (command.IsRead == isRead)
                {
                    command.Check = value;
                }
            }
        }
    }
}
