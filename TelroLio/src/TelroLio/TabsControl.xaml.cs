/*
 * Hosts the tabbed workspace that edits whichever device-tree item is selected. SetView stores the
 * model, item type and address, hides every tab and clears every child control's Model. It then
 * shows and binds only the tabs that the item's type and config blocks call for, selects the saved
 * tab or the first one shown, and fills the header and status strings. When the user picks a tab,
 * PART_tabControl_SelectionChanged passes it to ActiveWorkspaceTabSave, which records the name in
 * the model's TreeStructure, picks a help page in RefreshCommentArea and raises
 * OnTabSelectionChanged. Child controls call back here for journal read, delete and export, for
 * temperature sensor add and delete, and for tactic changes; a tactic change recomputes relays and
 * raises OnUpdateTreeStructure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using SolteRex;

namespace TelroLio
{
    public partial class TabsControl : UserControl
    {

        /// <summary>
        /// Device model being edited. Only SetView assigns it, and every handler and help lookup
        /// here reads it, so a callback that runs before the first SetView sees null.
        /// </summary>
        private MirevelDeviceModel _model;

        /// <summary>
        /// Kind of tree item passed to SetView. It decides which branch SetView takes, where
        /// ActiveWorkspaceTabSave stores the tab name, and some choices in RefreshCommentArea.
        /// </summary>
        private DeviceTreeItemTyp _itemType;

        /// <summary>
        /// Address passed to SetView. Depending on _itemType it indexes
        /// TreeStructure.RazdelTabName, is passed to GetModelByAddr or GetModelByRazdel, or, as 0,
        /// makes several RefreshCommentArea branches choose by the device's own type.
        /// </summary>
        private int _adr;

        public DeviceTreeItemTyp ItemType { get { return _itemType; } }

        public int Adr { get { return _adr; } }

        public MirevelDeviceModel Model { get { return _model; } }

        /// <summary>
        /// Header text for the workspace. SetView fills it from a resource string for each known
        /// item type and leaves it empty when the model is null or the type matches no branch.
        /// </summary>
        public string StrWorkspacesHeader { get; set; }

        /// <summary>
        /// Status-bar text. Each SetView call resets it to the statusReady resource, and then
        /// SetStatusStr rebuilds it for the selected item.
        /// </summary>
        public string StrStatusBar { get; set; }

        /// <summary>
        /// Pack URI of the help page for the current tab, recomputed by RefreshCommentArea. Like
        /// the two strings above it is a plain auto-property with no change notice, so readers
        /// fetch it again after OnTabSelectionChanged.
        /// </summary>
        public Uri UriCommentArea { get; set; }

        /// <summary>
        /// Raised with no arguments after a chosen tab has been saved and its help URI refreshed,
        /// and at the end of SetView when no tab is shown.
        /// </summary>
        public event TabSelectionChangedHandler OnTabSelectionChanged;

        /// <summary>
        /// Raised with the current model after relays have been recomputed because a child control
        /// reported a tactic, section or protocol change.
        /// </summary>
        public event UpdateTreeStructureHandler OnUpdateTreeStructure;

        public TabsControl()
        {
            // Defaults are set before InitializeComponent, so the header and status start as empty
            // strings rather than null. The help area starts on help_null.html, the same page
            // RefreshCommentArea falls back to.
            StrWorkspacesHeader = "";
            StrStatusBar = "";
            UriCommentArea = new Uri("pack://application:,,,/Html/help_null.html", UriKind.Absolute);
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The journal and temperature controls get their callbacks through Init rather than
            // through events, and they call OnJournalControl and OnTempSensorControl for each
            // command the user issues.
            PART_stiJournalControl.Init(OnJournalControl);
            PART_tempControl.Init(OnTempSensorControl);
            PART_rcdOutputsControl.CallbackTacticChanged += OutControlTacticChanged_Callback;
            PART_slotSmkuControl.CallbackTacticChanged += OutControlTacticChanged_Callback;
            PART_razdelConfigControl.CallbackSelfRazdelChanged += OutControlTacticChanged_Callback;
            // The protocol callback rebinds the outputs control and then runs the same relay and
            // tree update used by the tactic and section subscriptions around it.
            PART_rieltaControl.CallbackProtoChanged += RieltaControlProtoChanged_Callback;
            PART_rieltaControl.CallbackTacticChanged += OutControlTacticChanged_Callback;
        }

        private void RaiseEventTabSelectionChanged()
        {
            // The null check skips the call when nothing has subscribed; invoking a null delegate
            // would throw NullReferenceException.
            if (OnTabSelectionChanged != null) OnTabSelectionChanged();
        }

        private void RaiseEventUpdateTreeStructure()
        {
            // Passes _model so the subscriber gets the device whose relays were just recomputed.
            // Nothing is sent when there are no subscribers.
            if (OnUpdateTreeStructure != null) OnUpdateTreeStructure(_model);
        }

        /// <summary>
        /// Runs a journal command issued by the journal control. data must be the journal object;
        /// anything else, including null, shows the journalNotDefined error and does nothing. Read
        /// and delete run in the modal WindowReadJournal with rs485Adr, then rebind the journal
        /// control to the sub-model at that address so it shows what the dialog left in the model.
        /// Export writes the rows the journal view model currently holds to a text file the user
        /// picks.
        /// </summary>
        private void OnJournalControl(int rs485Adr, JournalCommandControlOperation oper, object data)
        {
            MirevelDeviceModelConstJournal journal = data as MirevelDeviceModelConstJournal;
            if (journal == null)
            {
                // A missing or mistyped journal ends the command here, before any operation can
                // use journal.Name.
                WindowMessageBox.ShowError(Application.Current.FindResource("journalNotDefined").ToString());
                return;
            }
            switch (oper)
            {
                case JournalCommandControlOperation.ReadJournal:
                    // ShowDialog blocks until the read window closes, so the rebinding below
                    // always runs after the read has finished or been abandoned.
                    WindowReadJournal readWindow = new WindowReadJournal(rs485Adr, JournalBaseOperation.Read, _model, journal);
                    readWindow.ShowDialog();
                    // Setting Model to null first makes the next assignment a real change of
                    // value, even when GetModelByAddr returns the object already bound, so the
                    // control's setter sees two changes.
                    PART_stiJournalControl.Model = null;
                    PART_stiJournalControl.Model = _model.GetModelByAddr(rs485Adr);
                    break;
                case JournalCommandControlOperation.DeleteJournal:
                    // Deletion asks first and shows the localized journal name in quotes. Any
                    // answer other than Yes leaves the journal and the control untouched.
                    MessageBoxResult result = WindowMessageBox.ShowQuestion(Application.Current.FindResource("clear").ToString() + " '" + PART_stiJournalControl.JournalNameLocalize(journal.Name) + "'?");
                    if (result == MessageBoxResult.Yes)
                    {
                        // The delete runs through the same window as a read, switched by
                        // JournalBaseOperation.Delete, and is followed by the same null-then-model
                        // rebind.
                        WindowReadJournal deleteWindow = new WindowReadJournal(rs485Adr, JournalBaseOperation.Delete, _model, journal);
                        deleteWindow.ShowDialog();
                        PART_stiJournalControl.Model = null;
                        PART_stiJournalControl.Model = _model.GetModelByAddr(rs485Adr);
                    }
                    break;
                case JournalCommandControlOperation.ExportJournal:
                    // Заранее выделим список записей
                    ObservableCollection<JournalLogEvent> events = null;
                    try
                    {
                        // Export takes the rows already loaded in the journal control's view
                        // model, not a fresh read from the device, so the file holds only what
                        // that collection has. If it has no rows, a notice is shown and break
                        // leaves the switch before any dialog opens.
                        events = PART_stiJournalControl.JournalViewModel.JournalViewModelColl;
                        if (events.Count == 0)
                        {
                            WindowMessageBox.ShowInformation(Application.Current.FindResource("noEntriesToExport").ToString());
                            break;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Each export step has its own try, and its error text carries a step
                        // number from 1 to 5 so the message shows which step threw. Every catch
                        // ends the command with break, which exits the switch case.
                        WindowMessageBox.ShowError(Application.Current.FindResource("logExportError").ToString() + " 1: " + ex.Message);
                        break;
                    }

                    Microsoft.Win32.SaveFileDialog dialog = null;
                    // The dialog is created in its own try, so a failure here is reported as step
                    // 2 and nothing after it runs.
                    try { dialog = new Microsoft.Win32.SaveFileDialog(); }
                    catch (Exception ex)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("logExportError").ToString() + " 2: " + ex.Message);
                        break;
                    }

                    // The default file name is the localized journal name, a space, the current
                    // local date-time and .txt. DateTime.ToString uses the culture's separators,
                    // and ':' and '/' are not allowed in Windows file names, so both are replaced
                    // with '.'.
                    try { dialog.FileName = PART_stiJournalControl.JournalNameLocalize(journal.Name) + " " + System.DateTime.Now.ToString().Replace(':', '.').Replace('/', '.') + ".txt"; }
                    catch (Exception ex)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("logExportError").ToString() + " 3: " + ex.Message);
                        break;
                    }

                    try
                    {
                        // The filter lists *.txt first and *.* second, with localized labels for
                        // each description|pattern pair.
                        dialog.Filter = Application.Current.FindResource("docsTxt").ToString() + " (*.txt)|*.txt|" + Application.Current.FindResource("docsAll").ToString() + " (*.*)|*.*";
                        dialog.InitialDirectory = Program.GetInitialFolderOrDefault(0);    // Начальная папка = Папка с последним открытым файлом
                        dialog.Title = Application.Current.FindResource("save").ToString();
                    }
                    catch (Exception ex)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("logExportError").ToString() + " 4: " + ex.Message);
                        break;
                    }

                    // true = Нажата кнопка сохранить
                    bool? result2 = false;
                    // The owner is Program.CurrentWindow, so the save dialog is modal to that
                    // window. ShowDialog returns true only when the user saves.
                    try { result2 = dialog.ShowDialog(Program.CurrentWindow); }
                    catch (Exception ex)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("logExportError").ToString() + " 5: " + ex.Message);
                        break;
                    }
                    // GetValueOrDefault turns a null result into false, so only an explicit save
                    // writes anything. The chosen folder then goes into slot 0 of
                    // Program.Config.FolderPaths before the file is opened; slot 0 is the one
                    // GetInitialFolderOrDefault(0) reads next time, so the folder is remembered
                    // even if writing fails.
                    if (result2.GetValueOrDefault())
                    {
                        // Save document
                        try
                        {
                            // Обновим папку экспорта интерфейса
                            Program.Config.FolderPaths[0] = Path.GetDirectoryName(dialog.FileName);
                            TextWriter writer = new StreamWriter(dialog.FileName, false, Encoding.GetEncoding(1251));   // 1251 - Windows, Cyrillic; false - rewrite file
                            foreach (JournalLogEvent item in events)
                            {
                                // Each row becomes Time, " - ", Text and a CR LF pair. When
                                // PrependCounter is set, Counter is written directly in front of
                                // Time with nothing between them.
                                if (item.PrependCounter)
                                {
                                    writer.Write(item.Counter + item.Time + " - " + item.Text + "\r\n");
                                }
                                else
                                {
                                    writer.Write(item.Time + " - " + item.Text + "\r\n");
                                }
                            }
                            // Close flushes the buffered text to disk and releases the file.
                            writer.Close();
                        }
                        catch (Exception ex)
                        {
                            // Write errors carry no step number, unlike the five setup steps
                            // above, and a failed write leaves whatever was written so far.
                            WindowMessageBox.ShowError(Application.Current.FindResource("logExportError").ToString() + ": " + ex.Message);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles temperature sensor commands from PART_tempControl. data is unboxed to int as the
        /// sensor address, so anything other than a boxed int throws InvalidCastException before
        /// the switch. Both branches end by clearing and rebinding the control so it rereads the
        /// model.
        /// </summary>
        private void OnTempSensorControl(TempSensorOperation oper, object data)
        {
            int adr = (int)data;
            switch (oper)
            {
                case TempSensorOperation.Add:
                    MirevelDeviceModel addModel = _model;
                    if (addModel != null)
                    {
                        // The search dialog receives the model and reports the chosen sensor
                        // through SelectedGid and SelectedRomId, which are read only after it
                        // closes.
                        WindowSearchDallas dialog = new WindowSearchDallas(addModel);
                        dialog.ShowDialog();
                        // The sensor is added only when the dialog reports AllComplete. Cancelling
                        // adds nothing, but the control is still rebound below.
                        if (dialog.AllComplete)
                        {
                            addModel.TemperatureSensorAdd(adr, dialog.SelectedGid, dialog.SelectedRomId);
                        }
                    }
                    // Обновим интерфейс
                    PART_tempControl.Model = null;
                    // When _model is null the control is rebound to null, which leaves it empty.
                    PART_tempControl.Model = addModel;
                    break;
                case TempSensorOperation.Delete:
                    MirevelDeviceModel deleteModel = _model;
                    // Delete runs at once with no confirmation, unlike journal deletion, and
                    // removes the sensor at adr from the model.
                    deleteModel.TemperatureSensorDelete(adr);
                    // Обновим интерфейс
                    PART_tempControl.Model = null;
                    PART_tempControl.Model = deleteModel;
                    break;
            }
        }

        /// <summary>
        /// Изменились тактика или конфигурация раздела
        /// </summary>
        private void OutControlTacticChanged_Callback(object sender)
        {
            // Shared by the outputs, slot, section-config and PART_rieltaControl callbacks. Relays
            // are recomputed in the model first and the tree update is raised after, so
            // subscribers see the model as SetRelays left it.
            _model.SetRelays();
            RaiseEventUpdateTreeStructure();                        // Инициируем обновление дерева
        }

        /// <summary>
        /// Изменился протокол БРЭЗ
        /// </summary>
        private void RieltaControlProtoChanged_Callback(object sender)
        {
            // Обновим интерфейс выходов для ШЛ
            PART_rcdOutputsControl.Model = null;
            // Rebinding PART_rcdOutputsControl makes it rebuild from the model under the new
            // protocol. Passing null as sender is harmless because the callback never reads
            // sender.
            PART_rcdOutputsControl.Model = _model;
            OutControlTacticChanged_Callback(null);
        }

        private void PART_tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a single added item is handled. SelectionChanged is a bubbling routed event, so
            // selectors nested inside the tabs raise it here too; their items are not TabItems,
            // and the cast filters them out. Zero or several added items save nothing.
            if (e.AddedItems.Count == 1)
            {
                TabItem tab = e.AddedItems[0] as TabItem;
                if (tab != null) ActiveWorkspaceTabSave(tab.Name);
            }
        }

        /// <summary>
        /// Records the chosen tab name for the current item in the model's TreeStructure so that
        /// SetView can reopen it later, then updates the help URI and raises OnTabSelectionChanged.
        /// GroupRele and Slot items, and a null model, skip the save but still refresh and raise.
        /// </summary>
        private void ActiveWorkspaceTabSave(string tabName)
        {
            
            if (_model != null) 
            {
                // One name is kept per device item, and one per section, indexed directly by _adr.
                if (_itemType == DeviceTreeItemTyp.Sti) _model.TreeStructure.StiTabName = tabName;
                else if (_itemType == DeviceTreeItemTyp.Razdel) _model.TreeStructure.RazdelTabName[_adr] = tabName;
                else if (_itemType == DeviceTreeItemTyp.Rcd)
                {
                    MirevelDeviceModel rcd = _model.GetModelByAddr(_adr);
                    // Rcd tab names are stored in blocks of 17 per section, at index 17 *
                    // rcd.Razdel + _adr. For example, section 2 and address 5 give 39. Addresses
                    // of 17 and above store nothing, and SetView reads the same index back.
                    if (_adr < 17) _model.TreeStructure.RcdTabName[17 * rcd.Razdel + _adr] = tabName;
                }
            }
            RefreshCommentArea(tabName);
            RaiseEventTabSelectionChanged();
        }

        /// <summary>
        /// Selects the tab whose Name equals tabName. Every tab is deselected first, so at most one
        /// ends up selected; a name that matches none, including an empty string, leaves all tabs
        /// deselected.
        /// </summary>
        private void ActiveWorkspaceTabActivate(string tabName)
        {
            
            PART_tabStiNotify.IsSelected = false;
            PART_tabStiExtra.IsSelected = false;

            PART_tabStiUsers.IsSelected = false;

            PART_tabStiJournal.IsSelected = false;
            PART_tabStiTasks.IsSelected = false;
            PART_tabStiMonitor.IsSelected = false;

            PART_tabMgmGroup.IsSelected = false;

            PART_tabRazdelConfig.IsSelected = false;
            PART_tabRazdelKeys.IsSelected = false;

            PART_tabRcdShl.IsSelected = false;
            PART_tabRcdPower.IsSelected = false;
            PART_tabRcdOutputs.IsSelected = false;
            PART_tabRcdExtra.IsSelected = false;

            PART_tabSlotStrelec.IsSelected = false;
            PART_tabSlotInterface.IsSelected = false;
            PART_tabSlotPstn.IsSelected = false;
            PART_tabSlotBolid.IsSelected = false;
            PART_tabSlotSprut.IsSelected = false;
            PART_tabRubezh.IsSelected = false;
            PART_tabSlotAstra.IsSelected = false;
            PART_tabSlotRielta.IsSelected = false;
            PART_tabSlotSmku.IsSelected = false;
            PART_tabTemp.IsSelected = false;
            // Each match returns at once, so only the first equal Name is selected and the
            // remaining tests are skipped.
            if (tabName == PART_tabStiNotify.Name)
            {
                PART_tabStiNotify.IsSelected = true;
                return;
            }
            if (tabName == PART_tabStiExtra.Name)
            {
                PART_tabStiExtra.IsSelected = true;
                return;
            }
            if (tabName == PART_tabStiUsers.Name)
            {
                PART_tabStiUsers.IsSelected = true;
                return;
            }
            if (tabName == PART_tabStiJournal.Name)
            {
                PART_tabStiJournal.IsSelected = true;
                return;
            }
            if (tabName == PART_tabStiTasks.Name)
            {
                PART_tabStiTasks.IsSelected = true;
                return;
            }
            if (tabName == PART_tabStiMonitor.Name)
            {
                PART_tabStiMonitor.IsSelected = true;
                return;
            }
            if (tabName == PART_tabMgmGroup.Name)
            {
                PART_tabMgmGroup.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRazdelConfig.Name)
            {
                PART_tabRazdelConfig.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRazdelKeys.Name)
            {
                PART_tabRazdelKeys.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRcdShl.Name)
            {
                PART_tabRcdShl.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRcdPower.Name)
            {
                PART_tabRcdPower.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRcdOutputs.Name)
            {
                PART_tabRcdOutputs.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRcdExtra.Name)
            {
                PART_tabRcdExtra.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotStrelec.Name)
            {
                PART_tabSlotStrelec.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotInterface.Name)
            {
                PART_tabSlotInterface.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotPstn.Name)
            {
                PART_tabSlotPstn.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotBolid.Name)
            {
                PART_tabSlotBolid.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotSprut.Name)
            {
                PART_tabSlotSprut.IsSelected = true;
                return;
            }
            if (tabName == PART_tabRubezh.Name)
            {
                PART_tabRubezh.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotAstra.Name)
            {
                PART_tabSlotAstra.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotRielta.Name)
            {
                PART_tabSlotRielta.IsSelected = true;
                return;
            }
            if (tabName == PART_tabSlotSmku.Name)
            {
                PART_tabSlotSmku.IsSelected = true;
                return;
            }
            if (tabName == PART_tabTemp.Name) PART_tabTemp.IsSelected = true;
        }

        /// <summary>
        /// Picks the help page for tab name strKind from the tab, _itemType, _adr and a device
        /// type, and writes the result to UriCommentArea. It starts from help_null.html and every
        /// matching branch returns at once, so a null strKind, a null _model, or a tab and type
        /// with no rule keeps help_null.html.
        /// </summary>
        private void RefreshCommentArea(string strKind)
        {
            // Начальное значение
            UriCommentArea = new Uri("pack://application:,,,/Html/help_null.html", UriKind.Absolute);

            string langpath = "";

            if (App.Language.Name == "en-US")
            {
                langpath = ".en-US";
            }
            else if (App.Language.Name == "tr-TR")
            {
                langpath = ".tr-TR";
            }

            if (strKind != null)
            {
                if (_model != null)
                {
                    if (strKind == PART_tabStiNotify.Name)
                    {
                        // For the notify tab, device items choose a page by _model.Typ and fall
                        // back to helpTabStiNotify.html when no group lists the type. A notify tab
                        // shown for any other item type, such as the Notifier slot, gets
                        // helpTabStiNotifyET.html.
                        if (_itemType == DeviceTreeItemTyp.Sti)
                        {
                            if (_model.Typ == MirevelDeviceTyp.Sd)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifySD.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.Get1 || _model.Typ == MirevelDeviceTyp.Get2)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyGET.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo || _model.Typ == MirevelDeviceTyp.SozM || _model.Typ == MirevelDeviceTyp.SozMx23)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotify2.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.GetFx3 || _model.Typ == MirevelDeviceTyp.GetFx2 || _model.Typ == MirevelDeviceTyp.GetFx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyFX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx8 || _model.Typ == MirevelDeviceTyp.SozIx4 || _model.Typ == MirevelDeviceTyp.SozS)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyMX8.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx8Rev04 || _model.Typ == MirevelDeviceTyp.SozMx840 || _model.Typ == MirevelDeviceTyp.SozGet840)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyMX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozTx || _model.Typ == MirevelDeviceTyp.SozTx10)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyTX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozS4 || _model.Typ == MirevelDeviceTyp.SozKtpoSpoin)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyS4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozSrx410 || _model.Typ == MirevelDeviceTyp.SozSx || _model.Typ == MirevelDeviceTyp.SozSrx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifySX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.Hub || _model.Typ == MirevelDeviceTyp.SozHub)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyHub.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.ISo || _model.Typ == MirevelDeviceTyp.SozB || _model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyX.html", UriKind.Absolute);
                                return;
                            }

                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotify.html", UriKind.Absolute);
                            return;
                        }
                        UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiNotifyET.html", UriKind.Absolute);
                        return;
                    }
                    if (strKind == PART_tabStiExtra.Name)
                    {
                        // Types are tested in order and the first match wins. Get2 is in no
                        // earlier group, so it reaches its own branch, which uses help_null.html
                        // with no language folder.
                        if (_model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo ||
                            _model.Typ == MirevelDeviceTyp.SozM || _model.Typ == MirevelDeviceTyp.SozSrx410 ||
                            _model.Typ == MirevelDeviceTyp.SozMx23 || _model.Typ == MirevelDeviceTyp.SozSx ||
                            _model.Typ == MirevelDeviceTyp.SozS4 || _model.Typ == MirevelDeviceTyp.SozSrx ||
                            _model.Typ == MirevelDeviceTyp.SozTx || _model.Typ == MirevelDeviceTyp.IXm ||
                            _model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IGet ||
                            _model.Typ == MirevelDeviceTyp.ILine || _model.Typ == MirevelDeviceTyp.ISo ||
                            _model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.SozB)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiExtra2.html", UriKind.Absolute);
                            return;
                        }
                        if (_model.Typ == MirevelDeviceTyp.SozAx || _model.Typ == MirevelDeviceTyp.SozTx4)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiExtraAX.html", UriKind.Absolute);
                            return;
                        }
                        if (_model.Typ == MirevelDeviceTyp.Sd || _model.Typ == MirevelDeviceTyp.SozHub ||
                           _model.Typ == MirevelDeviceTyp.Hub)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiExtraSD.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.Get2)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html/help_null.html", UriKind.Absolute);
                            return;
                        }

                        UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiExtra.html", UriKind.Absolute);
                        return;
                    }
                    // Users, journal and tasks have one page each, whatever the device type.
                    if (strKind == PART_tabStiUsers.Name)
                    {
                        UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiUsers.html", UriKind.Absolute);
                        return;
                    }
                    if (strKind == PART_tabStiJournal.Name)
                    {
                        UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiJournal.html", UriKind.Absolute);
                        return;
                    }
                    if (strKind == PART_tabStiTasks.Name)
                    {
                        UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabStiTasks.html", UriKind.Absolute);
                        return;
                    }
                    if (strKind == PART_tabStiMonitor.Name)
                    {
                        // The monitor page depends on the device at _adr, not on _model itself.
                        // Litera12 and Ze have their own pages, and every other type shares
                        // helpTabRcdMonitor.html.
                        MirevelDeviceModel device = _model.GetModelByAddr(_adr);
                        if (device.Typ == MirevelDeviceTyp.Litera12) UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabSlotMonitor.html", UriKind.Absolute);
                        else if (device.Typ == MirevelDeviceTyp.Ze) UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdMonitorZE.html", UriKind.Absolute);
                        else UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdMonitor.html", UriKind.Absolute);
                        return;
                    }
                    if (strKind == PART_tabRazdelConfig.Name)
                    {
                        // An _adr of 0 picks the section config page by _model.Typ; other
                        // addresses look up the sub-device, and only the four listed types and Ze
                        // get a page. This branch has no fallback, so an unlisted type keeps
                        // help_null.html.
                        if (_adr == 0)
                        {
                            // Устройство
                            if (_model.Typ == MirevelDeviceTyp.SozAx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigAX4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozTx4)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigAXR.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.Get)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigM4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.IGet || _model.Typ == MirevelDeviceTyp.ILine || _model.Typ == MirevelDeviceTyp.SozKtpo)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigT4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.ISo || _model.Typ == MirevelDeviceTyp.SozKtch)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigRX4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigX8.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigiX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.GetFx3 || _model.Typ == MirevelDeviceTyp.GetFx2 || _model.Typ == MirevelDeviceTyp.GetFx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigFX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.GetM || _model.Typ == MirevelDeviceTyp.SozKtc || _model.Typ == MirevelDeviceTyp.SozKtpoSpoin)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigKTC.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.GetK)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigM8.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozTx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigTX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx8Rev04)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigM8_04.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx8 || _model.Typ == MirevelDeviceTyp.SozTx10 || _model.Typ == MirevelDeviceTyp.SozIx4 || _model.Typ == MirevelDeviceTyp.SozMx840 || _model.Typ == MirevelDeviceTyp.SozGet840)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigMX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozS4 || _model.Typ == MirevelDeviceTyp.SozMx23)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigS4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozHub || _model.Typ == MirevelDeviceTyp.Hub)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigHub.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozSrx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigRX410.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozS || _model.Typ == MirevelDeviceTyp.SozSx || _model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo || _model.Typ == MirevelDeviceTyp.SozM || _model.Typ == MirevelDeviceTyp.SozSrx410)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigSX.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else
                        {
                            // A null device from GetModelByAddr is tested here and simply keeps
                            // help_null.html.
                            MirevelDeviceModel device = _model.GetModelByAddr(_adr);
                            if (device != null)
                            {
                                if (device.Typ == MirevelDeviceTyp.Hdom || device.Typ == MirevelDeviceTyp.Hdominteg || device.Typ == MirevelDeviceTyp.GetTiKt3 || device.Typ == MirevelDeviceTyp.GetTy1)
                                {
                                    // SKP, SKP-S, SKP-B, IchKpp
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigSKP.html", UriKind.Absolute);
                                    return;
                                }
                                if (device.Typ == MirevelDeviceTyp.Ze)
                                {
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelConfigZE.html", UriKind.Absolute);
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The keys tab is tested in the else of the section-config test. When the
                        // section-config name finds no page, control passes the tests below
                        // without matching any of them, so help_null.html stays.
                        if (strKind == PART_tabRazdelKeys.Name)
                        {
                            if (_model.Typ == MirevelDeviceTyp.SozAx || _model.Typ == MirevelDeviceTyp.SozTx4)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelKeysAX.html", UriKind.Absolute);
                                return;
                            }
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRazdelKeys.html", UriKind.Absolute);
                            return;
                        }
                    }
                    // This follows the same split as section config: an _adr of 0 picks by
                    // _model.Typ, other addresses by the sub-device type, and neither part has a
                    // fallback page.
                    if (strKind == PART_tabRcdShl.Name)
                    {
                        if (_adr == 0)
                        {
                            // Устройство
                            if (_model.Typ == MirevelDeviceTyp.SozAx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlAX4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.IGet || _model.Typ == MirevelDeviceTyp.ILine)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlT4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.ISo || _model.Typ == MirevelDeviceTyp.SozKtch)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlRX4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShliX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.GetFx3 || _model.Typ == MirevelDeviceTyp.GetFx2 || _model.Typ == MirevelDeviceTyp.GetFx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlFX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.Get || _model.Typ == MirevelDeviceTyp.GetK)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlM.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozTx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlTX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx8 || _model.Typ == MirevelDeviceTyp.SozMx8Rev04 || _model.Typ == MirevelDeviceTyp.SozTx10 || _model.Typ == MirevelDeviceTyp.SozIx4)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlMX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozS4 || _model.Typ == MirevelDeviceTyp.SozHub || _model.Typ == MirevelDeviceTyp.Hub)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlS4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozSrx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlRX410.html", UriKind.Absolute);
                                return;
                            }

                            if (_model.Typ == MirevelDeviceTyp.SozS || _model.Typ == MirevelDeviceTyp.SozSx || _model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo ||
                                _model.Typ == MirevelDeviceTyp.SozM || _model.Typ == MirevelDeviceTyp.SozSrx410 || _model.Typ == MirevelDeviceTyp.SozMx23)

                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlSX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlX8.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx840 || _model.Typ == MirevelDeviceTyp.SozGet840)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlMX840.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else
                        {
                            MirevelDeviceModel device = _model.GetModelByAddr(_adr);
                            if (device != null)
                            {
                                if (device.Typ == MirevelDeviceTyp.Hdom || device.Typ == MirevelDeviceTyp.Hdominteg || device.Typ == MirevelDeviceTyp.GetTiKt3 || device.Typ == MirevelDeviceTyp.GetTy1)
                                {
                                    // SKP, SKP-S, SKP-B, IchKpp
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlSKP.html", UriKind.Absolute);
                                    return;
                                }
                                if (device.Typ == MirevelDeviceTyp.GetTy1)
                                {
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlSKP_ZE.html", UriKind.Absolute);
                                    return;
                                }
                                else if (device.Typ == MirevelDeviceTyp.Ze)
                                {
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdShlZE.html", UriKind.Absolute);
                                    return;
                                }
                            }
                        }
                    }
                    else if (strKind == PART_tabRcdPower.Name)
                    {
                        // The power tab ignores _adr and chooses only by _model.Typ, falling back
                        // to helpTabRcdPower.html for unlisted types.
                        if (_model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.ISo || _model.Typ == MirevelDeviceTyp.SozKtch)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPowerRX4.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.IGet || _model.Typ == MirevelDeviceTyp.ILine)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPowerT4.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.SozB)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPowerX8.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.GetFx3 || _model.Typ == MirevelDeviceTyp.GetFx2 || _model.Typ == MirevelDeviceTyp.GetFx || _model.Typ == MirevelDeviceTyp.SozMx840 || _model.Typ == MirevelDeviceTyp.SozGet840)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPowerFX.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.SozKtpo)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPoweriT.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.IXm)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPoweriX.html", UriKind.Absolute);
                            return;
                        }
                        else if (_model.Typ == MirevelDeviceTyp.SozTx)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPowerTX.html", UriKind.Absolute);
                            return;
                        }
                        if (_model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo || _model.Typ == MirevelDeviceTyp.SozM || _model.Typ == MirevelDeviceTyp.SozMx23)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPowerSX8.html", UriKind.Absolute);
                            return;
                        }

                        UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdPower.html", UriKind.Absolute);
                        return;
                    }
                    else if (strKind == PART_tabRcdOutputs.Name)
                    {
                        // Outputs use the same split between _adr 0 and the sub-device. A type
                        // listed in neither part keeps help_null.html.
                        if (_adr == 0)
                        {
                            // Устройство
                            if (_model.Typ == MirevelDeviceTyp.SozAx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsAX4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.ISo || _model.Typ == MirevelDeviceTyp.SozKtch)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsRX4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.GetFx3 || _model.Typ == MirevelDeviceTyp.GetFx2 || _model.Typ == MirevelDeviceTyp.GetFx || _model.Typ == MirevelDeviceTyp.SozMx8 || _model.Typ == MirevelDeviceTyp.SozTx10 || _model.Typ == MirevelDeviceTyp.SozIx4)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsFX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsiX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.Get || _model.Typ == MirevelDeviceTyp.GetK)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsM.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozTx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsMX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozMx840 || _model.Typ == MirevelDeviceTyp.SozGet840)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsMX840.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozHub || _model.Typ == MirevelDeviceTyp.Hub)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsS4.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozSrx || _model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo || _model.Typ == MirevelDeviceTyp.SozM)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsRX410.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozS || _model.Typ == MirevelDeviceTyp.SozSx || _model.Typ == MirevelDeviceTyp.SozSrx410 || _model.Typ == MirevelDeviceTyp.SozMx23 || _model.Typ == MirevelDeviceTyp.SozMx8Rev04 || _model.Typ == MirevelDeviceTyp.SozS4)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsSX.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozB)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsX8.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else
                        {
                            MirevelDeviceModel device = _model.GetModelByAddr(_adr);
                            if (device != null)
                            {
                                if (device.Typ == MirevelDeviceTyp.Hdom || device.Typ == MirevelDeviceTyp.Hdominteg || device.Typ == MirevelDeviceTyp.GetTiKt3 || device.Typ == MirevelDeviceTyp.GetTy1)
                                {
                                    // SKP, SKP-S, SKP-B, IchKpp
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsSKP.html", UriKind.Absolute);
                                    return;
                                }
                                if (device.Typ == MirevelDeviceTyp.Ze)
                                {
                                    UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdOutputsZE.html", UriKind.Absolute);
                                    return;
                                }
                            }
                        }
                    }
                    else if (strKind == PART_tabTemp.Name)
                    {
                        // The measurements page is chosen only when _adr is 0; any other address
                        // keeps help_null.html.
                        if (_adr == 0)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdMeasurements.html", UriKind.Absolute);
                            return;
                        }
                    }
                    else
                    {
                        if (strKind == PART_tabRcdExtra.Name)
                        {
                            // Extra settings choose by the type of the device at _adr and fall
                            // back to helpTabRcdExtra.html.
                            MirevelDeviceModel device = _model.GetModelByAddr(_adr);
                            if (device.Typ == MirevelDeviceTyp.GetFx3 || device.Typ == MirevelDeviceTyp.GetFx2 || device.Typ == MirevelDeviceTyp.GetFx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraFX.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraiX.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.Get || device.Typ == MirevelDeviceTyp.GetK)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraM.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.SozMx8 || device.Typ == MirevelDeviceTyp.SozTx10 || device.Typ == MirevelDeviceTyp.SozMx8Rev04 || device.Typ == MirevelDeviceTyp.SozIx4 || device.Typ == MirevelDeviceTyp.SozMx840 || device.Typ == MirevelDeviceTyp.SozGet840)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraMX.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.Hdom || device.Typ == MirevelDeviceTyp.Hdominteg || device.Typ == MirevelDeviceTyp.GetTiKt3)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraSKP.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.Ze)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraZE.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.SozHub || device.Typ == MirevelDeviceTyp.Hub)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtraHub.html", UriKind.Absolute);
                                return;
                            }
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdExtra.html", UriKind.Absolute);
                            return;
                        }

                        if (strKind == PART_tabMgmGroup.Name)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabMgmGroup.html", UriKind.Absolute);
                            return;
                        }
                        // The slot tabs here return a page only for the device types they list and
                        // otherwise keep help_null.html. The PART_tabSlotSprut tab always uses
                        // help_null.html with no language folder.
                        if (strKind == PART_tabSlotStrelec.Name)
                        {
                            if (_model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntStrl.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else if (strKind == PART_tabSlotInterface.Name)
                        {
                            if (_model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntInt.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.Sd)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntIntSD.html", UriKind.Absolute);
                                return;
                            }
                            if (_model.Typ == MirevelDeviceTyp.SozTx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntIntTX.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else if (strKind == PART_tabSlotPstn.Name)
                        {
                            if (_model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntPSTN.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else if (strKind == PART_tabSlotBolid.Name)
                        {
                            if (_model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm || _model.Typ == MirevelDeviceTyp.SozTx)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntBld.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else if (strKind == PART_tabSlotSprut.Name)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html/help_null.html", UriKind.Absolute);
                            return;
                        }
                        else if (strKind == PART_tabSlotAstra.Name)
                        {
                            if (_model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabIntAstra.html", UriKind.Absolute);
                                return;
                            }
                        }
                        else if (strKind == PART_tabSlotRielta.Name)
                        {
                            // For a Slot item the page is fixed to helpTabSlotAZE.html. Otherwise
                            // the device at _adr decides, with helpTabSlotRielta.html as the
                            // fallback.
                            if (_itemType == DeviceTreeItemTyp.Slot)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabSlotAZE.html", UriKind.Absolute);
                                return;
                            }
                            MirevelDeviceModel device = _model.GetModelByAddr(_adr);
                            if (device.Typ == MirevelDeviceTyp.SozS || device.Typ == MirevelDeviceTyp.SozS4 || device.Typ == MirevelDeviceTyp.SozHub ||
                                device.Typ == MirevelDeviceTyp.Hub || device.Typ == MirevelDeviceTyp.SozSrx || device.Typ == MirevelDeviceTyp.SozMx8 ||
                                device.Typ == MirevelDeviceTyp.SozTx10 || device.Typ == MirevelDeviceTyp.SozMx8Rev04 || device.Typ == MirevelDeviceTyp.SozIx4 ||
                                device.Typ == MirevelDeviceTyp.SozMx840 || device.Typ == MirevelDeviceTyp.SozGet840 || device.Typ == MirevelDeviceTyp.SozGet ||
                                device.Typ == MirevelDeviceTyp.SozTpo || device.Typ == MirevelDeviceTyp.SozM || device.Typ == MirevelDeviceTyp.SozSrx410 ||
                                device.Typ == MirevelDeviceTyp.SozMx23)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabSlotLivi.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.Sterg)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabSlotAstra.html", UriKind.Absolute);
                                return;
                            }
                            if (device.Typ == MirevelDeviceTyp.Litera12)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabSlotRZELivi.html", UriKind.Absolute);
                                return;
                            }
                            UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabSlotRielta.html", UriKind.Absolute);
                            return;
                        }
                        else if (strKind == PART_tabSlotSmku.Name)
                        {
                            // Only a GetSms device at _adr has a page for this tab; every other
                            // type uses help_null.html with no language folder.
                            if (_model.GetModelByAddr(_adr).Typ == MirevelDeviceTyp.GetSms)
                            {
                                UriCommentArea = new Uri("pack://application:,,,/Html" + langpath + "/helpTabRcdChnlsSMKU.html", UriKind.Absolute);
                                return;
                            }

                            UriCommentArea = new Uri("pack://application:,,,/Html/help_null.html", UriKind.Absolute);
                            return;
                        }
                        else if (strKind == PART_tabTemp.Name)
                        {
                            UriCommentArea = new Uri("pack://application:,,,/Html/help_null.html", UriKind.Absolute);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Формирует строку состояния, в которой указано имя выбранного устройства и версия прошивки
        /// </summary>
        /// <param name="dbVer">БУ с версией устройства</param>
        /// <param name="strTreeSelDevice">Идентифицирующие устройство строки</param>
        /// <param name="isAppendVer">Нужно добавить версию прошивки?</param>
        private void SetStatusStr(DeviceBlockVersion dbVer, string strTreeSelDevice, bool isAppendVer)
        {
            // Without the version flag, or with no version block, the status is just
            // strTreeSelDevice. A version whose Hi, Lo, Lit and Base are all zero counts as never
            // read and shows the fwVerUnknown text instead of numbers.
            if (isAppendVer && dbVer != null)
            {
                // Не все устройства, в особенности ранние, поддерживают get-команду версии прошивки
                if (dbVer.Hi == 0 && dbVer.Lo == 0 && dbVer.Lit == 0 && dbVer.Base == 0)
                {
                    StrStatusBar = strTreeSelDevice + ", " + Application.Current.FindResource("fwVerUnknown").ToString();
                    return;
                }
                // Otherwise the text joins the device string, the fwVer label with
                // dbVer.ToString(), and the fwVerSerial label with dbVer.Serial, each part
                // separated by ", ".
                StrStatusBar = strTreeSelDevice + ", " + Application.Current.FindResource("fwVer").ToString() + " " + dbVer.ToString() + ", " + Application.Current.FindResource("fwVerSerial").ToString() + " " + dbVer.Serial.ToString();
                return;
            }

            StrStatusBar = strTreeSelDevice;
        }

        /// <summary>
        /// Задает, какие вкладки отображать пользователю.
        /// </summary>
        /// <param name="model">Объект, редактируемый в настоящий момент</param>
        /// <param name="itemType">Тип объекта</param>
        /// <param name="adr">Адрес блока (РДР или раздела, либо -1 если это ГРУ; для объекта Sti не используется)</param>
        /// <param name="isCommentAreaClear">Пользователь выбрал лоток слота</param>
        public void SetView(MirevelDeviceModel model, DeviceTreeItemTyp itemType, int adr, ref bool isCommentAreaClear, bool isMultipleSel)
        {
            // The three fields are stored before any tab is selected, so handlers that react to
            // the new selection read the new item rather than the previous one.
            _model = model;
            _itemType = itemType;
            _adr = adr;

            // firstWorksTabName records the first tab made visible, in the order the blocks below
            // run, and also serves as the flag for whether any tab is shown. selWorkspace holds
            // the tab name saved for this item, if there is one.
            string firstWorksTabName = "";
            string selWorkspace = "";

            // На начальном этапе вызова SetView действуем консервативно: убираем вкладки, которые не обязательно будут дефолтными с этим объектом. Покажем только нужное.
            PART_tabStiNotify.Visibility = Visibility.Collapsed;
            PART_tabStiExtra.Visibility = Visibility.Collapsed;
            PART_tabStiUsers.Visibility = Visibility.Collapsed;
            PART_tabStiJournal.Visibility = Visibility.Collapsed;
            PART_tabStiTasks.Visibility = Visibility.Collapsed;
            PART_tabStiMonitor.Visibility = Visibility.Collapsed;
            PART_tabMgmGroup.Visibility = Visibility.Collapsed;
            PART_tabRazdelConfig.Visibility = Visibility.Collapsed;
            PART_tabRazdelKeys.Visibility = Visibility.Collapsed;
            PART_tabRcdShl.Visibility = Visibility.Collapsed;
            PART_tabRcdPower.Visibility = Visibility.Collapsed;
            PART_tabRcdOutputs.Visibility = Visibility.Collapsed;
            PART_tabRcdExtra.Visibility = Visibility.Collapsed;
            PART_tabSlotStrelec.Visibility = Visibility.Collapsed;
            PART_tabSlotInterface.Visibility = Visibility.Collapsed;
            PART_tabSlotPstn.Visibility = Visibility.Collapsed;
            PART_tabSlotBolid.Visibility = Visibility.Collapsed;
            PART_tabSlotSprut.Visibility = Visibility.Collapsed;
            PART_tabRubezh.Visibility = Visibility.Collapsed;
            PART_tabSlotAstra.Visibility = Visibility.Collapsed;
            PART_tabSlotRielta.Visibility = Visibility.Collapsed;
            PART_tabSlotSmku.Visibility = Visibility.Collapsed;
            PART_tabTemp.Visibility = Visibility.Collapsed;

            // На начальном этапе почистим контекст для новой модели
            PART_stiNotifyControl.Model = null;
            PART_stiExtraControl.Model = null;
            PART_stiUsersControl.Model = null;
            PART_stiJournalControl.Model = null;
            PART_stiTasksControl.Model = null;
            PART_stiMonitorControl.Model = null;
            PART_razdelConfigControl.Model = null;
            PART_razdelKeysControl.Model = null;
            PART_rcdShlControl.Model = null;
            PART_rcdPowerControl.Model = null;
            PART_rcdOutputsControl.Model = null;
            PART_rcdExtraControl.Model = null;
            PART_mgmGroupControl.Model = null;
            PART_slotStrelecControl.Model = null;
            PART_slotInterfaceControl.Model = null;
            PART_slotPstnControl.Model = null;
            PART_slotBolidControl.Model = null;
            PART_slotSprutControl.Model = null;
            PART_rubezhControl.Model = null;
            PART_slotAstraControl.Model = null;
            PART_rieltaControl.Model = null;
            PART_slotSmkuControl.Model = null;
            PART_tempControl.Model = null;

            
            // Header and status are reset here, so a null model, or an item type that matches no
            // branch below, ends with an empty header and the statusReady text.
            StrWorkspacesHeader = "";
            StrStatusBar = Application.Current.FindResource("statusReady").ToString();

            // Each block below shows one tab and binds its control. Through the firstWorksTabName
            // == "" test it claims the default tab only if no earlier block did.
            if (_model != null)
            {
                if (_itemType == DeviceTreeItemTyp.Sti)
                {
                    // isMultipleSel matters only in this branch. With several items selected, only
                    // the tasks tab and, for the listed types, the monitor tab remain.
                    StrWorkspacesHeader = Application.Current.FindResource("confSpi").ToString();

                    MirevelDeviceModel sti = _model;

                    // Оповещение
                    if (!isMultipleSel && _model.Typ != MirevelDeviceTyp.Sprut && _model.Typ != MirevelDeviceTyp.Sterg)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiNotify.Name;
                        // NotifyTypе is set before Model because the same notify control also
                        // serves the Notifier slot with NotifyTyp.Slot.
                        PART_stiNotifyControl.NotifyTypе = NotifyTyp.Device;
                        PART_stiNotifyControl.Model = sti;
                        PART_tabStiNotify.Visibility = Visibility.Visible;
                    }

                    // Доп. настройки
                    if (!isMultipleSel && (sti.Config.BlockSti != null && _model.Typ != MirevelDeviceTyp.GetFx && _model.Typ != MirevelDeviceTyp.GetFx2 && _model.Typ != MirevelDeviceTyp.GetFx3 && _model.Typ != MirevelDeviceTyp.SozTx10 || _model.Typ == MirevelDeviceTyp.Get2))
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiExtra.Name;
                        PART_stiExtraControl.Model = sti;
                        PART_tabStiExtra.Visibility = Visibility.Visible;
                    }

                    // Пользователи
                    if (!isMultipleSel && sti.Config.BlockUsers != null)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiUsers.Name;
                        PART_stiUsersControl.Model = sti;
                        PART_tabStiUsers.Visibility = Visibility.Visible;
                    }

                    // Настройки интерфейса
                    if (!isMultipleSel && (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.ILine || _model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.Sd || _model.Typ == MirevelDeviceTyp.IXm || _model.Typ == MirevelDeviceTyp.SozTx))
                    {
                        // Доступно только для русского языка!
                        if (App.Language.Name == "ru-RU")
                        {
                            // With a culture other than ru-RU this tab stays hidden even for the
                            // listed types, and the next visible block takes the default instead.
                            if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotInterface.Name;
                            PART_slotInterfaceControl.Model = sti;
                            PART_tabSlotInterface.Visibility = Visibility.Visible;
                        }
                    }

                    // Настройки PSTN
                    if (!isMultipleSel && _model.Typ == MirevelDeviceTyp.IXm)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotPstn.Name;
                        PART_slotPstnControl.Model = sti;
                        PART_tabSlotPstn.Visibility = Visibility.Visible;
                    }

                    // Настройки Астры
                    if (!isMultipleSel && (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm))
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotAstra.Name;
                        PART_slotAstraControl.Model = sti;
                        PART_tabSlotAstra.Visibility = Visibility.Visible;
                    }

                    // Настройки Стрельца на закладках
                    if (!isMultipleSel && (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm))
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotStrelec.Name;
                        PART_slotStrelecControl.Model = sti;
                        PART_tabSlotStrelec.Visibility = Visibility.Visible;
                    }

                    // Настройки Болида на закладках
                    if (!isMultipleSel && (_model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.ILine || _model.Typ == MirevelDeviceTyp.SozKtpo || _model.Typ == MirevelDeviceTyp.IXm || _model.Typ == MirevelDeviceTyp.SozTx))
                    {
                        // Доступно только для русского языка!
                        if (App.Language.Name == "ru-RU")
                        {
                            if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotBolid.Name;
                            PART_slotBolidControl.Model = sti;
                            PART_tabSlotBolid.Visibility = Visibility.Visible;
                        }
                    }

                    // Настройки спрута на закладках
                    if (!isMultipleSel && _model.Typ == MirevelDeviceTyp.SozTx && App.Language.Name == "ru-RU")
                    {
                        // The language test sits in the same condition here, with the same effect
                        // as the nested ru-RU checks around it.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotSprut.Name;
                        PART_slotSprutControl.Model = sti;
                        PART_tabSlotSprut.Visibility = Visibility.Visible;
                    }

                    // Настройки "Рубеж" на закладках
                    if (!isMultipleSel && (_model.Typ == MirevelDeviceTyp.ILine || _model.Typ == MirevelDeviceTyp.IXm || _model.Typ == MirevelDeviceTyp.SozTx))
                    {
                        // Доступно только для русского языка!
                        if (App.Language.Name == "ru-RU")
                        {
                            if (firstWorksTabName == "") firstWorksTabName = PART_tabRubezh.Name;
                            PART_rubezhControl.Model = sti;
                            PART_tabRubezh.Visibility = Visibility.Visible;
                        }
                    }

                    // Журнал
                    if (!isMultipleSel && _model.Typ != MirevelDeviceTyp.Sprut && _model.Typ != MirevelDeviceTyp.Sterg)
                    {
                        // Sprut and Sterg get no journal at device level; the Rcd branch shows the
                        // journal for those two types instead.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiJournal.Name;
                        PART_stiJournalControl.Model = sti;
                        PART_tabStiJournal.Visibility = Visibility.Visible;
                    }

                    // Задачи
                    if (firstWorksTabName == "") firstWorksTabName = PART_tabStiTasks.Name;
                    // Tasks is shown for every device item with no condition, so a device view
                    // always has at least one tab and never shows the no-parameters label.
                    PART_stiTasksControl.Model = sti;
                    PART_tabStiTasks.Visibility = Visibility.Visible;

                    // Состояние
                    if ((_model.Typ == MirevelDeviceTyp.GetK || _model.Typ == MirevelDeviceTyp.SozMx8Rev04 || _model.Typ == MirevelDeviceTyp.Get || _model.Typ == MirevelDeviceTyp.SozMsize || _model.Typ == MirevelDeviceTyp.SozG || _model.Typ == MirevelDeviceTyp.SozB2 || _model.Typ == MirevelDeviceTyp.ISo ||
                         _model.Typ == MirevelDeviceTyp.SozKtch || _model.Typ == MirevelDeviceTyp.SozS || _model.Typ == MirevelDeviceTyp.SozSx || _model.Typ == MirevelDeviceTyp.SozS4 || _model.Typ == MirevelDeviceTyp.SozHub || _model.Typ == MirevelDeviceTyp.Hub || _model.Typ == MirevelDeviceTyp.SozSrx ||
                         _model.Typ == MirevelDeviceTyp.SozGet || _model.Typ == MirevelDeviceTyp.SozTpo || _model.Typ == MirevelDeviceTyp.SozM || _model.Typ == MirevelDeviceTyp.SozSrx410 || _model.Typ == MirevelDeviceTyp.SozMx23 || _model.Typ == MirevelDeviceTyp.SozMx8 || _model.Typ == MirevelDeviceTyp.SozTx ||
                         _model.Typ == MirevelDeviceTyp.SozTx10 || _model.Typ == MirevelDeviceTyp.SozIx4 || _model.Typ == MirevelDeviceTyp.SozMx840 || _model.Typ == MirevelDeviceTyp.SozGet840 || _model.Typ == MirevelDeviceTyp.GetFx || _model.Typ == MirevelDeviceTyp.GetFx2 || _model.Typ == MirevelDeviceTyp.GetFx3 ||
                         _model.Typ == MirevelDeviceTyp.SozR || _model.Typ == MirevelDeviceTyp.IGet || _model.Typ == MirevelDeviceTyp.ILine || _model.Typ == MirevelDeviceTyp.SozTx4 || _model.Typ == MirevelDeviceTyp.SozAx || _model.Typ == MirevelDeviceTyp.SozB || _model.Typ == MirevelDeviceTyp.IXm || _model.Typ == MirevelDeviceTyp.SozKtpo ||
                         _model.Typ == MirevelDeviceTyp.GetM || _model.Typ == MirevelDeviceTyp.SozKtc || _model.Typ == MirevelDeviceTyp.SozKtpoSpoin || _model.Typ == MirevelDeviceTyp.Sd || _model.Typ == MirevelDeviceTyp.Get2))
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiMonitor.Name;
                        // PART_stiMonitorControl serves both device and Rcd items, so IsOnPkpLevel
                        // is set to false here and to true in the Rcd branch before Model is
                        // assigned.
                        PART_stiMonitorControl.IsOnPkpLevel = false;
                        PART_stiMonitorControl.Model = sti;
                        PART_tabStiMonitor.Visibility = Visibility.Visible;
                    }

                    // This is the tab ActiveWorkspaceTabSave last stored for the device. An empty
                    // value falls back to firstWorksTabName at the end.
                    selWorkspace = _model.TreeStructure.StiTabName;
                    // The status reads "[serial] - description (label)", using the hubPoo
                    // resource, and SetStatusStr then appends the firmware version.
                    SetStatusStr(_model.Config.BlockVersion, "[" + sti.Serial.ToString() + "] - " + MirevelDevices.GetDesc(sti.Typ) + " (" + Application.Current.FindResource("hubPoo").ToString() + ")", true);    // Версия прошивки!
                }
                else if (_itemType == DeviceTreeItemTyp.Razdel)
                {
                    StrWorkspacesHeader = Application.Current.FindResource("confRaz").ToString();

                    // Раздел
                    MirevelDeviceModel razdel = _model.GetModelByRazdel(_adr);

                    // Конфигурация
                    if (_model.Typ != MirevelDeviceTyp.Sd && _model.Typ != MirevelDeviceTyp.Get1 && _model.Typ != MirevelDeviceTyp.Get2 && razdel.Typ != MirevelDeviceTyp.SozKtpo)
                    {
                        // Section config is hidden when the whole device is Sd, Get1 or Get2, or
                        // when the section model is SozKtpo. Keys need either key block, so a
                        // section can end with no tab and show the no-parameters label.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRazdelConfig.Name;
                        PART_razdelConfigControl.Model = razdel;
                        PART_tabRazdelConfig.Visibility = Visibility.Visible;
                    }

                    // Ключи
                    if (razdel.Config.BlockKeys != null || razdel.Config.BlockKeysMars != null)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRazdelKeys.Name;
                        PART_razdelKeysControl.Model = razdel;
                        PART_tabRazdelKeys.Visibility = Visibility.Visible;
                    }

                    // RazdelTabName is indexed by _adr directly, the same index
                    // ActiveWorkspaceTabSave writes.
                    selWorkspace = _model.TreeStructure.RazdelTabName[_adr];
                    // The section number shown is razdel.Addr plus _model.PartiteGetSelfNumber();
                    // for example, Addr 3 with a result of 8 shows 11.
                    SetStatusStr(razdel.Config.BlockVersion, Application.Current.FindResource("raz").ToString() + " " + (razdel.Addr + _model.PartiteGetSelfNumber()).ToString() + " - " + MirevelDevices.GetDesc(razdel.Typ), true);

                }
                else if (_itemType == DeviceTreeItemTyp.Rcd)
                {
                    StrWorkspacesHeader = Application.Current.FindResource("confPkp").ToString();

                    // РДР
                    MirevelDeviceModel rcd = _model.GetModelByAddr(_adr);

                    // Конфигурация
                    if (rcd.Typ == MirevelDeviceTyp.Ze)
                    {
                        // For Rcd items the section-config tab is reused only for Ze devices, with
                        // the device itself as the model.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRazdelConfig.Name;
                        PART_razdelConfigControl.Model = rcd;
                        PART_tabRazdelConfig.Visibility = Visibility.Visible;
                    }

                    // ШЛ
                    if (rcd.Typ != MirevelDeviceTyp.GetM && rcd.Typ != MirevelDeviceTyp.SozKtc && rcd.Typ != MirevelDeviceTyp.SozKtpoSpoin && rcd.Typ != MirevelDeviceTyp.GetSms &&
                        rcd.Typ != MirevelDeviceTyp.SozTx4 && rcd.Typ != MirevelDeviceTyp.Sd && rcd.Typ != MirevelDeviceTyp.Get1 && rcd.Typ != MirevelDeviceTyp.Get2 &&
                        rcd.Typ != MirevelDeviceTyp.Sprut && rcd.Typ != MirevelDeviceTyp.Litera12 && rcd.Typ != MirevelDeviceTyp.Sterg && rcd.Typ != MirevelDeviceTyp.SozKtpo
                        && rcd.Typ != MirevelDeviceTyp.SozHub && rcd.Typ != MirevelDeviceTyp.Hub)
                    {
                        // Shown for every type except the fourteen excluded in the condition
                        // above.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRcdShl.Name;
                        PART_rcdShlControl.Model = rcd;
                        PART_tabRcdShl.Visibility = Visibility.Visible;
                    }

                    // Интерфейс ШЛС
                    if (rcd.Typ == MirevelDeviceTyp.SozB2 || rcd.Typ == MirevelDeviceTyp.ISo || rcd.Typ == MirevelDeviceTyp.SozS ||
                        rcd.Typ == MirevelDeviceTyp.SozTx10 || rcd.Typ == MirevelDeviceTyp.SozMx840 || rcd.Typ == MirevelDeviceTyp.SozGet840 ||
                        rcd.Typ == MirevelDeviceTyp.SozS4 || rcd.Typ == MirevelDeviceTyp.SozHub || rcd.Typ == MirevelDeviceTyp.Hub ||
                        rcd.Typ == MirevelDeviceTyp.SozSrx || rcd.Typ == MirevelDeviceTyp.SozGet || rcd.Typ == MirevelDeviceTyp.SozTpo ||
                        rcd.Typ == MirevelDeviceTyp.SozSrx410 || rcd.Typ == MirevelDeviceTyp.SozMx23 || rcd.Typ == MirevelDeviceTyp.SozTx4 ||
                        rcd.Typ == MirevelDeviceTyp.Sprut || rcd.Typ == MirevelDeviceTyp.Litera12 || rcd.Typ == MirevelDeviceTyp.Sterg)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotRielta.Name;
                        // Litera12 binds PART_rieltaControl to rcd.DeviceSti instead of rcd; every
                        // other listed type binds rcd itself.
                        if (rcd.Typ != MirevelDeviceTyp.Litera12) PART_rieltaControl.Model = rcd;
                        else PART_rieltaControl.Model = rcd.DeviceSti;
                        PART_tabSlotRielta.Visibility = Visibility.Visible;
                    }

                    // Питание и выходы
                    if (rcd.Config.BlockPower != null)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRcdPower.Name;
                        PART_rcdPowerControl.Model = rcd;
                        PART_tabRcdPower.Visibility = Visibility.Visible;
                    }

                    // Выходы
                    if (rcd.Config.BlockOutputs != null || rcd.Config.BlockOutputs2 != null || rcd.Config.BlockOutputs2Remote != null || rcd.Config.BlockOutputsMars != null || rcd.Typ == MirevelDeviceTyp.Ze)
                    {
                        // Outputs appear when any of the four output blocks exists, or for Ze
                        // regardless of blocks.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRcdOutputs.Name;
                        PART_rcdOutputsControl.Model = rcd;
                        PART_tabRcdOutputs.Visibility = Visibility.Visible;
                    }

                    // Доп. настройки
                    if (rcd.Typ != MirevelDeviceTyp.GetM && rcd.Typ != MirevelDeviceTyp.SozKtc && rcd.Typ != MirevelDeviceTyp.SozKtpoSpoin && rcd.Typ != MirevelDeviceTyp.GetSms &&
                        rcd.Typ != MirevelDeviceTyp.Sd && rcd.Typ != MirevelDeviceTyp.Get1 && rcd.Typ != MirevelDeviceTyp.Get2 && rcd.Typ != MirevelDeviceTyp.Litera12)
                    {
                        // Shown for every type except the eight excluded in the condition above.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabRcdExtra.Name;
                        PART_rcdExtraControl.Model = rcd;
                        PART_tabRcdExtra.Visibility = Visibility.Visible;
                    }

                    // Формирователи
                    if (rcd.Config.BlockSmku != null)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotSmku.Name;
                        PART_slotSmkuControl.Model = rcd;
                        PART_tabSlotSmku.Visibility = Visibility.Visible;
                    }

                    // Температуры
                    if (rcd.Config.BlockDallas != null || (rcd.Config.BlockTelemEasy != null && rcd.Config.BlockTelemEasy.IsSupportedByFirmware))
                    {
                        // Measurements need BlockDallas, or BlockTelemEasy with
                        // IsSupportedByFirmware set. The && short-circuits, so a missing
                        // BlockTelemEasy is never dereferenced, and the header is reloaded from
                        // its resource each time.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabTemp.Name;
                        PART_tempControl.Model = rcd;
                        PART_tabTemp.Header = Application.Current.FindResource("headerMeasurements")?.ToString();
                        PART_tabTemp.Visibility = Visibility.Visible;
                    }

                    // Журнал 
                    if (rcd.Typ == MirevelDeviceTyp.Sprut || rcd.Typ == MirevelDeviceTyp.Sterg)
                    {
                        // The journal control is bound to the Rcd model for these two types, which
                        // the device-level branch excludes from its journal tab.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiJournal.Name;
                        PART_stiJournalControl.Model = rcd;
                        PART_tabStiJournal.Visibility = Visibility.Visible;
                    }

                    // Состояние
                    if (rcd.Typ == MirevelDeviceTyp.GetK || rcd.Typ == MirevelDeviceTyp.SozMx8Rev04 || rcd.Typ == MirevelDeviceTyp.Get || rcd.Typ == MirevelDeviceTyp.SozMsize ||
                        rcd.Typ == MirevelDeviceTyp.SozG || rcd.Typ == MirevelDeviceTyp.SozB2 || rcd.Typ == MirevelDeviceTyp.ISo ||
                        rcd.Typ == MirevelDeviceTyp.SozKtch || rcd.Typ == MirevelDeviceTyp.SozS || rcd.Typ == MirevelDeviceTyp.SozSx || rcd.Typ == MirevelDeviceTyp.SozS4 ||
                        rcd.Typ == MirevelDeviceTyp.SozHub || rcd.Typ == MirevelDeviceTyp.Hub || rcd.Typ == MirevelDeviceTyp.SozSrx ||
                        rcd.Typ == MirevelDeviceTyp.SozGet || rcd.Typ == MirevelDeviceTyp.SozTpo || rcd.Typ == MirevelDeviceTyp.SozM ||
                        rcd.Typ == MirevelDeviceTyp.SozSrx410 || rcd.Typ == MirevelDeviceTyp.SozMx23 || rcd.Typ == MirevelDeviceTyp.SozMx8 ||
                        rcd.Typ == MirevelDeviceTyp.SozTx || rcd.Typ == MirevelDeviceTyp.SozTx10 || rcd.Typ == MirevelDeviceTyp.SozIx4 ||
                        rcd.Typ == MirevelDeviceTyp.SozMx840 || rcd.Typ == MirevelDeviceTyp.SozGet840 || rcd.Typ == MirevelDeviceTyp.GetFx ||
                        rcd.Typ == MirevelDeviceTyp.GetFx2 || rcd.Typ == MirevelDeviceTyp.GetFx3 || rcd.Typ == MirevelDeviceTyp.SozR ||
                        rcd.Typ == MirevelDeviceTyp.IGet ||
                        rcd.Typ == MirevelDeviceTyp.ILine || rcd.Typ == MirevelDeviceTyp.SozTx4 || rcd.Typ == MirevelDeviceTyp.SozAx || rcd.Typ == MirevelDeviceTyp.SozB ||
                        rcd.Typ == MirevelDeviceTyp.IXm || rcd.Typ == MirevelDeviceTyp.SozKtpo || rcd.Typ == MirevelDeviceTyp.Sd ||
                        ((rcd.Typ == MirevelDeviceTyp.Hdominteg || rcd.Typ == MirevelDeviceTyp.GetTiKt3 || rcd.Typ == MirevelDeviceTyp.GetTy1) && rcd.Config.BlockRcdMars.IsServiceCodeSupported) ||
                        (
                            rcd.Typ == MirevelDeviceTyp.Sprut || rcd.Typ == MirevelDeviceTyp.Sterg ||
                            rcd.Typ == MirevelDeviceTyp.Litera12 || rcd.Typ == MirevelDeviceTyp.Ze || rcd.Typ == MirevelDeviceTyp.Get2
                        )
                       )
                    {
                        // Hdominteg, GetTiKt3 and GetTy1 qualify only when
                        // BlockRcdMars.IsServiceCodeSupported is true; the other listed types
                        // qualify by type alone.
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiMonitor.Name;
                        PART_stiMonitorControl.IsOnPkpLevel = true;
                        PART_stiMonitorControl.Model = rcd;
                        PART_tabStiMonitor.Visibility = Visibility.Visible;
                    }

                    // This uses the same 17-per-section index as ActiveWorkspaceTabSave. Addresses
                    // of 17 and above have no saved slot and fall back to the first shown tab.
                    if (_adr < 17) selWorkspace = _model.TreeStructure.RcdTabName[17 * rcd.Razdel + _adr];
                    else selWorkspace = "";
                    // The status reads "[address] - description (label)" with the hubPpk resource,
                    // and the firmware version is appended.
                    SetStatusStr(rcd.Config.BlockVersion, "[" + rcd.Addr.ToString() + "] - " + MirevelDevices.GetDesc(rcd.Typ) + " (" + Application.Current.FindResource("hubPpk").ToString() + ")", true);
                }
                else if (_itemType == DeviceTreeItemTyp.GroupRele)
                {
                    StrWorkspacesHeader = Application.Current.FindResource("confRele").ToString();

                    // Group and slot items pass false, so their status carries no firmware
                    // version.
                    SetStatusStr(_model.Config.BlockVersion, "[" + _model.Serial.ToString() + "] - " + MirevelDevices.GetDesc(_model.Typ) + " " + Application.Current.FindResource("rel").ToString(), false);

                    // ГРУ
                    MirevelDeviceModel gru = _model;

                    // Группа
                    if (firstWorksTabName == "") firstWorksTabName = PART_tabMgmGroup.Name;
                    PART_mgmGroupControl.Model = gru;
                    PART_tabMgmGroup.Visibility = Visibility.Visible;

                    // The literal must equal PART_tabMgmGroup.Name, because
                    // ActiveWorkspaceTabActivate compares names. The same holds for the slot
                    // literals below.
                    selWorkspace = "PART_tabMgmGroup";
                }
                else if (_itemType == DeviceTreeItemTyp.Slot)
                {
                    StrWorkspacesHeader = Application.Current.FindResource("confExModule").ToString();

                    // The slot kind comes from the device's BlockRcd and decides the single tab
                    // shown; Attributes.ToText(slot) names it in the status.
                    MirevelSlot slot = _model.Config.BlockRcd.Slot;
                    SetStatusStr(_model.Config.BlockVersion, "[" + _model.Serial.ToString() + "] - " + MirevelDevices.GetDesc(_model.Typ) + ", " + Attributes.ToText(slot), false);

                    // ГРУ
                    MirevelDeviceModel gru = _model;

                    if (slot == MirevelSlot.NON)
                    {
                        // An empty slot shows no tab and sets isCommentAreaClear for the caller.
                        // Nothing here sets the flag back to false, so it keeps whatever value the
                        // caller passed in every other case.
                        isCommentAreaClear = true;
                        selWorkspace = "";
                    }
                    else if (slot == MirevelSlot.Notifier)
                    {
                        // Слот нотификатора
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabStiNotify.Name;
                        // The notify control is switched to slot mode before it is bound to the
                        // device model.
                        PART_stiNotifyControl.NotifyTypе = NotifyTyp.Slot;
                        PART_stiNotifyControl.Model = gru;
                        PART_tabStiNotify.Visibility = Visibility.Visible;
                        selWorkspace = "PART_tabStiNotify";
                    }
                    else if (slot == MirevelSlot.Rielta)
                    {
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotRielta.Name;
                        PART_rieltaControl.Model = gru;
                        PART_tabSlotRielta.Visibility = Visibility.Visible;
                        selWorkspace = "PART_tabSlotRielta";
                    }
                    else
                    {
                        // Слот автомата
                        if (firstWorksTabName == "") firstWorksTabName = PART_tabSlotStrelec.Name;
                        // Any slot kind other than NON, Notifier and Rielta falls to the
                        // PART_tabSlotStrelec tab.
                        PART_slotStrelecControl.Model = gru;
                        PART_tabSlotStrelec.Visibility = Visibility.Visible;
                        selWorkspace = "PART_tabSlotStrelec";
                    }
                }
            }

            // Задаем активную вкладку
            ActiveWorkspaceTabActivate(selWorkspace == "" ? firstWorksTabName : selWorkspace);

            // Отображать ли табконтрол?
            if (firstWorksTabName != "")
            {
                // At least one tab is visible, so the tab control replaces the no-parameters
                // label. The return skips the help reset and the event below, so those run only
                // for an empty view.
                PART_tabControl.Visibility = Visibility.Visible;
                PART_labelNoParametersToDisplay.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                // Пояснение, что параметры для отображения отсутствуют
                PART_tabControl.Visibility = Visibility.Collapsed;
                // With no tab added, the SelectionChanged handler saves and refreshes nothing, so
                // the help area is reset to help_null.html directly below.
                PART_labelNoParametersToDisplay.Visibility = Visibility.Visible;
            }

            // Обновить область комментариев
            RefreshCommentArea(null);

            // Raised last, so subscribers read the reset header, status and help URI.
            RaiseEventTabSelectionChanged();
        }

    }
}
