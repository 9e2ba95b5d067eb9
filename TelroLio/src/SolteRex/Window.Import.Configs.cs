/*
 * Imports device configurations from a devices XML file or from the device list of a connected
 * server, after the user picks serials in a checkable tree. The constructor and Window_Loaded fill
 * the static Config and build the trees. The OK handler counts checked serials into
 * Config.ImportTotal, stores unchecked ones in Config.Filters, and starts DoImport or
 * DoImportFromServer, which hand a run callback to a WindowProcess. The run callbacks walk the
 * type and serial lists, skip filtered serials, and reach the host only through the search, add,
 * delete and progress events, each sent through the application dispatcher. The file import
 * collects each device's XML groups by serial, checks their order and ranges, builds a
 * MirevelDeviceModel step by step, and abandons the device at its first error through
 * _isImportInterruptedByError.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using System.IO;

namespace SolteRex
{
	public partial class WindowImportConfigs : Window
	{
		/// <summary>
		/// Static and shared by all instances; each new window replaces it in the constructor.
		/// </summary>
		private static ImportConfig _config;
		/// <summary>
		/// Static accessor over _config, so the window instance and the static Raise helpers share
		/// one ImportConfig. The OK handler writes ImportTotal, ImportErr and Filters through it,
		/// and the run callbacks read them back. These counters therefore belong to whichever
		/// window last assigned Config.
		/// </summary>
		public static ImportConfig Config
		{
			get { return _config; }
			set { _config = value;}
		}
        /// <summary>
        /// The caller assigns this after construction and before the window loads. Window_Loaded
        /// and LoadDevicesFromServer read it. If it stays null, no server tree is built,
        /// PART_treeViewFromServer.Root is never set by this code, and OK on the server tab closes
        /// with DialogResult false.
        /// </summary>
        public MirevelDeviceManagerPcn ManagerPcn { get; set; }

		/// <summary>
		/// Static so that the static RaiseCallback can write to it. DoImport and DoImportFromServer
		/// replace it on every run, so after a run it still refers to the last process window.
		/// </summary>
		private static WindowProcess _processWindow;

        #region Import asynchronous calls

        /// <summary>
        /// The value the run callbacks pass is 0 at the start, then counter * 99 / ImportTotal
        /// after each processed device, then 100 at the end.
        /// </summary>
        public delegate void ImportProgressHandler(int percent);
        /// <summary>
        /// Raised only through RaiseEventImportProgress, which calls the subscribers inside a
        /// dispatcher delegate, not on the thread that runs the import loop.
        /// </summary>
        public event ImportProgressHandler OnImportProgress;
        /// <summary>
        /// The handler receives the numeric serial. Returning a model marks the serial as already
        /// present, and both run callbacks branch on that. Returning null marks it as absent.
        /// </summary>
        public delegate MirevelDeviceModel ImportSearchHandler(uint serial);
        public event ImportSearchHandler OnImportSearch;
        /// <summary>
        /// The handler returns an error text. The wrappers treat only the empty string as success,
        /// so a handler that returns null is counted as an error with a null description.
        /// </summary>
        public delegate string ImportAddHandler(MirevelDeviceModel model);
        public event ImportAddHandler OnImportAdd;
        /// <summary>
        /// Called only by the file import, and only when overwrite is on and the search found a
        /// device with the same serial. It uses the same empty-string-means-success rule as add.
        /// </summary>
        public delegate string ImportDeleteHandler(MirevelDeviceModel model);
        public event ImportDeleteHandler OnImportDelete;

        /// <summary>
        /// Runs the handler through Dispatcher.Invoke, which is synchronous, so it runs on the
        /// application's UI thread and has finished before this returns. The search, add and delete
        /// wrappers below rely on this to get their result back.
        /// </summary>
        private void RaiseEventImportProgress(int percent)
        {
            // With no subscriber nothing is dispatched and the progress value is simply dropped.
            // The import itself continues unchanged.
            if (OnImportProgress != null)
            {
                // Because Invoke waits for the delegate, each progress value reaches the handler
                // before the next device starts. A slow handler therefore slows the import loop by
                // the same amount.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    OnImportProgress(percent);
                }));
            }
        }
        /// <summary>
        /// With no handler this returns null, so every serial is treated as absent and a new model
        /// is built.
        /// </summary>
        private MirevelDeviceModel RaiseEventImportSearch(uint serial)
        {
            MirevelDeviceModel res = null;
            if (OnImportSearch != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // An exception thrown by the handler comes back out of Invoke on the calling
                    // thread. It then leaves the import loop itself rather than being counted in
                    // ImportErr, since neither run callback catches exceptions.
                    res = OnImportSearch(serial);
                }));
            }
            // The callers choose between "already exists" and "build a new model" only on whether
            // this is null, so a search handler that never finds anything makes every serial look
            // new.
            return res;
        }
        /// <summary>
        /// The default text is non-empty, so with no handler each add counts as an error. An empty
        /// string from the handler means success.
        /// </summary>
        private string RaiseEventImportAdd(MirevelDeviceModel model)
        {
            // The fallback text names the missing event and becomes the error description in the
            // process log. A run without an add subscriber therefore reports every selected device
            // as failed.
            string res = "Нет обработчика OnImportAdd";
            if (OnImportAdd != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // The handler's return value replaces the fallback completely, including when
                    // it is null. Only an empty string leads the callers to log OK.
                    res = OnImportAdd(model);
                }));
            }
            return res;
        }
        /// <summary>
        /// Same convention as add: an empty string means the delete succeeded.
        /// </summary>
        private string RaiseEventImportDelete(MirevelDeviceModel model)
        {
            // Mirrors the add wrapper's fallback. Without a delete subscriber, an overwrite raises
            // an error, which sets _isImportInterruptedByError, so the new model is never added
            // next to the old one.
            string res = "Нет обработчика OnImportDelete";
            if (OnImportDelete != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    res = OnImportDelete(model);
                }));
            }
            return res;
        }

        #endregion


        #region Construct/Destruct

        /// <summary>
        /// Copied from the checkbox in DoImport and read only inside WindowProcessImportRun. It
        /// decides whether a found serial is replaced (true) or reported as already existing
        /// (false).
        /// </summary>
        private bool _isOverwriteSameSerial;
        /// <summary>
        /// Reset to false at the start of each device's scan in the file import, and set to true by
        /// RaiseError. Each later stage tests it to skip the rest of that device, including the
        /// delete and add at the end.
        /// </summary>
        private bool _isImportInterruptedByError;
        /// <summary>
        /// Chooses which tree the OK handler reads and which run callback it starts.
        /// PART_tabControl_SelectionChanged updates it whenever a tab is selected.
        /// </summary>
        private bool _isFromServer;

        /// <summary>
        /// The old-configurator tab is hidden unless the UI culture is ru-RU. The import source
        /// starts as the server tab.
        /// </summary>
        public WindowImportConfigs()
		{
			// Creates the XAML-defined controls, so every PART_ field used below and in
			// Window_Loaded exists only after this call.
			this.InitializeComponent();
			// The dialog is owned by Program.CurrentWindow, which keeps it in front of that window
			// while it is open.
			this.Owner = Program.CurrentWindow;
			// The OK button of the custom buttons panel is wired here. ButtonsPanel_OkClick is
			// where DialogResult is set and where either import starts.
			this.ButtonsPanel.OkClick += ButtonsPanel_OkClick;
			// Cleared so the path label stays blank until Button_Click or Window_Loaded writes a
			// file path into it.
			this.PART_textBlock.Text = "";
            // A fresh ImportConfig for each window, so Path is empty and Window_Loaded loads no
            // file unless the caller set Config.Path after construction.
            Config = new ImportConfig();
            // Reset to null here. The caller must assign it after construction and before the
            // window loads, or the server group never receives a tree.
            ManagerPcn = null;
            _isFromServer = true;

            // The comparison with the culture name is exact, so any culture other than ru-RU hides
            // the tab, including other Russian-language cultures. Visibility.Hidden leaves the
            // tab's layout space in place.
            if(System.Threading.Thread.CurrentThread.CurrentUICulture.Name != "ru-RU")
            {
                this.PART_tabFromOldConfigurator.Visibility = Visibility.Hidden;
            }

		}

        /// <summary>
        /// Builds root → device type → serial from the server lists, with everything checked. Types
        /// without serials are left out. The root is not checkable, so selection is per type or per
        /// serial.
        /// </summary>
        private void CreateTreeFromServer()
        {
            //Создание дерева
            string strTitle = Application.Current.FindResource("importAllDev").ToString();
            // Tag holds the display text. GetExceptedConfigs counts only tags that equal the
            // string form of their own parsed number, so this title is not counted as a serial as
            // long as it is not a plain number.
            SharpTreeNode root = new SharpTreeNode(strTitle);
            root.Header = strTitle;
            root.Tag = strTitle;
            root.IsCheckable = false;
            root.IsChecked = false;
            root.IsExpanded = true;

            // Only types whose serial lists were filled by LoadDevicesFromServer produce visible
            // nodes, so this method must run after that call, as Window_Loaded does.
            foreach (ImportType importType in Config.ImportTypeListFromServer)
            {
                // Type nodes are titled with the type's description, and the same text becomes
                // their Tag. Like the root's, it is not taken for a serial when the selection is
                // counted.
                strTitle = MirevelDevices.GetDesc(importType.Typ);
                SharpTreeNode node1 = new SharpTreeNode(strTitle);
                node1.Header = strTitle;
                node1.Tag = strTitle;
                node1.IsCheckable = true;
                // Every node starts checked, so pressing OK without touching the tree imports
                // every serial the server reported for a listed type.
                node1.IsChecked = true;
                node1.IsExpanded = true;
                
                bool blAdded = false;
                foreach (ImportSerial item in importType.ImportSerialList)
                {
                    blAdded = true;
                    // The serial text is used verbatim for the header and the Tag. The OK handler
                    // later compares exactly this string with its parsed number to recognise
                    // serial nodes.
                    strTitle = item.Serial;
                    SharpTreeNode node2 = new SharpTreeNode(strTitle);
                    node2.Header = strTitle;
                    node2.Tag = strTitle;
                    node2.IsCheckable = true;
                    node2.IsChecked = true;
                    node2.IsExpanded = true;
                    node1.Children.Add(node2);
                }
                // Set explicitly because node1 is reused only if it has serials.
                node1.IsHidden = false;
                if (blAdded)
                {
                    root.Children.Add(node1);
                }
            }
            // Assigning Root replaces any earlier tree, so the check states of a previous build
            // are lost.
            PART_treeViewFromServer.Root = root;
        }

        /// <summary>
        /// Same layout as the server tree. Titles or serials listed in alreadyExcepted start
        /// unchecked; null leaves everything checked.
        /// </summary>
        private void  CreateTree(List<string> alreadyExcepted)
		{
            //Создание дерева
            string strTitle = Application.Current.FindResource("importAllDev").ToString();
            SharpTreeNode root = new SharpTreeNode(strTitle);
            root.Header = strTitle;
            root.Tag = strTitle;
            root.IsCheckable = false;
            root.IsChecked = false;
            root.IsExpanded = true;
            
            // Reads Config.ImportTypeList, which the callers fill with LoadDevicesXml just before
            // calling. If the list is empty, the result is a root without children, and OK then
            // finds nothing checked.
            foreach (ImportType importType in Config.ImportTypeList)
			{
                strTitle = MirevelDevices.GetDesc(importType.Typ);
                SharpTreeNode node1 = new SharpTreeNode(strTitle);
                node1.Header = strTitle;
                node1.Tag = strTitle;
                node1.IsCheckable = true;
                node1.IsChecked = true;
                node1.IsExpanded = true;
                
                if (alreadyExcepted != null)
                {
                    // IndexOf compares whole strings for equality, so a type is unchecked only
                    // when the list holds its exact description text.
                    if (alreadyExcepted.IndexOf(strTitle) != -1)
                    {
                        // This sets only the type node's own state. Each serial below is tested
                        // against the list separately, so a serial that is not listed stays
                        // checked under an unchecked type.
                        node1.IsChecked = false;
                    }
                }

				bool blAdded = false;
				foreach (ImportSerial item in importType.ImportSerialList)
				{
					blAdded = true;
                    strTitle = item.Serial;
                    SharpTreeNode node2 = new SharpTreeNode(strTitle);
                    node2.Header = strTitle;
                    node2.Tag = strTitle;
                    node2.IsCheckable = true;
                    node2.IsChecked = true;
                    node2.IsExpanded = true;

                    if (alreadyExcepted != null)
                    {
                        if (alreadyExcepted.IndexOf(strTitle) != -1)
                        {
                            node2.IsChecked = false;
                        }
                    }
                    
                    node1.Children.Add(node2);
				}
				if (blAdded)
				{
					root.Children.Add(node1);
				}
			}
			// Both calls in this file pass null, so every file tree starts fully checked.
			PART_treeView.Root = root;
		}

        /// <summary>
        /// Public, and attached to ButtonsPanel.OkClick in the constructor. Each branch first makes
        /// sure its tree exists, then rebuilds the counters and filters from the check states, and
        /// only then starts the matching import.
        /// </summary>
        public void ButtonsPanel_OkClick(object sender, RoutedEventArgs e)
		{
            if (_isFromServer)
            {
                // With no tree (not connected, or no devices), the window closes with DialogResult
                // false.
                if (PART_treeViewFromServer.Root == null)
                {
                    this.DialogResult = false;
                    return;
                }
                // A new list on every click, so unchecked serials from an earlier click never
                // build up in Config.Filters.
                List<string> exceptedConfigs = new List<string>();

                // Both counters restart at zero on every click. A second OK after an empty
                // selection therefore starts from a clean count, and RaiseError increments
                // ImportErr from zero during the run.
                Config.ImportTotal = 0;
                Config.ImportErr = 0;
                // The count of checked serials becomes ImportTotal, which the progress formula
                // divides by. It is checked for > 0 before the import starts.
                GetExceptedConfigs(PART_treeViewFromServer.Root, ref exceptedConfigs, ref Config.ImportTotal);
                // This replaces any filters set when the tree was loaded. The server run callback
                // reads it to skip each serial whose text appears here.
                Config.Filters = exceptedConfigs;
                // With nothing checked, the window stays open and shows a message instead of
                // closing.
                if (Config.ImportTotal > 0)
                {
                    DoImportFromServer();
                }
                else
                {
                    WindowMessageBox.ShowInformation(Application.Current.FindResource("importNoneSel").ToString());
                    return;
                }
            }
            else
            {
                // The file tree stays null until Button_Click or Window_Loaded loads a file, so OK
                // on the file tab with no file closes with DialogResult false.
                if (PART_treeView.Root == null)
                {
                    this.DialogResult = false;
                    return;
                }
                List<string> exceptedConfigs = new List<string>();

                Config.ImportTotal = 0;
                Config.ImportErr = 0;
                // The same recursive walk as in the server branch, applied to the file tree. The
                // resulting ImportTotal is the divisor of the file import's progress formula.
                GetExceptedConfigs(PART_treeView.Root, ref exceptedConfigs, ref Config.ImportTotal);
                Config.Filters = exceptedConfigs;
                if (Config.ImportTotal > 0)
                {
                    // DoImport also reads the overwrite checkbox, which SelectionChanged shows
                    // only while a file tab is selected.
                    DoImport();
                }
                else
                {
                    WindowMessageBox.ShowInformation(Application.Current.FindResource("importNoneSel").ToString());
                    return;
                }
            }
			// Reached only after the modal import has finished; the window then closes with
			// success even if some devices failed.
			this.DialogResult = true;
		}
        /// <summary>
        /// Walks the tree recursively. Only nodes whose Tag survives a uint round trip count as
        /// serials; the root and type titles do not. Unchecked serials go to exceptedConfigs, and
        /// checked ones raise totalCount. A tag such as "007" fails the round trip and is ignored.
        /// </summary>
        private void GetExceptedConfigs(SharpTreeNode root, ref List<string> exceptedConfigs, ref int totalCount)
        {
            // A null node adds nothing and leaves totalCount as it was. This also ends the
            // recursion if a null child is ever passed down.
            if (root == null)
                return;
            for (int i = 0; i < root.Children.Count; i++)
            {
                // Both tree builders store string tags, and the cast in the excepted branch below
                // depends on that.
                uint serial = root.Children[i].Tag.ToString().ToUInt32Ex();
                // Example: the tag "12345" parses to 12345, whose string is "12345", so the node
                // counts as a serial. A title tag such as a type description does not equal its
                // parsed number and falls through to the recursion only.
                if (serial.ToString() == root.Children[i].Tag.ToString())
                {
                    // Only a state equal to false adds the serial to the exceptions. Any other
                    // state goes to the counting branch, so ImportTotal and the filter list
                    // together cover every serial node.
                    if (root.Children[i].IsChecked == false)
                    {
                        exceptedConfigs.Add((string)root.Children[i].Tag);
                    }
                    else
                    {
                        totalCount++;
                    }
                }
                // Recursing into every child, serial nodes included, lets serials be found at
                // whatever depth the builders put them.
                GetExceptedConfigs(root.Children[i], ref exceptedConfigs, ref totalCount);
            }
        }
		/// <summary>
		/// The chosen folder is remembered in slot 3 of FolderPaths. The file is loaded and the
		/// tree rebuilt with filters reset, so earlier selections are lost.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// A fresh dialog on each click, with no file preselected.
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";
			// Limits the dialog to .xml files. The label before the bar is the text the dialog
			// shows in its type list.
			dlg.Filter = "Документы XML(*.xml)|*.xml";
			dlg.InitialDirectory = Program.GetInitialFolderOrDefault(3);
			dlg.Title = "Укажите файл для импорта";
			// ShowDialog returns a nullable bool. Only true continues, so cancelling or closing
			// the dialog leaves the path, Config and tree as they were.
			if (dlg.ShowDialog(Program.CurrentWindow) == true)
			{
				// The folder is saved as soon as the dialog succeeds, before the existence check
				// below.
				Program.Config.FolderPaths[3] = Path.GetDirectoryName(dlg.FileName);
				string fileName = dlg.FileName;
				// If the chosen file does not exist, nothing else changes: the label, Config.Path
				// and the tree keep their previous values.
				if (File.Exists(fileName))
				{
					PART_textBlock.Text = fileName;
					// LoadDevicesXml takes no arguments, so Config.Path has to be set before it is
					// called.
					Config.Path = fileName;
					Config.Filters = new List<string>();
					// Loading comes before CreateTree because the tree is built from
					// Config.ImportTypeList, which this call refills.
					Config.LoadDevicesXml();
					CreateTree(null);
				}
			}
		}
        /// <summary>
        /// A path set before showing reloads the file. The server tree is built only when
        /// ManagerPcn is connected; otherwise its group box is hidden.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both null and empty count as "no path", so the file tree is not built and the file
            // tab shows nothing until a file is chosen.
            if (Config.Path != null && Config.Path != "")
            {
                PART_textBlock.Text = Config.Path;
                Config.Filters = new List<string>();
                // The same reset, load and build order as in Button_Click, so both ways of picking
                // a file produce the same tree.
                Config.LoadDevicesXml();
                CreateTree(null);
            }
            // With ManagerPcn null, neither the label nor the group box is changed here, so the
            // server group stays as the XAML defines it, with no tree.
            if (ManagerPcn != null)
            {
                if (ManagerPcn.IsConnected)
                {
                    // The status label shows the manager's ConnectOk value as its content.
                    PART_labelFromServer.Content = ManagerPcn.ConnectOk;
                    // Must come before CreateTreeFromServer, which reads the serial lists that
                    // this call clears and refills.
                    LoadDevicesFromServer();
                    CreateTreeFromServer();
                    
                }
                else
                {
                    PART_groupBoxFromServer.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Sends a log line to the shared process window. _processWindow must be set, which
        /// DoImport and DoImportFromServer do, before any Raise call. Only Question returns the
        /// window's answer; the others return false.
        /// </summary>
        private static bool RaiseCallback(KernelEvent evt, object sender, string text, string desc)
        {
            // Each level maps to one method of the shared process window. Every level except
            // Question discards the window's return value.
            switch (evt)
            {
                case KernelEvent.Error:
                    _processWindow.AddError(text, desc);
                    break;
                case KernelEvent.Info:
                    _processWindow.AddInfo(text, desc);
                    break;
                case KernelEvent.Warning:
                    _processWindow.AddWarning(text, desc);
                    break;
                case KernelEvent.Blank:
                    _processWindow.AddBlank(text, desc);
                    break;
                case KernelEvent.Question:
                    // Returns the window's answer directly, which leaves the method before the
                    // default return below.
                    return _processWindow.AddQuestion(text, desc);
            }
			return false;
        }
        /// <summary>
        /// Set to the serial being processed before its messages are raised.
        /// </summary>
        private static object _currentObject;

        /// <summary>
        /// Every error counts toward ImportErr and sets the flag that makes the device loop skip
        /// the add.
        /// </summary>
        private bool RaiseError(string text, string desc = null)
        {
            // Incremented before the message is logged. Both run callbacks use the count to choose
            // between the two summary lines at the end.
            Config.ImportErr++;
            _isImportInterruptedByError = true;
            return RaiseCallback(KernelEvent.Error, _currentObject, text, desc);
        }
        /// <summary>
        /// Informational lines change neither ImportErr nor _isImportInterruptedByError, so logging
        /// progress or OK never stops a device.
        /// </summary>
        private static bool RaiseInfo(string text, string desc = null)
        {
            return RaiseCallback(KernelEvent.Info, _currentObject, text, desc);
        }
        /// <summary>
        /// Warning-level counterpart of RaiseInfo. It passes the same _currentObject as the sender.
        /// </summary>
        private static bool RaiseWarning(string text, string desc = null)
        {
            return RaiseCallback(KernelEvent.Warning, _currentObject, text, desc);
        }
        /// <summary>
        /// Blank-level counterpart of RaiseInfo, routed to AddBlank on the process window.
        /// </summary>
        private static bool RaiseBlank(string text, string desc = null)
        {
            return RaiseCallback(KernelEvent.Blank, _currentObject, text, desc);
        }
        /// <summary>
        /// The only helper whose return value can be true, because RaiseCallback returns the
        /// window's answer only for Question.
        /// </summary>
        private static bool RaiseQuestion(string text, string desc = null)
        {
            return RaiseCallback(KernelEvent.Question, _currentObject, text, desc);
        }
        /// <summary>
        /// Tracks which tab is the import source. The overwrite option applies only to file import,
        /// so it is hidden on the server tab.
        /// </summary>
        private void PART_tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from selectors inside the
            // tabs. Requiring exactly one added item, together with the TabItem cast below, keeps
            // those events from changing the import source.
            if (e.AddedItems.Count == 1)
            {
                TabItem tbi = e.AddedItems[0] as TabItem;
                if (tbi != null)
                {
                    // The tabs are compared by Name. Any tab other than the server tab, the
                    // old-configurator tab included, makes the OK handler use the file tree.
                    _isFromServer = tbi.Name == PART_tabFromServer.Name;
                }
                if (_isFromServer)
                {
                    PART_checkBoxOverwrite.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    PART_checkBoxOverwrite.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        #endregion Construct/Destruct

        #region Server import

        /// <summary>
        /// Rebuilds the serial lists from the server's devices. Lists are cleared first so that
        /// reloading does not duplicate serials. A device goes to the first type that matches, and
        /// devices of types not in ImportTypeListFromServer are skipped.
        /// </summary>
        private void LoadDevicesFromServer()
        {
            // The same checks as in Window_Loaded, repeated so that the method returns without
            // touching any list when it is called without a connected manager.
            if (ManagerPcn == null)
                return;
            if (!ManagerPcn.IsConnected)
                return;

            foreach (ImportType item in Config.ImportTypeListFromServer)
            {
                item.ImportSerialList.Clear();
            }

            //Получаем список устройств сервера
            foreach (MirevelPcnDevices model in ManagerPcn.PcnDevices)
            {
                // Each server device is compared with the list's types in order. Only exact type
                // equality matches.
                foreach (ImportType item in Config.ImportTypeListFromServer)
                {
                    if (model.DevTyp == item.Typ)
                    {
                        // Serials are stored as decimal text, the form that the tree shows and
                        // that GetExceptedConfigs and the run callback parse back to uint.
                        string strSerial = model.Serial.ToString();
                        item.ImportSerialList.Add(new ImportSerial(strSerial, item.Typ));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the server import in a modal process window; the cancel callback does nothing.
        /// </summary>
        public void DoImportFromServer()
        {
            // A new process window on every run. Assigning it to the static field is what lets the
            // static Raise helpers reach it.
            _processWindow = new WindowProcess();
            // The process window's title comes from the same resource key as the file import's
            // title.
            _processWindow.Title = Application.Current.FindResource("menuDevImport").ToString();
            // Hands over the server run callback and the shared break callback. All server import
            // work happens inside the run callback.
            _processWindow.ShowModal(WindowProcessImportRunFromServer, WindowProcessImportBreak);
        }

        /// <summary>
        /// Server import: each checked serial is added only if no device with that serial exists
        /// yet. There is no overwrite path here, and the device gets only the default skeleton.
        /// </summary>
        private void WindowProcessImportRunFromServer(WindowProcess window)
        {
            // The first log line is the start message from resources, with a null description.
            RaiseInfo(Application.Current.FindResource("importBeg").ToString());
            
            // Progress is reset to 0 before any device, so a bar left at 100 by an earlier run
            // starts over.
            RaiseEventImportProgress(0);

            // counter counts processed serials, both those that fail and those that succeed, so
            // the progress bar moves for every device that passed the filter.
            int counter = 0;
            foreach (ImportType importType in Config.ImportTypeListFromServer)
            {
                // strDevName is combined with "S/N" and the serial on every log line for this
                // type.
                string strDevName = MirevelDevices.GetDesc(importType.Typ);
                foreach (ImportSerial importSerial in importType.ImportSerialList)
                {
                    string strSerial = importSerial.Serial;
                    // Holds the add handler's result for this serial. Only the empty string leads
                    // to the OK line.
                    string strError = "";
                    // Parsed once and used for the search and for the new model. The text form
                    // strSerial is kept for the filter check and the messages.
                    uint serial = strSerial.ToUInt32Ex();

                    // Serials unchecked in the tree are skipped. Filters match by serial text, so
                    // one serial unchecked under one type is skipped under every type.
                    if (Config.Filters != null)
                    {
                        if (Config.Filters.IndexOf(strSerial) != -1)
                            continue;
                    }
                    counter++;
                    // The ImportSerial entry becomes the sender of every message raised for this
                    // device, so it has to be set before the search below.
                    _currentObject = importSerial;
                    // Runs on the dispatcher and returns null when no device with this serial
                    // exists or when there is no search subscriber.
                    MirevelDeviceModel model = RaiseEventImportSearch(serial);
                    if (model != null)
                    {
                        // An existing device with the same serial is always an error here. The
                        // message differs only in whether the existing type matches.
                        if (model.Typ == importType.Typ)
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, Application.Current.FindResource("importAlreadyExist").ToString());
                        }
                        else
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, Application.Current.FindResource("importExistAs").ToString() 
                                + " " + MirevelDevices.GetDesc(model.Typ) + ", "
                                + Application.Current.FindResource("importCancelled").ToString());
                        }
                    }
                    else
                    {
                        // The model gets the list's type and the parsed serial. Everything else is
                        // at constructor defaults apart from the parts assigned below.
                        model = new MirevelDeviceModel(importType.Typ, serial);
                        // Fresh tree structure and relay group objects, the same skeleton the file
                        // import assigns before reading any parameters.
                        model.TreeStructure = new DeviceTreeStructure();
                        model.ReleGroup = new DeviceReleGroup();
                        // A second relay group is created only for types whose configuration has a
                        // second relay block.
                        if (model.Config.BlockRelays2 != null)
                            model.ReleGroup2 = new DeviceReleGroup();
                        if(MirevelDevices.IsSiberia( importType.Typ))
                        {
                            model.AddOrReplaceModule(MirevelDeviceTyp.ET01, 129);
                            model.AddOrReplaceModule(MirevelDeviceTyp.ET01, 130);
                        }
                        
                        // The add handler runs on the dispatcher. Its text decides between the
                        // error line and the OK line for this serial.
                        strError = RaiseEventImportAdd(model);
                        if (strError != "")
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strError);
                        }
                        else
                        {
                            RaiseInfo(strDevName + ", S/N " + strSerial, "OK");

                        }
                    }
                    // The bar moves from 0 to 99 while devices are processed and reaches 100 only
                    // at the end. counter counts only devices not filtered out, and ImportTotal is
                    // the checked count from the tree, so they grow together. For example, device
                    // 3 of 10 gives 3 * 99 / 10 = 29 with integer division.
                    RaiseEventImportProgress((counter * 99) / Config.ImportTotal);

                }
            }

            // A non-zero error count selects the done-with-errors summary, which shows the total
            // and the error count. Otherwise the OK summary shows the total only.
            if (Config.ImportErr > 0)
                RaiseInfo(Application.Current.FindResource("importDone").ToString(), 
                    Config.ImportTotal.ToString() + " " + Application.Current.FindResource("importErrs").ToString() + ": " + Config.ImportErr.ToString());
            else
                RaiseInfo(Application.Current.FindResource("importOk").ToString(),
                    Config.ImportTotal.ToString() + " " + Application.Current.FindResource("importDev").ToString());
            
            // 100 is sent only here, after the summary line, so the bar reaches its end only once
            // every device has been handled.
            RaiseEventImportProgress(100);
        }

        #endregion Server import
        #region Import

        /// <summary>
        /// Reads the overwrite checkbox once, before the run, so later clicks do not affect it.
        /// </summary>
        public void DoImport()
        {
            // A new process window for each file import, reached through the static field by every
            // Raise helper during the run.
            _processWindow = new WindowProcess();
            _processWindow.Title = Application.Current.FindResource("menuDevImport").ToString();
            // IsChecked is a nullable bool, and Value takes its bool. The result is stored in a
            // field because the run callback cannot see the checkbox directly.
            _isOverwriteSameSerial = this.PART_checkBoxOverwrite.IsChecked.Value;
            // The same break callback as the server import. The run callback receives the window,
            // but logs through _processWindow.
            _processWindow.ShowModal(WindowProcessImportRun, WindowProcessImportBreak);
        }

        #region Specific functions

        #region Import functions

        /// <summary>
        /// Imports the devices selected from the file. For each serial it scans every XML group,
        /// cross-checks what was found, builds the model in a single-pass block, and then deletes
        /// the old device if needed and adds the new one. Any failure leaves one error line and
        /// skips the add for that device only, and the loop moves on to the next serial.
        /// </summary>
        private void WindowProcessImportRun(WindowProcess window)
        {
            RaiseInfo(Application.Current.FindResource("importBeg").ToString());
            
            RaiseEventImportProgress(0);


            // Shared across iterations, but each device assigns it by search and then by the
            // constructor before use, so no value carries over from the previous device.
            MirevelDeviceModel model = null;
            // Counts only serials that passed the filter. It is the numerator of the progress
            // formula after each device.
            int counter = 0;
            foreach (ImportType importType in Config.ImportTypeList)
            {
                string strDevName = MirevelDevices.GetDesc(importType.Typ);
                foreach (ImportSerial importSerial in importType.ImportSerialList)
                {
                    // The serial text from the file's type list. It drives both the filter check
                    // and the messages.
                    string strSerial = importSerial.Serial;
                    string strError = "";
                    // The numeric form is compared with DeviceID and PID values during the scan,
                    // so "0123" and "123" in the file refer to the same device there.
                    uint serial = strSerial.ToUInt32Ex();

                    // The same filter-by-text rule as the server import. Unchecked serials are
                    // skipped before counter grows.
                    if (Config.Filters != null)
                    {
                        if (Config.Filters.IndexOf(strSerial) != -1)
                            continue;
                    }
                    // counter grows only for devices actually processed, so progress stays in step
                    // with ImportTotal.
                    counter++;
                    _currentObject = importSerial;
                    // New per-device collections, so parts found for one serial never carry over
                    // to the next.
                    System.Xml.XmlNode nodeSpi = null;
                    // Indexed by partition number 0..15. Entry 0 is the device's own partition,
                    // which the cross-check requires.
                    System.Xml.XmlNode[] nodeRazdelPar = new System.Xml.XmlNode[16];
                    // The master PKP node of each partition. The build phase compares sub-panel
                    // nodes with it by reference to decide which one is the partition model
                    // itself.
                    System.Xml.XmlNode[] nodeMasterPkp = new System.Xml.XmlNode[16];
                    // 272 = 16 partitions × 17 addresses; see how indexRazSub is computed below.
                    System.Xml.XmlNode[] nodeSubPkp = new System.Xml.XmlNode[272];
                    // For each partition, the address of its master PKP. The array starts
                    // zero-filled, and the build phase passes the stored address to AddRazdel.
                    byte[] nodeSubPkpAdr = new byte[16];
                    // Type strings parallel to nodeSubPkp, at the same flat index raz * 17 + adr.
                    string[] nodeTypSubPkp = new string[272];
                    // Type strings parallel to nodeRazdelPar. They are stored together in the scan
                    // and read back when the partition is built.
                    string[] nodeRazdelParTyp = new string[16];
                    // One slot for each allowed SMKU address, 20 to 23, filled in the scan and
                    // used only for partition 0.
                    System.Xml.XmlNode[] nodeSmku = new System.Xml.XmlNode[4];
                    // The device's single extension group. A second matching EXT group is an
                    // error, not a replacement.
                    System.Xml.XmlNode nodeExt = null;
                    // The device's single control group. It stays null when the file has no
                    // matching BUS group, which makes relay import optional.
                    System.Xml.XmlNode nodeBusControl = null;
                    // Set from the extension group's type in the scan. It stays IsNull when no
                    // extension group matches, and the build phase then skips the extension part.
                    MirevelSlot slotExt = MirevelSlot.IsNull;
                    //Сбор всех компонентов устройства в массив
                    _isImportInterruptedByError = false;
                    // One pass over every node in the file collects this device's parts, matched
                    // by serial (DeviceID for SPI, PID for the rest). File order matters: the SPI
                    // group must come before this device's PAR, EXT and BUS groups, a partition's
                    // PAR before the PKPs that refer to it, and partition 0's PAR before any SMKU.
                    // Otherwise these count as errors. The first error breaks out of the scan.
                    foreach (System.Xml.XmlNode nodeConfig in Config.NodeList)
                    {
                        // Every node is expected to have a Type attribute.
                        System.Xml.XmlAttribute nodeType = (System.Xml.XmlAttribute)nodeConfig.Attributes.GetNamedItem("Type");
                        // Type names look like "PKP.SMKU" or "PAR.Miraj.T4.02". A name without a
                        // dot is skipped, and the first segment picks the group kind.
                        string[] nodeTypes = nodeType.Value.Split('.');
                        if (nodeTypes.Length < 2)
                            continue;
                        // The SPI group is recognised by its DeviceID var. The later groups use
                        // PID, so a device's SPI group and its other groups are linked only
                        // through the serial.
                        if( nodeTypes[0] == "SPI")
                        {
                            // A group without a DeviceID var is ignored here, not treated as an
                            // error.
                            System.Xml.XmlNode nodeCommonPid = nodeConfig.SelectSingleNode("var[@name=\"DeviceID\"]");
                            if (nodeCommonPid != null)
                            {
                                // If several SPI groups carry this serial, the last one in file
                                // order is kept, because each match overwrites nodeSpi.
                                if (nodeCommonPid.InnerText.ToUInt32Ex() == serial)
                                    nodeSpi = nodeConfig;
                            }
                        }
                        else if(nodeTypes[0] == "PAR")
                        {
                            // PAR groups name their device by PID. Groups of other devices are
                            // passed over without any check.
                            System.Xml.XmlNode nodeRazdelPid = nodeConfig.SelectSingleNode("var[@name=\"PID\"]");
                            if (nodeRazdelPid != null)
                            {
                                if (nodeRazdelPid.InnerText.ToUInt32Ex() == serial)
                                {
                                    if (nodeSpi == null)
                                    { 
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка раздела - нет группы параметров СПИ");
                                        break;
                                    }
                                    // Address is the partition number of this PAR group, parsed as
                                    // decimal below.
                                    System.Xml.XmlNode node = nodeConfig.SelectSingleNode("var[@name=\"Address\"]");
                                    if (node == null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка раздела - нет параметра адрес");
                                        break;
                                    }
                                    // Example: the text "3" gives partition 3, which passes the
                                    // range check; "16" is rejected as out of range.
                                    byte adr =  node.InnerText.ToByteEx(10);
                                    // Partitions 0..15 match the 16-entry partition arrays.
                                    if (adr < 0 || adr >= 16)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка раздела - параметр адрес вне диапазона: " + adr.ToString());
                                        break;
                                    }
                                    // A T4.02 partition stored at address 1 is moved to partition
                                    // 0, the device's own partition. The PKP branch applies the
                                    // same mapping, so both end up in the same slot.
                                    if (nodeType.Value == "PAR.Miraj.T4.02" && adr == 1)
                                        adr = 0;// переводим любое МИРАЖ-Т4-02 в раздел 1
                                    // Checked after the address mapping and range test, so an
                                    // SKP.08.01 group with a bad address reports the address error
                                    // first.
                                    if (nodeType.Value == "PAR.SKP.08.01")
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка раздела - панель Мираж-СКП-08-01 не поддерживается");
                                        break;
                                    }
                                    // A second PAR group for the same partition is rejected, not
                                    // merged.
                                    if (nodeRazdelPar[adr] != null || nodeRazdelParTyp[adr] != null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка раздела - дублирующийся адрес: " + adr.ToString());
                                        break;
                                    }

                                    // The node and its type string are stored together. The build
                                    // phase reads both through the same index.
                                    nodeRazdelPar[adr] = nodeConfig;
                                    nodeRazdelParTyp[adr] = nodeType.Value;
                                }
                            }

                        }
                        else if (nodeTypes[0] == "PKP")
                        {
                            System.Xml.XmlNode nodeRazdelPid = nodeConfig.SelectSingleNode("var[@name=\"PID\"]");
                            if (nodeRazdelPid != null)
                            {
                                if (nodeRazdelPid.InnerText.ToUInt32Ex() == serial)
                                {
                                    // PKP groups split on the second name segment. SMKU modules
                                    // give an address only, and every other panel gives a
                                    // partition and an address within it.
                                    if (nodeTypes[1] == "SMKU")
                                    {
                                        // SMKU groups have no Partition var to read, since they
                                        // are tied to partition 0.
                                        System.Xml.XmlNode node = nodeConfig.SelectSingleNode("var[@name=\"Address\"]");
                                        if (node == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка СМКУ - нет параметра адрес");
                                            break;
                                        }
                                        // Example: "21" is accepted and lands in slot 1; "19" or
                                        // "24" fails the range check.
                                        byte adr = node.InnerText.ToByteEx(10);
                                        if (adr < 20 || adr > 23)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка СМКУ - параметр адрес вне диапазона: " + adr.ToString());
                                            break;
                                        }
                                        // An SMKU belongs to partition 0, so that partition's PAR
                                        // group must already have been read in file order.
                                        if (nodeRazdelPar[0] == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка СМКУ - Не найдена группа параметров собственного раздела");
                                            break;
                                        }
                                        // Only the exact name PKP.SMKU is accepted. A longer name
                                        // that starts with PKP.SMKU passes the segment test above
                                        // and is then refused here.
                                        if (nodeType.Value != "PKP.SMKU")
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка СМКУ - устройство " + nodeType.Value + " не поддерживается");
                                            break;
                                        }
                                        // Addresses 20..23 map to slots 0..3 of nodeSmku.
                                        int indexSmku = adr - 20;
                                        if (nodeSmku[indexSmku] != null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка СМКУ - дублирующийся адрес: " + adr.ToString());
                                            break;
                                        }

                                        // Stored only after all checks have passed, so a rejected
                                        // group never takes a slot.
                                        nodeSmku[indexSmku] = nodeConfig;
                                    }
                                    else
                                    {
                                        // A panel's partition is read before its address. Both are
                                        // needed for the flat index used below.
                                        System.Xml.XmlNode node = nodeConfig.SelectSingleNode("var[@name=\"Partition\"]");
                                        if (node == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - нет параметра раздел");
                                            break;
                                        }
                                        // Parsed as decimal. The T4.02 mapping that follows runs
                                        // before the range test.
                                        byte raz = node.InnerText.ToByteEx(10);
                                        // Same T4.02 mapping as for PAR, so this panel lands in
                                        // the partition-0 slot that its PAR group took.
                                        if (nodeType.Value == "PKP.Miraj.T4.02" && raz == 1)
                                            raz = 0;// переводим любое МИРАЖ-Т4-02 в раздел 1
                                        if (raz < 0 || raz >= 16)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - параметр раздел вне диапазона: " + raz.ToString());
                                            break;
                                        }
                                        // The node variable is reused to read the Address var of
                                        // the same group.
                                        node = nodeConfig.SelectSingleNode("var[@name=\"Address\"]");
                                        if (node == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - нет параметра адрес");
                                            break;
                                        }
                                        // Example: "16" is the highest accepted address; "17"
                                        // fails the check below.
                                        byte adr = node.InnerText.ToByteEx(10);
                                        // Each partition has addresses 0..16, which gives 17
                                        // slots; this matches the factor 17 in indexRazSub.
                                        if (adr < 0 || adr >= 17)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - параметр адрес вне диапазона: " + adr.ToString());
                                            break;
                                        }
                                        // The PKP's partition must already have its PAR group, so
                                        // the PAR has to appear earlier in the file.
                                        if (nodeRazdelPar[raz] == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - Не найдена группа параметров раздела " + raz.ToString());
                                            break;
                                        }
                                        // Checked after the partition and address tests, so an
                                        // SKP.08.01 panel with bad numbers reports those errors
                                        // first.
                                        if (nodeType.Value == "PKP.SKP.08.01")
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - панель Мираж-СКП-08-01 не поддерживается");
                                            break;
                                        }

                                        // Each partition has 17 address slots (0..16), so the flat
                                        // index is raz * 17 + adr. The largest is 15 * 17 + 16 =
                                        // 271, which is why nodeSubPkp and nodeTypSubPkp hold 272
                                        // entries. For example, partition 2 at address 5 gives 39.
                                        int indexRazSub = raz * 17 + adr;
                                        // A stored node or a stored type string in the slot means
                                        // the address is already taken in this partition.
                                        if (nodeSubPkp[indexRazSub] != null || nodeTypSubPkp[indexRazSub] != null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - дублирующийся адрес: " + adr.ToString() + " в разделе: " + raz.ToString());
                                            break;
                                        }
                                        // DeviceFlags is required for every non-SMKU panel, master
                                        // or not, because the master bit is read from it.
                                        node = nodeConfig.SelectSingleNode("var[@name=\"DeviceFlags\"]");
                                        if (node == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - нет параметра мастера");
                                            break;
                                        }
                                        // Bit 0 of DeviceFlags marks the partition's master panel;
                                        // only one is allowed per partition. Its address is
                                        // remembered in nodeSubPkpAdr because AddRazdel places the
                                        // partition at that address.
                                        if ((node.InnerText.ToUInt32Ex() & 1) != 0)
                                        {// master
                                            if (nodeMasterPkp[raz] != null)
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, "Ошибка ПКП - дублирующийся мастер: " + adr.ToString() + " в разделе: " + raz.ToString());
                                                break;
                                            }
                                            // A master is also stored in the general sub-panel
                                            // arrays just below, so the build phase reaches it by
                                            // walking addresses.
                                            nodeMasterPkp[raz] = nodeConfig;
                                            // Read back when the partition is created with
                                            // AddRazdel below.
                                            nodeSubPkpAdr[raz] = adr;
                                        }

                                        // The node and its type are stored together, like the PAR
                                        // pair, for the build phase's address loop.
                                        nodeSubPkp[indexRazSub] = nodeConfig;
                                        nodeTypSubPkp[indexRazSub] = nodeType.Value;
                                    }

                                }
                            }
                        }
                        else if (nodeTypes[0] == "EXT")
                        {
                            // EXT groups are matched by PID like PAR and PKP groups.
                            System.Xml.XmlNode nodeRazdelPid = nodeConfig.SelectSingleNode("var[@name=\"PID\"]");
                            if (nodeRazdelPid != null)
                            {
                                if (nodeRazdelPid.InnerText.ToUInt32Ex() == serial)
                                {
                                    if (nodeSpi == null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка модуля расширения - нет группы параметров СПИ");
                                        break;
                                    }
                                    // Each supported module type maps to one slot. In the build
                                    // phase the slot decides which parameters are read from the
                                    // module group.
                                    if(nodeType.Value == "EXT.ET.01")
                                        slotExt = MirevelSlot.KPS1;
                                    else if (nodeType.Value == "EXT.AL.01")
                                        slotExt = MirevelSlot.KRS;
                                    else if (nodeType.Value == "EXT.ST.01")
                                        slotExt = MirevelSlot.KSTND;
                                    else
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка модуля расширения - устройство " + nodeType.Value + " не поддерживается");
                                        break;
                                    }
                                    // The duplicate test comes after the type test, so a second
                                    // module of an unsupported type reports "unsupported" rather
                                    // than "duplicate".
                                    if (nodeExt != null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка модуля расширения - дублирующийся модуль");
                                        break;
                                    }
                                    // Only the node is kept. Its type is remembered through
                                    // slotExt.
                                    nodeExt = nodeConfig;
                                }
                            }
                        }
                        else if (nodeTypes[0] == "BUS")
                        {
                            // BUS groups are matched by PID too and also need the SPI group
                            // earlier in the file.
                            System.Xml.XmlNode nodeRazdelPid = nodeConfig.SelectSingleNode("var[@name=\"PID\"]");
                            if (nodeRazdelPid != null)
                            {
                                if (nodeRazdelPid.InnerText.ToUInt32Ex() == serial)
                                {
                                    if (nodeSpi == null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка группы управления - нет группы параметров СПИ");
                                        break;
                                    }
                                    // Only BUS.CONTROL is accepted. Any other BUS name stops this
                                    // device's scan.
                                    if (nodeType.Value != "BUS.CONTROL")
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка группы управления - устройство " + nodeType.Value + " не поддерживается");
                                        break;
                                    }
                                    // The duplicate check follows the name check, in the same
                                    // order as for EXT.
                                    if (nodeBusControl != null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка группы управления - дублирующаяся группа");
                                        break;
                                    }
                                    // The group is read later only for its 257 value, the relay
                                    // steps.
                                    nodeBusControl = nodeConfig;
                                }
                            }
                        }
                    }
                    //Проверка всех компонентов
                    if (!_isImportInterruptedByError)
                    {
                        // Cross-checks after the scan. Partition 0 and its panel at address 0
                        // (index 0) are required, and every partition that has a PAR group needs a
                        // master panel.
                        if (nodeRazdelPar[0] == null)
                        {
                            // The device's own partition is required even when other partitions
                            // are present.
                            RaiseError(strDevName + ", S/N " + strSerial, "Не найдена группа параметров собственного раздела");
                        }
                        else if (nodeSubPkp[0] == null)
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, "Не найдена группа параметров собственного ПКП");
                        }
                        else
                        {
                            // Only partitions that have a PAR group need a master. Panels in
                            // partitions without a PAR group were already refused during the scan.
                            for (int raz = 0; raz < 16; raz++)
                            {
                                if (nodeRazdelPar[raz] != null)
                                {
                                    if (nodeMasterPkp[raz] == null)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Не найден мастер ПКП в разделе: " + raz.ToString());
                                        // Only the first partition without a master is reported;
                                        // the break leaves the check loop.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    //Добавление устройства и его компонент
                    MirevelDeviceModel modelExisting = null;
                    // A while used as a one-pass block. Any failure breaks out with the flag set,
                    // and the unconditional break at its end leaves after a successful build. A
                    // break inside a nested for loop leaves only that loop, so the flag checks
                    // after those loops carry it out further.
                    while (!_isImportInterruptedByError)
                    {
                        // Serial lookup runs before the model is built. With overwrite on, the
                        // existing device is deleted only after the new one is built, and a failed
                        // delete skips this device.
                        // With overwrite off, an existing serial is an error whatever its type.
                        model = RaiseEventImportSearch(serial);
                        if (model != null)
                        {
                            if (_isOverwriteSameSerial)
                            {
                                modelExisting = model;
                            }
                            else
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, Application.Current.FindResource("importAlreadyExist").ToString());
                                break;
                            }
                        }
                        // From here on, model is the new device. A found device is kept only in
                        // modelExisting.
                        model = new MirevelDeviceModel(importType.Typ, serial);
                        model.TreeStructure = new DeviceTreeStructure();
                        model.ReleGroup = new DeviceReleGroup();
                        if (model.Config.BlockRelays2 != null)
                            model.ReleGroup2 = new DeviceReleGroup();

                        // Siberia types get two ET01 modules, at 129 and 130.
                        if (MirevelDevices.IsSiberia(importType.Typ))
                        {
                            model.AddOrReplaceModule(MirevelDeviceTyp.ET01, 129);
                            model.AddOrReplaceModule(MirevelDeviceTyp.ET01, 130);
                        }
                        // strValue is reused for every parameter. A failed read leaves it
                        // unchanged and is always followed by a break, so a stale value is never
                        // used.
                        string strValue = "";
                        string strMirevelError = "";
                        // Name, PhoneNumber and Password are looked up by name. The later SPI
                        // parameters are looked up by number.
                        if (!GetXmlVarString(nodeSpi, "Name", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // The object name is taken as it appears in the file, an empty string
                            // included.
                            model.ObjName = strValue;
                        }
                        // The phone number goes to TelNum unchanged. A missing var fails the
                        // device like every other required read.
                        if (!GetXmlVarString(nodeSpi, "PhoneNumber", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.TelNum = strValue;
                        }
                        // The password is handed to LinkPassSet rather than assigned to a
                        // property.
                        if (!GetXmlVarString(nodeSpi, "Password", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // An empty password text is passed on as it is.
                            model.LinkPassSet(strValue);
                        }
                        if (!GetXmlVarString(nodeSpi, "257", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            var val = strValue.ToUInt32Ex();
                            // Bit 0 enables the MI channel, bit 1 data, bit 2 SMS and bit 3 voice.
                            // For example, 5 turns on MI and SMS.
                            model.Config.BlockMi.Flag = (val & 1) != 0 ? (byte)1 : (byte)0;
                            model.Config.BlockData.Flag = (val & 2) != 0 ? (byte)1 : (byte)0;
                            model.Config.BlockSms.Flag = (val & 4) != 0 ? (byte)1 : (byte)0;
                            model.Config.BlockVoice.Flag = (val & 8) != 0 ? (byte)1 : (byte)0;
                        }
                        // Parameter 515 holds the first MI endpoint as
                        // "P.0=ip;P.1=port;P.2=lastport". A missing key yields an empty string,
                        // not an error.
                        if (!GetXmlVarStringBetween(nodeSpi, "515", ref strValue, ref strMirevelError, "P.0=", ";", true))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // The IP text is stored as it appears between the tags. When "P.0=" is
                            // missing, GetXmlVarStringBetween returns an empty string with
                            // success.
                            model.Config.BlockMi.Points[0].Ip.Text = strValue;
                        }
                        if (!GetXmlVarStringBetween(nodeSpi, "515", ref strValue, ref strMirevelError, "P.1=", ";", true))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // The start port is parsed as ushort and is also the value subtracted
                            // when Delta is computed below.
                            model.Config.BlockMi.Points[0].Port = strValue.ToUInt16Ex();
                        }
                        // The third field, taken after "P.2=". The endTagMayAbcent flag lets it be
                        // the last field, with no ';' after it.
                        if (!GetXmlVarStringBetween(nodeSpi, "515", ref strValue, ref strMirevelError, "P.2=", ";", true))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // Delta is the width of the port range: the value after P.2= is the
                            // last port, minus the start port from P.1=. For example, 5000 and
                            // 5010 give 10. The result is truncated to a byte, so a range wider
                            // than 255 wraps.
                            model.Config.BlockMi.Points[0].Delta = (byte)(strValue.ToUInt16Ex() - model.Config.BlockMi.Points[0].Port);
                        }
                        // Parameter 516 holds the second endpoint, in the same format as 515.
                        if (!GetXmlVarStringBetween(nodeSpi, "516", ref strValue, ref strMirevelError, "P.0=", ";", true))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // The second endpoint is read with the same three calls on 516,
                            // filling Points[1].
                            model.Config.BlockMi.Points[1].Ip.Text = strValue;
                        }
                        if (!GetXmlVarStringBetween(nodeSpi, "516", ref strValue, ref strMirevelError, "P.1=", ";", true))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // Port for the second endpoint. It must be set before Delta, which
                            // subtracts it.
                            model.Config.BlockMi.Points[1].Port = strValue.ToUInt16Ex();
                        }
                        if (!GetXmlVarStringBetween(nodeSpi, "516", ref strValue, ref strMirevelError, "P.2=", ";", true))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // Same width computation as for the first endpoint. For example,
                            // P.1=6000 and P.2=6005 give a Delta of 5.
                            model.Config.BlockMi.Points[1].Delta = (byte)(strValue.ToUInt16Ex() - model.Config.BlockMi.Points[1].Port);
                        }
                        // Parameters 769, 770 and 771 fill the login, password and APN of the
                        // first ISP entry. 1025, 1026 and 1027 fill the second entry in the same
                        // order.
                        if (!GetXmlVarString(nodeSpi, "769", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.Config.BlockMi.Isp[0].Login = strValue;
                        }
                        if (!GetXmlVarString(nodeSpi, "770", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.Config.BlockMi.Isp[0].Pass = strValue;
                        }
                        if (!GetXmlVarString(nodeSpi, "771", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.Config.BlockMi.Isp[0].Apn = strValue;
                        }
                        // The second ISP record starts here. Its three parameter numbers sit 256
                        // above those of the first record.
                        if (!GetXmlVarString(nodeSpi, "1025", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.Config.BlockMi.Isp[1].Login = strValue;
                        }
                        if (!GetXmlVarString(nodeSpi, "1026", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.Config.BlockMi.Isp[1].Pass = strValue;
                        }
                        if (!GetXmlVarString(nodeSpi, "1027", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            model.Config.BlockMi.Isp[1].Apn = strValue;
                        }
                        // 4353 becomes BlockMi.Time as a ushort, and 4354 becomes the suppression
                        // flag.
                        if (!GetXmlVarString(nodeSpi, "4353", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // Any text is converted. No range check is applied beyond the ushort
                            // conversion.
                            model.Config.BlockMi.Time = strValue.ToUInt16Ex();
                        }
                        // The last MI parameter. Only the exact text "1" turns the flag on.
                        if (!GetXmlVarString(nodeSpi, "4354", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        else
                        {
                            // Only "1" enables the flag; any other text clears it.
                            model.Config.BlockMi.CtlSuppres = (byte)(strValue == "1" ? 1 : 0);
                        }
                        // Which parameter holds the protocol depends on the type; the check after
                        // this if-else applies to both.
                        if (importType.Typ == MirevelDeviceTyp.T42)
                        {
                            // For a T42 the protocol is read from 6145, and the value is checked
                            // after this branch.
                            if (!GetXmlVarString(nodeSpi, "6145", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                        }
                        else
                        {
                            // Every other type reads 6657. A missing var fails the device before
                            // the value check.
                            if (!GetXmlVarString(nodeSpi, "6657", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                        }
                        // The T42 keeps the data protocol in parameter 6145, other types in 6657.
                        // 7 means IP and 8 means RS485; anything else rejects the device.
                        if (strValue != "7" && strValue != "8")
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка параметра: DATA; Параметры соединения; Протокол");
                            break;
                        }
                        model.Config.BlockData.Proto = strValue == "7" ? MirevelProto.IP : MirevelProto.RS485;
                        // 1281 and 1282 give the two phones of data point 0, and 1537 and 1538
                        // those of data point 1.
                        if (!GetXmlVarString(nodeSpi, "1281", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        // Each data point keeps two phone numbers, read from consecutive
                        // parameters (1281/1282, 1537/1538).
                        model.Config.BlockData.Points[0].Phones[0] = strValue;
                        if (!GetXmlVarString(nodeSpi, "1282", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockData.Points[0].Phones[1] = strValue;
                        if (!GetXmlVarString(nodeSpi, "1537", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockData.Points[1].Phones[0] = strValue;
                        if (!GetXmlVarString(nodeSpi, "1538", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockData.Points[1].Phones[1] = strValue;
                        // 1793 is the first SMS phone and 2049 the second. Both are stored as
                        // text.
                        if (!GetXmlVarString(nodeSpi, "1793", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        // Stored unchanged, so an empty value leaves an empty phone entry.
                        model.Config.BlockSms.Phone[0] = strValue;
                        // The second SMS phone, read from 2049 into Phone[1].
                        if (!GetXmlVarString(nodeSpi, "2049", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockSms.Phone[1] = strValue;
                        // 4865 starts the voice phones. Each voice point takes two consecutive
                        // parameters.
                        if (!GetXmlVarString(nodeSpi, "4865", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        // Voice points follow the same pattern of two phones per point, from
                        // 4865/4866 and 5121/5122.
                        model.Config.BlockVoice.Points[0].Phones[0] = strValue;
                        if (!GetXmlVarString(nodeSpi, "4866", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockVoice.Points[0].Phones[1] = strValue;
                        if (!GetXmlVarString(nodeSpi, "5121", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockVoice.Points[1].Phones[0] = strValue;
                        if (!GetXmlVarString(nodeSpi, "5122", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockVoice.Points[1].Phones[1] = strValue;
                        if (!GetXmlVarString(nodeSpi, "4609", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        // The file stores minutes and the model stores seconds: 5 becomes 300. The
                        // product is truncated to ushort, so values above 1092 wrap.
                        model.Config.BlockVoice.Time = (ushort)(strValue.ToUInt16Ex() * 60);
                        // 3845 and 3846 set the PIN of the first and second network entry as plain
                        // text.
                        if (!GetXmlVarString(nodeSpi, "3845", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockSti.Nets[0].Pin = strValue;
                        // Second network PIN. This is the last SPI value read for all types alike.
                        if (!GetXmlVarString(nodeSpi, "3846", ref strValue, ref strMirevelError))
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                            break;
                        }
                        model.Config.BlockSti.Nets[1].Pin = strValue;
                        // The interface block with Astra, Strelec and Bolid is read only for a
                        // T42. Other types go straight on to the extension module.
                        if (importType.Typ == MirevelDeviceTyp.T42)
                        {
                            // 5377 through 5382 are read in order: protocol, baud rate, data bits,
                            // parity, stop bits and timeout.
                            if (!GetXmlVarString(nodeSpi, "5377", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // For the T42, only these four interface codes are accepted: 0, 10, 11
                            // and 14.
                            if (strValue == "0")
                                model.Config.BlockDvn.Proto = MirevelProto.Norm;
                            else if (strValue == "10")
                                model.Config.BlockDvn.Proto = MirevelProto.Astra;
                            else if (strValue == "11")
                                model.Config.BlockDvn.Proto = MirevelProto.RS422;
                            else if (strValue == "14")
                                model.Config.BlockDvn.Proto = MirevelProto.Bolid;
                            else
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, "Ошибка параметра: Интерфейс; Параметры интерфейса; Протокол");
                                break;
                            }
                            if (!GetXmlVarString(nodeSpi, "5378", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // The baud rate text is parsed as uint with no check against a list of
                            // standard rates.
                            model.Config.BlockDvn.SerialConfig.Baudrate = strValue.ToUInt32Ex();
                            if (!GetXmlVarString(nodeSpi, "5379", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // Data bits use ToByteEx without an explicit base, unlike the decimal
                            // calls in the scan.
                            model.Config.BlockDvn.SerialConfig.Bits = strValue.ToByteEx();
                            if (!GetXmlVarString(nodeSpi, "5380", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // Parity codes 0..4 map to None, Odd, Even, Mark and Space.
                            if (strValue == "0")
                                model.Config.BlockDvn.SerialConfig.Parity = MirevelSerialParity.None;
                            else if (strValue == "1")
                                model.Config.BlockDvn.SerialConfig.Parity = MirevelSerialParity.Odd;
                            else if (strValue == "2")
                                model.Config.BlockDvn.SerialConfig.Parity = MirevelSerialParity.Even;
                            else if (strValue == "3")
                                model.Config.BlockDvn.SerialConfig.Parity = MirevelSerialParity.Mark;
                            else if (strValue == "4")
                                model.Config.BlockDvn.SerialConfig.Parity = MirevelSerialParity.Space;
                            else
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, "Ошибка параметра: Интерфейс; Параметры интерфейса; Четность");
                                break;
                            }
                            if (!GetXmlVarString(nodeSpi, "5381", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // Stop-bit codes 0..2 map to 1, 1.5 and 2 stop bits.
                            if (strValue == "0")
                                model.Config.BlockDvn.SerialConfig.Stopbits = MirevelSerialStopbits.One;
                            else if (strValue == "1")
                                model.Config.BlockDvn.SerialConfig.Stopbits = MirevelSerialStopbits.OnePointFive;
                            else if (strValue == "2")
                                model.Config.BlockDvn.SerialConfig.Stopbits = MirevelSerialStopbits.Two;
                            else
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, "Ошибка параметра: Интерфейс; Параметры интерфейса; Стоповые биты");
                                break;
                            }
                            if (!GetXmlVarString(nodeSpi, "5382", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // The interface timeout is parsed as ushort.
                            model.Config.BlockDvn.TimeOut = strValue.ToUInt16Ex();
                            // 5889 holds the comma-separated sensor table for BlockDvn.Astra.
                            if (!GetXmlVarString(nodeSpi, "5889", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // Split on ','. Empty entries remain as empty strings and are
                            // converted like any other.
                            string[] astraSensors = strValue.Split(',');
                            // At least 192 entries are required; any beyond 192 are ignored.
                            if (astraSensors.Length < 192)
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров Астра");
                                break;
                            }
                            for (int i = 0; i < 192; i++)
                            {
                                // Converted as unsigned 32-bit. The casts below take the fields
                                // apart.
                                uint sensorValue = astraSensors[i].ToUInt32Ex();
                                // Each comma-separated entry packs three fields into one 32-bit
                                // value. The low 16 bits are the sensor number, bits 16..23 the
                                // partition and bits 24..31 the RPU. For example, 0x0102000A gives
                                // number 10, partition 2, RPU 1. Entry i must carry number 5 + i,
                                // so entry 5 must be number 10. The data is stored at Sensors[i +
                                // 1].
                                ushort sensorNumber = (ushort)sensorValue;
                                byte sensorRazdel = (byte)(sensorValue >> 16);
                                byte sensorRpu = (byte)(sensorValue >> 24);
                                if (sensorNumber != 5 + i)
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования номера датчика Астра");
                                    // This break only leaves the sensor loop; the flag check right
                                    // after it is what leaves the device block.
                                    break;
                                }
                                // Entry i goes to Sensors[i + 1], so Sensors[0] is not written by
                                // this loop and the entries 1 to 192 receive the data.
                                model.Config.BlockDvn.Astra.Sensors[i + 1].Razdel = sensorRazdel;
                                model.Config.BlockDvn.Astra.Sensors[i + 1].Rpu = sensorRpu;
                            }
                            // The inner for-loop break cannot leave the while block, so the error
                            // flag is checked again here.
                            if (_isImportInterruptedByError)
                            {
                                break;
                            }
                            // 5634 is the global partition list. An empty value skips the block
                            // and leaves the model as it was.
                            if (!GetXmlVarString(nodeSpi, "5634", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // An empty value means no global partitions are set. Otherwise exactly
                            // 16 entries are needed, and "-1" entries are left as they are.
                            if (strValue != "")
                            {
                                string[] strelecGlobal = strValue.Split(',');
                                if (strelecGlobal.Length != 16)
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров глобальных разделов конфигурации 'Стрелец'");
                                    break;
                                }
                                for (int i = 0; i < 16; i++)
                                {
                                    if (strelecGlobal[i] != "-1")
                                        MirevelDeviceModel.SetStrelecRazdelGlobal(model, i, strelecGlobal[i]);
                                }
                            }
                            // 5633 is the local partition list, 256 entries when not empty.
                            if (!GetXmlVarString(nodeSpi, "5633", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            // An empty string skips the local list entirely, so none of the 256
                            // settings is touched.
                            if (strValue != "")
                            {
                                string[] strelecLocal = strValue.Split(',');
                                // Exactly 256 entries: 16 global × 16 local.
                                if (strelecLocal.Length != 256)
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров локальных разделов конфигурации 'Стрелец'");
                                    break;
                                }
                                for (int globalIndex = 0; globalIndex < 16; globalIndex++)
                                {
                                    for (int localIndex = 0; localIndex < 16; localIndex++)
                                    {
                                        // The local list is 16 global partitions × 16 local ones,
                                        // in row order. The entry for global 2, local 3 is at 16 *
                                        // 2 + 3 = 35. Entries equal to "-1" leave the model
                                        // default unchanged.
                                        if (strelecLocal[16 * globalIndex + localIndex] != "-1")
                                            MirevelDeviceModel.SetStrelecRazdelLocal(model, globalIndex, localIndex, strelecLocal[16 * globalIndex + localIndex]);
                                    }
                                }
                            }
                            // Parameter 6401 is optional. If it is missing, the Bolid address
                            // keeps its default and the import continues.
                            if (GetXmlVarString(nodeSpi, "6401", ref strValue, ref strMirevelError))
                            {
                                // When 6401 is missing, strMirevelError is still set, but no error
                                // is raised and the flag stays clear.
                                model.Config.BlockDvn.Bolid.Address = strValue.ToUInt32Ex();
                            }
                        }
                        // An extension module sets the slot and overrides the interface protocol
                        // set earlier. ST.01 forces RS422, a P5 gets RS232, and everything else
                        // gets Norm. For a T42 this replaces the value read from 5377.
                        if (nodeExt != null)
                        {
                            // The slot is set from the module type found in the scan, before any
                            // module parameter is read.
                            model.Config.BlockRcd.Slot = slotExt;
                            // This runs after the T42 interface block, so for a T42 with an
                            // extension the protocol read from 5377 is replaced here.
                            if (slotExt == MirevelSlot.KSTND)
                            { 
                                model.Config.BlockDvn.Proto = MirevelProto.RS422;
                            }
                            else if (model.Typ == MirevelDeviceTyp.P5)
                            {
                                model.Config.BlockDvn.Proto = MirevelProto.RS232;
                            }
                            else
                            {
                                model.Config.BlockDvn.Proto = MirevelProto.Norm;
                            }
                            // Only the ET.01 module (slot KPS1) carries Ethernet and phone-line
                            // settings.
                            if (slotExt == MirevelSlot.KPS1)
                            {
                                // 257 in the module group is a bit mask, parsed as unsigned.
                                if (!GetXmlVarString(nodeExt, "257", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    var val = strValue.ToUInt32Ex();
                                    // Bit 0 enables Ethernet and bit 1 the phone line.
                                    model.Config.BlockEth.Flag = (val & 1) != 0 ? (byte)1 : (byte)0;
                                    model.Config.BlockTelecom.Flag = (val & 2) != 0 ? (byte)1 : (byte)0;
                                }
                                // Ethernet endpoints use the same P.0/P.1/P.2 format as the MI
                                // endpoints in the SPI group.
                                if (!GetXmlVarStringBetween(nodeExt, "5378", ref strValue, ref strMirevelError, "P.0=", ";", true))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Points[0].Ip.Text = strValue;
                                }
                                if (!GetXmlVarStringBetween(nodeExt, "5378", ref strValue, ref strMirevelError, "P.1=", ";", true))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Points[0].Port = strValue.ToUInt16Ex();
                                }
                                if (!GetXmlVarStringBetween(nodeExt, "5378", ref strValue, ref strMirevelError, "P.2=", ";", true))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    // Same range-width computation as for the MI endpoints.
                                    model.Config.BlockEth.Points[0].Delta = (byte)(strValue.ToUInt16Ex() - model.Config.BlockEth.Points[0].Port);
                                }
                                // 5379 gives the second Ethernet endpoint in the same three-field
                                // form as 5378.
                                if (!GetXmlVarStringBetween(nodeExt, "5379", ref strValue, ref strMirevelError, "P.0=", ";", true))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Points[1].Ip.Text = strValue;
                                }
                                if (!GetXmlVarStringBetween(nodeExt, "5379", ref strValue, ref strMirevelError, "P.1=", ";", true))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Points[1].Port = strValue.ToUInt16Ex();
                                }
                                if (!GetXmlVarStringBetween(nodeExt, "5379", ref strValue, ref strMirevelError, "P.2=", ";", true))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Points[1].Delta = (byte)(strValue.ToUInt16Ex() - model.Config.BlockEth.Points[1].Port);
                                }
                                // 5633, 5634 and 5635 give the local address, mask and gateway as
                                // raw text.
                                if (!GetXmlVarString(nodeExt, "5633", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    // Stored without parsing, so any format check is left to the
                                    // model.
                                    model.Config.BlockEth.Adaptor.Local.Text = strValue;
                                }
                                if (!GetXmlVarString(nodeExt, "5634", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Adaptor.Mask.Text = strValue;
                                }
                                if (!GetXmlVarString(nodeExt, "5635", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockEth.Adaptor.Gateway.Text = strValue;
                                }
                                if (!GetXmlVarString(nodeExt, "5889", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    // An empty time keeps the model default.
                                    if (strValue != "")
                                        model.Config.BlockEth.Time = strValue.ToUInt16Ex();
                                }
                                // 6146 is the line protocol. Only "1" and "2" are accepted.
                                if (!GetXmlVarString(nodeExt, "6146", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    // The line protocol must be 1 (TCP) or 2 (tone); other values
                                    // reject the device.
                                    if (strValue == "1")
                                        model.Config.BlockTelecom.Proto = MirevelProto.Tcp;
                                    else if (strValue == "2")
                                        model.Config.BlockTelecom.Proto = MirevelProto.Tone;
                                    else
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка параметра: ЛИНИЯ ГТС; Общие настройки; Протокол");
                                        break;
                                    }

                                }
                                // The object identifier is parsed as uint.
                                if (!GetXmlVarString(nodeExt, "6145", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    // No range check beyond the uint conversion.
                                    model.Config.BlockTelecom.ObjectId = strValue.ToUInt32Ex();
                                }
                                // 6147 is the DTMF duration. For example, "70" is kept, "1"
                                // becomes 50, and "60" fails.
                                if (!GetXmlVarString(nodeExt, "6147", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                ushort dtmftime = strValue.ToUInt16Ex();
                                // A stored 1 is accepted as 50 ms. After that, only 50, 70 and 100
                                // are valid.
                                if (dtmftime == 1)
                                    dtmftime = 50;
                                if (dtmftime != 50
                                    && dtmftime != 70
                                    && dtmftime != 100)
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, "Ошибка параметра: ЛИНИЯ ГТС; Общие настройки; Длительность DTMF сигнала (мс)");
                                    break;
                                }
                                model.Config.BlockTelecom.DtmfTime = dtmftime;

                                // Unlike 6401 in the SPI group, here 6401 is required, and a
                                // missing var fails the device. 6401 and 6402 fill the two line
                                // phones.
                                if (!GetXmlVarString(nodeExt, "6401", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockTelecom.Phones[0] = strValue;
                                }
                                if (!GetXmlVarString(nodeExt, "6402", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                else
                                {
                                    model.Config.BlockTelecom.Phones[1] = strValue;
                                }
                            }
                            // The ST.01 module carries the same Strelec partition lists as the T42
                            // SPI group, under the same parameter numbers.
                            if (slotExt == MirevelSlot.KSTND)
                            {
                                // For a T42 that also has an ST.01 module, these lists are applied
                                // after the SPI lists, so every entry that is not "-1" here
                                // overwrites the earlier value.
                                if (!GetXmlVarString(nodeExt, "5634", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                if (strValue != "")
                                {
                                    string[] strelecGlobal = strValue.Split(',');
                                    if (strelecGlobal.Length != 16)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров глобальных разделов конфигурации 'Стрелец'");
                                        break;
                                    }
                                    for (int i = 0; i < 16; i++)
                                    {
                                        if (strelecGlobal[i] != "-1")
                                            MirevelDeviceModel.SetStrelecRazdelGlobal(model, i, strelecGlobal[i]);
                                    }
                                }
                                // The local list is read the same way, with exactly 256 entries
                                // required when the value is not empty.
                                if (!GetXmlVarString(nodeExt, "5633", ref strValue, ref strMirevelError))
                                {
                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                    break;
                                }
                                if (strValue != "")
                                {
                                    string[] strelecLocal = strValue.Split(',');
                                    if (strelecLocal.Length != 256)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров локальных разделов конфигурации 'Стрелец'");
                                        break;
                                    }
                                    for (int globalIndex = 0; globalIndex < 16; globalIndex++)
                                    {
                                        for (int localIndex = 0; localIndex < 16; localIndex++)
                                        {
                                            if (strelecLocal[16 * globalIndex + localIndex] != "-1")
                                                MirevelDeviceModel.SetStrelecRazdelLocal(model, globalIndex, localIndex, strelecLocal[16 * globalIndex + localIndex]);
                                        }
                                    }
                                }
                            }
                        }
                        // The control group is optional; an empty value leaves the relays
                        // unchanged.
                        if (nodeBusControl != null)
                        { 
                            // 257 of the control group holds the relay steps.
                            if (!GetXmlVarString(nodeBusControl, "257", ref strValue, ref strMirevelError))
                            {
                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                break;
                            }
                            else
                            {
                                // An empty value leaves every relay at its default and is not an
                                // error.
                                if (strValue != "")
                                { 
                                    // Example: "1,0,2;4,1,3" splits into two steps, which fill
                                    // Relays[0] and Relays[1].
                                    string[] relaysteps = strValue.Split(';');
                                    // 1 to 32 relay steps separated by ';', each
                                    // "address,local,global". Step i fills Relays[i] in order.
                                    if (relaysteps.Length < 1 || relaysteps.Length > 32)
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров группы управления"
                                            );
                                        break;
                                    }
                                    // Relays beyond the number of steps keep their defaults.
                                    for (int i = 0; i < relaysteps.Length; i++)
                                    {
                                        // A trailing ';' gives an empty last step, which has one
                                        // field and is rejected below.
                                        string[] retrec = relaysteps[i].Split(',');
                                        if (retrec.Length != 3)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров реле группы управления");
                                            break;
                                        }
                                        // Example: the step "3,1,2" sets address 3, local 1 and
                                        // global 2 on this relay.
                                        model.Config.BlockRelays.Relays[i].Adr = retrec[0].ToIntEx();
                                        model.Config.BlockRelays.Relays[i].Local = retrec[1].ToIntEx();
                                        model.Config.BlockRelays.Relays[i].Global = retrec[2].ToIntEx();
                                    }
                                    // A malformed step breaks only out of the step loop, so the
                                    // flag is checked here.
                                    if (_isImportInterruptedByError)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Partitions are built in ascending order, so partition 0, the device
                        // itself, is filled before any AddRazdel call adds another partition.
                        for (int raz = 0; raz < 16; raz++)
                        {
                            if (nodeRazdelPar[raz] != null)
                            {

                                // The scan stores the node and its type string together, so this
                                // inner test holds for every partition that has a PAR group.
                                if (nodeRazdelParTyp[raz] != null)
                                {
                                    // typRemote is the type the partition must have. modelRemote
                                    // is the model its parameters are written to.
                                    MirevelDeviceTyp typRemote = MirevelDeviceTyp.IsNull;
                                    MirevelDeviceModel modelRemote = null;
                                    // Partition 0 is the device itself, so its declared type must
                                    // equal the import type chosen in the tree.
                                    if (raz == 0)
                                    {
                                        // Only the M8.03, M4.03 and T4.02 partition names are
                                        // accepted for the device's own partition.
                                        if (nodeRazdelParTyp[raz] == "PAR.Miraj.M8.03")
                                            typRemote = MirevelDeviceTyp.M83;
                                        else if (nodeRazdelParTyp[raz] == "PAR.Miraj.M4.03")
                                            typRemote = MirevelDeviceTyp.M43;
                                        else if (nodeRazdelParTyp[raz] == "PAR.Miraj.T4.02")
                                            typRemote = MirevelDeviceTyp.T42;
                                        else
                                        {
                                            // A break here leaves the partition loop. The
                                            // unconditional break after that loop then ends the
                                            // build block with the flag still set, so the device
                                            // is not added.
                                            RaiseError(strDevName + ", S/N " + strSerial, "Неподдерживаемый тип собственного раздела");
                                            break;
                                        }
                                        // Example: a device listed under T42 whose own partition
                                        // is PAR.Miraj.M8.03 fails here.
                                        if (typRemote != importType.Typ)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка типа собственного раздела");
                                            break;
                                        }
                                        // Partition 0 is configured directly on the device model.
                                        // No separate partition model is created.
                                        modelRemote = model;
                                    }
                                    else
                                    {
                                        // Partitions other than 0 are accepted only as SKP.08.02
                                        // interface devices.
                                        if (nodeRazdelParTyp[raz] == "PAR.SKP.08.02")
                                            typRemote = MirevelDeviceTyp.IP;
                                        else
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Неподдерживаемый тип раздела интерфейсного устройства");
                                            break;
                                        }
                                        // The partition is created at its master panel's address,
                                        // which was recorded in the scan.
                                        modelRemote = model.AddRazdel(typRemote, raz, nodeSubPkpAdr[raz]);
                                        if (modelRemote == null)
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка добавления раздела " + MirevelDevices.GetDesc(typRemote) + " номер " + raz.ToString() + ", адрес " + nodeSubPkpAdr[raz].ToString());
                                            break;
                                        }
                                    }
                                    // The partition name always comes from the PAR group, for
                                    // every type.
                                    if (!GetXmlVarString(nodeRazdelPar[raz], "Name", ref strValue, ref strMirevelError))
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                        break;
                                    }
                                    else
                                    {
                                        // Names are kept on the device's tree structure by
                                        // partition index, partition 0 included.
                                        model.TreeStructure.ObjNameRazdel[raz] = strValue;
                                    }

                                    // Parameter numbers shift between the two block layouts. Where
                                    // a BlockRcd version reads n, the BlockRcdMars version reads n
                                    // - 1 (260/259, 261/260, 264/263 here, and 263/262 and 262/261
                                    // below). The T42 skips several of them.
                                    if (modelRemote.Typ != MirevelDeviceTyp.T42)
                                    {
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "257", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        else
                                        {
                                            // A type may have either block layout, so both are
                                            // written where present.
                                            if(modelRemote.Config.BlockRcd != null)
                                                modelRemote.Config.BlockRcd.TryCount = strValue.ToByteEx();
                                            if(modelRemote.Config.BlockRcdMars != null)
                                                modelRemote.Config.BlockRcdMars.TryCount = strValue.ToByteEx();
                                        }
                                    }
                                    // 258 is read for every partition, T42 included. It feeds
                                    // TimeOn in whichever block layout the type has.
                                    if (!GetXmlVarString(nodeRazdelPar[raz], "258", ref strValue, ref strMirevelError))
                                    {
                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                        break;
                                    }
                                    else
                                    {
                                        if (modelRemote.Config.BlockRcd != null)
                                            modelRemote.Config.BlockRcd.TimeOn = strValue.ToUInt16Ex();
                                        // The Mars layout takes TimeOn as a byte and the other
                                        // layout as a ushort.
                                        if (modelRemote.Config.BlockRcdMars != null)
                                            modelRemote.Config.BlockRcdMars.TimeOn = strValue.ToByteEx();
                                    }
                                    if (modelRemote.Typ != MirevelDeviceTyp.T42)
                                    {
                                        // FirstShl comes from 260 with BlockRcd and from 259 with
                                        // BlockRcdMars, set only for the text "1".
                                        if (modelRemote.Config.BlockRcd != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "260", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            modelRemote.Config.BlockRcd.FirstShl = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                        else if (modelRemote.Config.BlockRcdMars != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "259", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            modelRemote.Config.BlockRcdMars.FirstShl = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                    }
                                    // Ident is read for T42 partitions too. Only the FirstShl and
                                    // Siren reads skip the T42.
                                    if (modelRemote.Config.BlockRcd != null)
                                    {
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "261", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        // A code not in this list leaves the default ID; only 1,
                                        // 5, 3 and 7 are recognised.
                                        IdentTyp ident = IdentTyp.ID;
                                        if (strValue == "1")
                                            ident = IdentTyp.ID;
                                        else if (strValue == "5")
                                            ident = IdentTyp.IV;
                                        else if (strValue == "3")
                                            ident = IdentTyp.ISP;
                                        else if (strValue == "7")
                                            ident = IdentTyp.ISPS;
                                        // Example: "5" sets IV, while "2" or an empty value leaves
                                        // ID.
                                        modelRemote.Config.BlockRcd.Ident = ident;
                                    }
                                    else if (modelRemote.Config.BlockRcdMars != null)
                                    {
                                        // In the Mars layout the ident code sits one parameter
                                        // lower, in 260.
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "260", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        // Here only "1" means IV; anything else is ID.
                                        IdentTyp ident = IdentTyp.ID;
                                        // The Mars layout knows only two ident values.
                                        if (strValue == "1")
                                            ident = IdentTyp.IV;
                                        modelRemote.Config.BlockRcdMars.Ident = ident;
                                    }
                                    // Checkback is read only with BlockRcd. A partition that has
                                    // only BlockRcdMars gets no checkback value from the file.
                                    if (modelRemote.Typ == MirevelDeviceTyp.T42)
                                    {
                                        if (modelRemote.Config.BlockRcd != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "263", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            // For the T42, checkback comes from 263; other
                                            // BlockRcd types read 264 below.
                                            modelRemote.Config.BlockRcd.Checkback = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                    }
                                    else if (modelRemote.Config.BlockRcd != null)
                                    {
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "264", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        modelRemote.Config.BlockRcd.Checkback = strValue == "1" ? (byte)1 : (byte)0;
                                    }
                                    // Siren is skipped for the T42. It comes from 265 with
                                    // BlockRcd and from 264 with BlockRcdMars.
                                    if (modelRemote.Typ != MirevelDeviceTyp.T42)
                                    {
                                        if (modelRemote.Config.BlockRcd != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "265", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            modelRemote.Config.BlockRcd.Siren = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                        else if (modelRemote.Config.BlockRcdMars != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "264", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            modelRemote.Config.BlockRcdMars.Siren = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                    }
                                    // The RS485 flag exists only for IP, IP02 and M83 partitions.
                                    if (modelRemote.Typ == MirevelDeviceTyp.IP || modelRemote.Typ == MirevelDeviceTyp.IP02 || modelRemote.Typ == MirevelDeviceTyp.M83)
                                    {
                                        // 263 with BlockRcd, 262 with BlockRcdMars. Only "1" sets
                                        // the flag.
                                        if (modelRemote.Config.BlockRcd != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "263", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            else
                                            {
                                                modelRemote.Config.BlockRcd.FlagRS485 = strValue == "1" ? (byte)1 : (byte)0;
                                            }
                                        }
                                        else if (modelRemote.Config.BlockRcdMars != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "262", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            modelRemote.Config.BlockRcdMars.FlagRS485 = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                    }
                                    // The service code is read only for non-T42 partitions with
                                    // BlockRcd.
                                    if (modelRemote.Typ != MirevelDeviceTyp.T42 
                                        && modelRemote.Config.BlockRcd != null)
                                    {
                                        // The service code is stored as text, an empty value
                                        // included.
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "266", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        else
                                        {
                                            modelRemote.Config.BlockRcd.ServiceCode = strValue;
                                        }
                                    }
                                    // The T42 keeps its ident-invert flag in 264, BlockRcd types
                                    // in 262 and BlockRcdMars types in 261.
                                    if (modelRemote.Typ == MirevelDeviceTyp.T42)
                                    {
                                        if (modelRemote.Config.BlockRcd != null)
                                        {
                                            if (!GetXmlVarString(nodeRazdelPar[raz], "264", ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            else
                                            {
                                                modelRemote.Config.BlockRcd.IdentInvert = strValue == "1" ? (byte)1 : (byte)0;
                                            }
                                        }
                                    }
                                    else if (modelRemote.Config.BlockRcd != null)
                                    {
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "262", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        else
                                        {
                                            modelRemote.Config.BlockRcd.IdentInvert = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                    }
                                    else if (modelRemote.Config.BlockRcdMars != null)
                                    {
                                        if (!GetXmlVarString(nodeRazdelPar[raz], "261", ref strValue, ref strMirevelError))
                                        {
                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                            break;
                                        }
                                        else
                                        {
                                            modelRemote.Config.BlockRcdMars.IdentInvert = strValue == "1" ? (byte)1 : (byte)0;
                                        }
                                    }
                                    // Keys are read only for types other than T42. The key count
                                    // depends on the partition model's type.
                                    if (modelRemote.Typ != MirevelDeviceTyp.T42)
                                    {
                                        // Key parameters are numbered from 513, one per key: key 0
                                        // is 513, key 3 is 516. Each value is "key;owner". Values
                                        // that do not have exactly two fields are skipped
                                        // silently.
                                        for (int i = 0; i < MirevelDeviceModelConst.GetKeysCount(modelRemote.Typ); i++)
                                        {
                                            // Reset on every pass. The parameter number is 513 +
                                            // i.
                                            int keysTag = 513;
                                            // A missing key parameter breaks only the key loop.
                                            // The flag check after the loop ends the partition
                                            // loop.
                                            if (!GetXmlVarString(nodeRazdelPar[raz], (keysTag + i).ToString(), ref strValue, ref strMirevelError))
                                            {
                                                RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                break;
                                            }
                                            else
                                            {
                                                // Example: "0123456789ABCDEF;Guard" gives two
                                                // fields, the key text and the owner.
                                                string[] valarr = strValue.Split(';');
                                                // A value without exactly one ';' is skipped, and
                                                // the key keeps its default.
                                                if (valarr.Length == 2)
                                                {
                                                    string keyText = valarr[0];
                                                    if (keyText.Length == 0)
                                                        keyText = "0000000000000000";
                                                    // The key text must be exactly 16 characters after
                                                    // the empty-case substitution. A wrong length is
                                                    // reported with the 1-based key number.
                                                    if (keyText.Length != 16)
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка длины ключа " + (i + 1).ToString()
                                                            );
                                                        break;
                                                    }
                                                    // The key is written to whichever key block the type
                                                    // has, and to both if both exist.
                                                    if (modelRemote.Config.BlockKeys != null)
                                                        modelRemote.Config.BlockKeys.Keys[i].Buffer = DallasRomId.TextToKey(keyText);
                                                    if (modelRemote.Config.BlockKeysMars != null)
                                                        modelRemote.Config.BlockKeysMars.Keys[i].Buffer = DallasRomId.TextToKey(keyText);
                                                    // An empty owner field leaves the existing owner
                                                    // unchanged.
                                                    if (valarr[1] != "")
                                                        modelRemote.KeyOwners[i] = valarr[1];
                                                }
                                            }
                                        }
                                        // Stops the device block when a key error broke out of the
                                        // loop above.
                                        if (_isImportInterruptedByError)
                                        {
                                            break;
                                        }
                                    }
                                    // Walks addresses 0 to 16 of this partition, with the same
                                    // flat index as in the scan.
                                    for (int subRaz = 0; subRaz < 17; subRaz++)
                                    {
                                        // Example: partition 1, address 4 gives 1 * 17 + 4 = 21.
                                        int indexRazSub = raz * 17 + subRaz;
                                        // Empty addresses are skipped, so partitions may have gaps
                                        // between panels.
                                        if (nodeSubPkp[indexRazSub] != null)
                                        { 
                                            // The type string is stored together with the node in
                                            // the scan, so this test holds for every stored panel.
                                            if (nodeTypSubPkp[indexRazSub] != null)
                                            {// пкп

                                                // typSub is the type declared by the file, and
                                                // modelSub is the model that receives this panel's
                                                // settings.
                                                MirevelDeviceTyp typSub = MirevelDeviceTyp.IsNull;
                                                MirevelDeviceModel modelSub = null;
                                                // Panel type strings map one to one onto device
                                                // types; unknown types reject the device.
                                                if (nodeTypSubPkp[indexRazSub] == "PKP.Miraj.M8.03")
                                                    typSub = MirevelDeviceTyp.M83;
                                                else if (nodeTypSubPkp[indexRazSub] == "PKP.Miraj.M4.03")
                                                    typSub = MirevelDeviceTyp.M43;
                                                else if (nodeTypSubPkp[indexRazSub] == "PKP.Miraj.T4.02")
                                                    typSub = MirevelDeviceTyp.T42;
                                                else if (nodeTypSubPkp[indexRazSub] == "PKP.SKP.08.02")
                                                    typSub = MirevelDeviceTyp.IP;
                                                else
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, "Неподдерживаемый тип ПКП");
                                                    break;
                                                }
                                                // The master panel is the partition model itself:
                                                // the device for partition 0, or the result of
                                                // AddRazdel for the others. Every other panel is
                                                // added as a separate RCD at its own address.
                                                if (nodeSubPkp[indexRazSub] == nodeMasterPkp[raz])
                                                {
                                                    // Master panels are not added again. Their settings
                                                    // go onto the partition model, the device itself for
                                                    // partition 0.
                                                    modelSub = modelRemote;
                                                }
                                                else
                                                {
                                                    // Non-master panels are added at their partition and
                                                    // address. A null result counts as an add error.
                                                    modelSub = model.AddRcd(typSub, raz, subRaz, false);
                                                    if (modelSub == null)
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка добавления ПКП " + MirevelDevices.GetDesc(typSub) + " в разделе " + raz.ToString() + ", адрес " + subRaz.ToString());
                                                        break;
                                                    }
                                                }
                                                // The model returned for the slot must have the type
                                                // declared in the file; this mainly catches a master
                                                // whose type differs from its partition.
                                                if (typSub != modelSub.Typ)
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, "Ошибка типа ПКП");
                                                    break;
                                                }
                                                // 258 is read before 257 and goes into ShleifsIndex
                                                // as a byte.
                                                if (!GetXmlVarString(nodeSubPkp[indexRazSub], "258", ref strValue, ref strMirevelError))
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                    break;
                                                }
                                                else
                                                {
                                                    // Parameter 258 holds the loop index and 257 the
                                                    // entry time.
                                                    modelSub.ShleifsIndex = strValue.ToByteEx();
                                                }
                                                // 257 becomes the loop entry time as a ushort.
                                                if (!GetXmlVarString(nodeSubPkp[indexRazSub], "257", ref strValue, ref strMirevelError))
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                    break;
                                                }
                                                else
                                                {
                                                    // The entry time is stored on the panel model, not
                                                    // on a single loop.
                                                    modelSub.ShleifsTimeEntry = strValue.ToUInt16Ex();
                                                }
                                                // The number of loops depends on the panel type
                                                // through GetShlsCount.
                                                for (int i = 0; i < MirevelDeviceModelConst.GetShlsCount(modelSub.Typ); i++)
                                                {
                                                    // Loop parameters are numbered from 259, one per
                                                    // loop (loop 0 is 259). An empty value leaves that
                                                    // loop unchanged. Otherwise the value must have five
                                                    // ';' fields.
                                                    if (!GetXmlVarString(nodeSubPkp[indexRazSub], (259 + i).ToString(), ref strValue, ref strMirevelError))
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                        break;
                                                    }
                                                    // An empty loop value leaves that loop at its
                                                    // defaults and does not stop the loop over the other
                                                    // loops.
                                                    if (strValue == "")
                                                        continue;
                                                    // Split on ';'. Only the first two fields are read
                                                    // below.
                                                    string[] valarr = strValue.Split(';');
                                                    if (valarr.Length != 5)
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров шлейфов");
                                                        break;
                                                    }
                                                    // A first field of "1" marks a fire loop, and its
                                                    // second field is the tactic code. A T42 cannot hold
                                                    // a fire loop, so its loop becomes ALWAYS_ON
                                                    // instead. Any other first field makes a guard loop
                                                    // whose second field is a bit set.
                                                    if (valarr[0] == "1")
                                                    {
                                                        if (modelSub.Typ != MirevelDeviceTyp.T42)
                                                        {
                                                            // Setting the type before the tactic means the loop
                                                            // is already FIRE when a bad tactic code breaks out.
                                                            modelSub.ShlCommonBlockGet(i).Typ = MirevelShlTyp.FIRE;
                                                            // Fire tactic codes 0 to 3 map to Request, Doubling,
                                                            // Omission and User.
                                                            if (valarr[1] == "0")
                                                                modelSub.ShlCommonBlockGet(i).Policy = MirevelShlPolicy.Request;
                                                            else if (valarr[1] == "1")
                                                                modelSub.ShlCommonBlockGet(i).Policy = MirevelShlPolicy.Doubling;
                                                            else if (valarr[1] == "2")
                                                                modelSub.ShlCommonBlockGet(i).Policy = MirevelShlPolicy.Omission;
                                                            else if (valarr[1] == "3")
                                                                modelSub.ShlCommonBlockGet(i).Policy = MirevelShlPolicy.User;
                                                            else
                                                            {
                                                                RaiseError(strDevName + ", S/N " + strSerial, "Ошибка тактики пожарного шлейфа " + (i + 1).ToString());
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            modelSub.ShlCommonBlockGet(i).Typ = MirevelShlTyp.ALWAYS_ON;
                                                        }
                                                    }
                                                    else
                                                    { 
                                                        // Any first field other than "1", "0" included,
                                                        // makes a guard loop.
                                                        modelSub.ShlCommonBlockGet(i).Typ = MirevelShlTyp.GUARD;

                                                        // Example: a flag of 6 sets Pause and Auto on any
                                                        // type, and a flag of 32 sets Quiet on types other
                                                        // than T42.
                                                        ushort flag = valarr[1].ToUInt16Ex();
                                                        if (modelSub.Typ != MirevelDeviceTyp.T42)
                                                        { 
                                                            modelSub.ShlCommonBlockGet(i).Quick = ((flag & 1) != 0);
                                                            modelSub.ShlCommonBlockGet(i).Pause = ((flag & 2) != 0);
                                                            modelSub.ShlCommonBlockGet(i).Auto = ((flag & 4) != 0);
                                                            modelSub.ShlCommonBlockGet(i).Always = ((flag & 8) != 0);
                                                            // + binds tighter than <<, so the mask is 1 << 5 =
                                                            // 32 (bit 5), not bit 4.
                                                            modelSub.ShlCommonBlockGet(i).Quiet = ((flag & (1 << 4 + 1)) != 0);
                                                        }
                                                        else
                                                        {
                                                            // The T42 branch does not touch bit 0, so Quick
                                                            // keeps its default there.
                                                            modelSub.ShlCommonBlockGet(i).Pause = ((flag & 2) != 0);
                                                            modelSub.ShlCommonBlockGet(i).Auto = ((flag & 4) != 0);
                                                            modelSub.ShlCommonBlockGet(i).Always = ((flag & 8) != 0);
                                                            // The T42 uses bit 4 (mask 16) for Invert, while the
                                                            // other types use bit 5 for Quiet.
                                                            modelSub.ShlCommonBlockGet(i).Invert = ((flag & (1 << 4)) != 0);
                                                        }
 
                                                    }

                                                }
                                                // Leaves the device block when a loop error broke
                                                // out of the loop above.
                                                if (_isImportInterruptedByError)
                                                {
                                                    break;
                                                }
                                                // Power control is read only for types that have a
                                                // power block; the T42 has no secondary input here.
                                                if (modelSub.Config.BlockPower != null)
                                                { 
                                                    if (!GetXmlVarString(nodeSubPkp[indexRazSub], "513", ref strValue, ref strMirevelError))
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                        break;
                                                    }
                                                    // Primary control comes from 513 and secondary from
                                                    // 514 except on the T42. Only "1" enables either.
                                                    modelSub.Config.BlockPower.Primary.Control = strValue == "1" ? true : false;
                                                    if (modelSub.Typ != MirevelDeviceTyp.T42)
                                                    {
                                                        if (!GetXmlVarString(nodeSubPkp[indexRazSub], "514", ref strValue, ref strMirevelError))
                                                        {
                                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                            break;
                                                        }
                                                        // Secondary control is stored only after its own
                                                        // successful read.
                                                        modelSub.Config.BlockPower.Secondary.Control = strValue == "1" ? true : false;
                                                    }
                                                }
                                                if (modelSub.Typ != MirevelDeviceTyp.T42)
                                                {
                                                    // Exactly three outputs are read, from parameters
                                                    // 1025..1027.
                                                    for (int i = 0; i < 3; i++)
                                                    {
                                                        // Outputs 0, 1 and 2 come from 1025, 1026 and 1027.
                                                        if (!GetXmlVarString(nodeSubPkp[indexRazSub], (1025 + i).ToString(), ref strValue, ref strMirevelError))
                                                        {
                                                            RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                            break;
                                                        }
                                                        // Example: "1;0;15;0" is control on, manual tactic,
                                                        // 15 s delay, no invert.
                                                        string[] valarr = strValue.Split(';');
                                                        // At least four fields: control, tactic, delay and
                                                        // invert.
                                                        if (valarr.Length < 4)
                                                        {
                                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров выходов");
                                                            break;
                                                        }
                                                        OutputTactic tactic;
                                                        // Output tactic codes are 0, 1, 2, 3 and 11. For
                                                        // example, "11" selects HandOneImpulse.
                                                        if (valarr[1] == "0")
                                                            tactic = OutputTactic.Hand;
                                                        else if (valarr[1] == "1")
                                                            tactic = OutputTactic.HandPower;
                                                        else if (valarr[1] == "2")
                                                            tactic = OutputTactic.Quick;
                                                        else if (valarr[1] == "3")
                                                            tactic = OutputTactic.Fast;
                                                        else if (valarr[1] == "11")
                                                            tactic = OutputTactic.HandOneImpulse;
                                                        else
                                                        {
                                                            RaiseError(strDevName + ", S/N " + strSerial, "Ошибка тактики выхода " + (i + 1).ToString());
                                                            break;
                                                        }
                                                        // The tactic is set before the delay is decided,
                                                        // because the delay rule below depends on it.
                                                        modelSub.OutCommonBlockGet(i).Tactic = tactic;
                                                        if (tactic == OutputTactic.Hand || tactic == OutputTactic.HandOneImpulse)
                                                        {
                                                            // Only manual tactics keep a delay, taken from the
                                                            // third field; every other tactic forces the delay
                                                            // to 0.
                                                            modelSub.OutCommonBlockGet(i).DelaySec = strValue.Split(';')[2].ToUInt32Ex();// задержка
                                                        }
                                                        else
                                                        {
                                                            // A non-manual tactic always gets a delay of 0,
                                                            // whatever the third field says.
                                                            modelSub.OutCommonBlockGet(i).DelaySec = 0;
                                                        }
                                                        // Control and invert are stored only for M43 and M83
                                                        // panels.
                                                        if (modelSub.Typ == MirevelDeviceTyp.M43 || modelSub.Typ == MirevelDeviceTyp.M83)
                                                        { 
                                                            // For M43 and M83 only. Field 0 gives control and
                                                            // field 3 gives invert, each set only by "1".
                                                            modelSub.OutCommonBlockGet(i).Control = valarr[0] == "1" ? (byte)1 : (byte)0;
                                                            modelSub.OutCommonBlockGet(i).Invert = valarr[3] == "1" ? (byte)1 : (byte)0;
                                                        }
                                                    }
                                                    // An output error breaks only out of the for loop,
                                                    // so the flag is checked here.
                                                    if (_isImportInterruptedByError)
                                                    {
                                                        break;
                                                    }
                                                }
                                                // The tamper flag applies only to types with either
                                                // tamper block.
                                                if (modelSub.Config.BlockTamper != null || modelSub.Config.BlockTamperMars != null)
                                                { 
                                                    // 769 gives the tamper flag, set only by "1". Types
                                                    // without a tamper block skip the read.
                                                    if (!GetXmlVarString(nodeSubPkp[indexRazSub], "769", ref strValue, ref strMirevelError))
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                        break;
                                                    }
                                                    modelSub.TamperFlag = strValue == "1" ? (byte)1 : (byte)0;
                                                }
                                                // 770 is read for every panel type, and a missing
                                                // var fails the device.
                                                if (!GetXmlVarString(nodeSubPkp[indexRazSub], "770", ref strValue, ref strMirevelError))
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                    break;
                                                }
                                                // Only "1" sets the pending flag. Any other text
                                                // clears it.
                                                modelSub.ShleifsFlagPending = strValue == "1" ? (byte)1 : (byte)0;
                                                // Panel relay settings exist only for types with
                                                // BlockRelaysPanel.
                                                if (modelSub.Config.BlockRelaysPanel != null)
                                                {
                                                    // 771 gives the panel relay tactic and 772 its
                                                    // invert flag.
                                                    if (!GetXmlVarString(nodeSubPkp[indexRazSub], "771", ref strValue, ref strMirevelError))
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                        break;
                                                    }
                                                    // 255 is a valid "undefined" tactic; any other
                                                    // unlisted code is an error.
                                                    if (strValue == "0")
                                                        modelSub.Config.BlockRelaysPanel.Tactic = PanelRelayTactic.AutoMonostable;
                                                    else if (strValue == "1")
                                                        modelSub.Config.BlockRelaysPanel.Tactic = PanelRelayTactic.AutoBistable;
                                                    else if (strValue == "2")
                                                        modelSub.Config.BlockRelaysPanel.Tactic = PanelRelayTactic.Hand;
                                                    else if (strValue == "255")
                                                        modelSub.Config.BlockRelaysPanel.Tactic = PanelRelayTactic.Undef;
                                                    else
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка тактики реле панели");
                                                        break;
                                                    }

                                                    // Read only after the tactic has been accepted.
                                                    if (!GetXmlVarString(nodeSubPkp[indexRazSub], "772", ref strValue, ref strMirevelError))
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                        break;
                                                    }
                                                    // Invert is true only for the exact text "1".
                                                    modelSub.Config.BlockRelaysPanel.Invert = strValue == "1";
                                                }
                                            }
                                        }
                                        
                                    }

                                    // An error inside the sub-panel loop left only that loop; this
                                    // leaves the partition loop as well.
                                    if (_isImportInterruptedByError)
                                    {
                                        break;
                                    }

                                    // SMKU modules are added only to partition 0, at addresses
                                    // 20..23.
                                    if (raz == 0)
                                    {
                                        // Addresses 20 to 23 are walked in order. Empty slots are
                                        // skipped.
                                        for (int i = 20; i <= 23; i++)
                                        {
                                            int indexSmku = i - 20;
                                            if (nodeSmku[indexSmku] != null)
                                            {
                                                // Every SMKU uses the same device type, whatever the
                                                // group's name said beyond PKP.SMKU.
                                                MirevelDeviceTyp typSubSmku = MirevelDeviceTyp.SMKU;
                                                MirevelDeviceModel modelSubSmku = null;
                                                // Each SMKU is added as an RCD in partition 0 at its
                                                // own address (20..23).
                                                modelSubSmku = model.AddRcd(typSubSmku, raz, i, false);
                                                if (modelSubSmku == null)
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, "Ошибка добавления ПКП " + MirevelDevices.GetDesc(typSubSmku) + " в разделе " + raz.ToString() + ", адрес " + i.ToString());
                                                    break;
                                                }
                                                // 1281 holds the module's enable flag.
                                                if (!GetXmlVarString(nodeSmku[indexSmku], "1281", ref strValue, ref strMirevelError))
                                                {
                                                    RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                    break;
                                                }
                                                else
                                                {
                                                    // Only "1" enables the SMKU; any other value
                                                    // disables it.
                                                    modelSubSmku.Config.BlockSmku.GEnable = strValue == "1" ? true : false;
                                                }
                                                // Channels 0 to 3 come from 1282 to 1285.
                                                for (int j = 0; j < 4; j++)
                                                {
                                                    // A missing channel parameter breaks the channel
                                                    // loop. The flag check after it leaves the address
                                                    // loop.
                                                    if (!GetXmlVarString(nodeSmku[indexSmku], (1282 + j).ToString(), ref strValue, ref strMirevelError))
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, strMirevelError);
                                                        break;
                                                    }
                                                    string[] valarr = strValue.Split(';');
                                                    // Each channel value must have eight fields,
                                                    // although only the first seven are used.
                                                    if (valarr.Length != 8)
                                                    {
                                                        RaiseError(strDevName + ", S/N " + strSerial, "Ошибка декодирования параметров каналов");
                                                        break;
                                                    }
                                                    // A first field of "1" selects current mode;
                                                    // anything else selects digital.
                                                    modelSubSmku.Config.BlockSmku.Channels[j].Mode = valarr[0] == "1" ? MirevelChannelModeSmku.Current : MirevelChannelModeSmku.Digital;
                                                    modelSubSmku.Config.BlockSmku.Channels[j].Enable = valarr[1] == "1" ? true : false;
                                                    modelSubSmku.Config.BlockSmku.Channels[j].Event = valarr[2] == "1" ? true : false;
                                                    // Fields 3 to 6 are converted to float in the order
                                                    // FactorK, FactorB, High, Low.
                                                    modelSubSmku.Config.BlockSmku.Channels[j].FactorK = valarr[3].ToFloatEx();
                                                    modelSubSmku.Config.BlockSmku.Channels[j].FactorB = valarr[4].ToFloatEx();
                                                    modelSubSmku.Config.BlockSmku.Channels[j].High = valarr[5].ToFloatEx();
                                                    modelSubSmku.Config.BlockSmku.Channels[j].Low = valarr[6].ToFloatEx();
                                                }

                                                // Leaves the SMKU address loop after a channel error
                                                // so that no further module is added.
                                                if (_isImportInterruptedByError)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        // An SMKU error breaks out of the address loop, so this
                                        // check also ends the partition loop.
                                        if (_isImportInterruptedByError)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Ends the single pass of the block after a successful build.
                        break;
                    }
                    // The device is added only if every step above succeeded. A failed add is
                    // still counted as an error.
                    if (!_isImportInterruptedByError && modelExisting != null)
                    {
                        // A failed delete raises an error, which sets the flag and so skips the
                        // add below.
                        strError = RaiseEventImportDelete(modelExisting);
                        if (strError != "")
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strError);
                        }
                    }
                    if (!_isImportInterruptedByError)
                    {
                        // Reached only when the build and any delete succeeded. An add error is
                        // logged, but the loop continues with the next serial.
                        strError = RaiseEventImportAdd(model);
                        if (strError != "")
                        {
                            RaiseError(strDevName + ", S/N " + strSerial, strError);
                        }
                        else
                        {
                            // The OK line carries the device name and serial, with "OK" as its
                            // description.
                            RaiseInfo(strDevName + ", S/N " + strSerial, "OK");

                        }
                    }
                    // Same progress formula as the server import. It runs for failed devices too,
                    // so the bar still advances when a device is rejected.
                    RaiseEventImportProgress((counter * 99) / Config.ImportTotal);

                }
            }

            // The summary reports ImportTotal, the number selected in the tree, alongside the
            // error count.
            if (Config.ImportErr > 0)
                RaiseInfo(Application.Current.FindResource("importDone").ToString(), 
                    Config.ImportTotal.ToString() + " " + Application.Current.FindResource("importErrs").ToString() + ": " + Config.ImportErr.ToString());
            else
                RaiseInfo("Импорт завершён успешно", 
                    Config.ImportTotal.ToString() + " " + Application.Current.FindResource("importDev").ToString());
            
            // Sent only once after the summary line, as in the server import.
            RaiseEventImportProgress(100);
        }

        /// <summary>
        /// Reads the text of the child var whose name attribute equals varName. A missing var logs
        /// a warning, sets varError and returns false, leaving varValue unchanged. An empty value
        /// is a success.
        /// </summary>
        private bool GetXmlVarString(System.Xml.XmlNode node, string varName, ref string varValue, ref string varError)
        {
            // The var name is put between double quotes in the XPath. The names used in this file
            // are plain words or numbers, which fit that form.
            System.Xml.XmlNode varNode = node.SelectSingleNode("var[@name=\"" + varName + "\"]");
            if (varNode == null)
            {
                // Each missing parameter is also written to the program trace at warning level,
                // apart from the message the caller logs.
                Program.TraceMod(DebugLevel.Warning, "Import", "Импорт из devices.xml - не обнаружено параметра " + varName);
                varError = "Не обнаружено параметра " + varName;
                return false;
            }
            // InnerText is returned unchanged. Parsing and range checks are left to the caller.
            varValue = varNode.InnerText;
            return true;
        }

        /// <summary>
        /// Reads a var like GetXmlVarString and then extracts one field from it. If endTag follows
        /// startTag, the text between them is returned. If not, and endTagMayAbcent is true, the
        /// text after startTag is returned. For example, from "P.0=host;P.1=5000" with startTag
        /// "P.1=" no ';' follows, so "5000" is returned.
        /// </summary>
        private bool GetXmlVarStringBetween(System.Xml.XmlNode node, string varName, ref string varValue, ref string varError, string startTag, string endTag, bool endTagMayAbcent)
        {
            // A missing var fails with the error text already set by GetXmlVarString.
            if (!GetXmlVarString(node, varName, ref varValue, ref varError))
            {
                // Cleared so that callers never see a value from an earlier call after a failure.
                varValue = "";
                return false;
            }
            // indexBegin starts at 0 and is passed by reference to both helpers.
            int indexBegin = 0;
            // The search runs on the full var text, which varValue still holds at this point.
            string foundStr = varValue.GetBetween(startTag, endTag, ref indexBegin);
            // A null result means startTag followed by endTag was not found.
            if (foundStr == null)
            {
                if (endTagMayAbcent)
                {
                    foundStr = varValue.GetAfter(startTag, ref indexBegin);
                }
                if (foundStr == null)
                {
                    // A missing startTag gives an empty value and still reports success, so an
                    // absent field does not stop the import.
                    varValue = "";
                    return true;
                }
            }
            // Only the found field is returned, and the rest of the var text is discarded.
            varValue = foundStr;
            return true;
        }

        #endregion Import functions

        /// <summary>
        /// The cancel callback does nothing; the run continues until every device is processed.
        /// </summary>
        private void WindowProcessImportBreak(WindowProcess window)
        {
        }
        #endregion
        #endregion Import
    }
}
