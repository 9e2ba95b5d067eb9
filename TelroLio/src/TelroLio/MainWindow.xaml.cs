/*
 * Runs the main window and passes work between its parts: the main menu calls OnMainMenu, the
 * device tree reports selections that SetView hands to the tabs, and the tabs report tab changes
 * and tree-structure changes back. The device list comes from App.DeviceManager. The PCN server
 * manager and the USB virtual COM manager are created here, feed device online state into the list
 * and the tree through callbacks, and are shut down in Window_Closing. ShowConfig reads settings
 * from Program.Config and writes them back, and the help pane on the right shows the page of the
 * open tab while it is visible. A language change rebuilds the menu, every device node and the
 * current view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolteRex;

namespace TelroLio
{
    /// <summary>
    /// Главное окно: меню сверху, дерево приборов слева, вкладки выбранного объекта с заголовком,
    /// справка по открытой вкладке справа, строка состояния снизу.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The commands are static, so markup and other code can refer to them without a window
        /// instance.
        /// </summary>
        public static readonly RoutedCommand SearchKeyCommand = new RoutedCommand();
        public static readonly RoutedCommand WriteConfCommand = new RoutedCommand();
        public static readonly RoutedCommand ReadConfCommand = new RoutedCommand();
        public static readonly RoutedCommand LoadTemplateCommand = new RoutedCommand();

        /// <summary>
        /// _manager is shared with App, which saves it on exit; the PCN and USB managers belong to
        /// this window and are stopped when it closes.
        /// </summary>
        private MirevelDeviceManager _manager;
        private MirevelDeviceManagerPcn _managerPcn;
        private MirevelDeviceManagerUsbVirtCom _managerUsb;

        // Последний выбор в дереве - из нескольких узлов; прибор, узел и адрес выбора хранят вкладки
        // (PART_tabs): по ним вкладки строятся заново после смены языка.
        private bool _selIsMultiple;

        // Текст поиска остаётся до следующего открытия окна поиска.
        private string _searchDevText = "";
        private string _searchKeyText = "";

        public MainWindow()
        {
            // Окна, создаваемые при построении меню и вкладок, берут владельцем главное окно.
            Program.CurrentWindow = this;
            InitializeComponent();

            _manager = App.DeviceManager;
            // Each manager's callback finds the matching entry in _manager, the PCN one by serial
            // and the USB one through the connection it passes.
            _managerPcn = new MirevelDeviceManagerPcn();
            _managerPcn.Callback += OnPcnDeviceState;
            _managerUsb = new MirevelDeviceManagerUsbVirtCom();
            _managerUsb.Callback += OnUsbDeviceState;

            // The menu reports every choice through one callback, OnMainMenu.
            PART_mainMenu.Init(OnMainMenu);
            PART_deviceTree.OnDeviceTreeSelectionChanged += OnDeviceTreeSelectionChanged;
            PART_tabs.OnTabSelectionChanged += OnTabSelectionChanged;
            PART_tabs.OnUpdateTreeStructure += OnUpdateTreeStructure;
            // The handler rebuilds every text taken from the string dictionary when the language
            // changes.
            App.LanguageChanged += OnLanguageChanged;
            // Задания прибора отмечены или выполняются: итог заданий - в строке прибора в дереве.
            PART_tabs.PART_stiTasksControl.CallbackTasksChanged = OnTasksChanged;
            // Both the tasks tab and the runner report changed devices, and each report refreshes
            // that device's row in the tree.
            TasksRunner.TaskChanged += OnTasksChanged;
            // When the runner finishes, the Run and Stop menu items are reset; TasksStop in
            // OnMainMenu relies on this and does not update them itself.
            TasksRunner.Finished += (sender, e) => SetTasksMenuState();

            PART_textStatus.Text = Application.Current.FindResource("statusReady").ToString();
            // The saved help-pane setting is applied before any page is loaded, since
            // ShowCommentArea does nothing while the pane is collapsed.
            ApplyHelpAreaDisable();
            // Saved main-window preferences are restored here and written back in Window_Closing.
            Program.Config.PrefMain.Load(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Дерево строится, когда вкладки уже на месте: выбор, запомненный в приборе, сразу их показывает.
            PART_deviceTree.Init(_manager, _managerPcn);
            // Loads the help page for the tab opened by the tree's first selection.
            ShowCommentArea(false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is never cancelled here. Preferences are saved first, then task running
            // stops and both connection managers shut down before the window goes away.
            Program.Config.PrefMain.Save(this);
            TasksRunner.Stop();
            _managerPcn.Disconnect();
            _managerUsb.StopThread();
        }

        #region Главное меню

        private void OnMainMenu(MainMenuOperation operation)
        {
            switch (operation)
            {
                case MainMenuOperation.ConnectPcn:
                    ConnectPcn();
                    break;
                case MainMenuOperation.DisconnectPcn:
                    _managerPcn.Disconnect();
                    SetPcnMenuState();
                    break;
                case MainMenuOperation.Exit:
                    Close();
                    break;
                case MainMenuOperation.Config:
                    ShowConfig();
                    break;
                case MainMenuOperation.About:
                    WindowHistory history = new WindowHistory();
                    history.Title = Application.Current.FindResource("menuAbout").ToString();
                    history.ShowDialog();
                    break;
                case MainMenuOperation.AddNew:
                    PART_deviceTree.ItemNew_Executed();
                    break;
                case MainMenuOperation.Import:
                    ShowImport();
                    break;
                case MainMenuOperation.SearchDev:
                    SearchDev();
                    break;
                case MainMenuOperation.SearchKey:
                    SearchKey();
                    break;
                case MainMenuOperation.TasksRun:
                    // Runs over every device in the list, and the menu switches to the running
                    // state right after the start.
                    TasksRunner.Start(_manager.Models);
                    SetTasksMenuState();
                    break;
                case MainMenuOperation.TasksStop:
                    // The menu items are not changed here; the runner's Finished event resets
                    // them.
                    TasksRunner.Stop();
                    break;
            }
        }

        /// <summary>
        /// Подключения к серверу ПЦН хранятся в настройках; пароль окно не хранит.
        /// </summary>
        private void ConnectPcn()
        {
            WindowConnectServer wcs = new WindowConnectServer();
            wcs.PcnConnectColl = Program.Config.PcnConnect;
            // A stored index past the end of the list falls back to 0. For example, PcnConnectSel
            // 3 with two saved connections selects the first.
            wcs.PcnConnectSel = Program.Config.PcnConnectSel < Program.Config.PcnConnect.Count ? Program.Config.PcnConnectSel : 0;
            if (wcs.ShowDialog() != true) return;

            // The choice is kept even if the connection then fails, and the menu state is
            // refreshed either way.
            Program.Config.PcnConnectSel = wcs.PcnConnectSel;
            if (!_managerPcn.Connect(wcs.PcnConnectColl[wcs.PcnConnectSel], wcs.Pass))
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("serverConnection").ToString() + ": " + _managerPcn.LastError.Message);
            }
            SetPcnMenuState();
        }

        private void SetPcnMenuState()
        {
            PART_mainMenu.ConnectPcnItem.IsEnabled = !_managerPcn.IsConnected;
            PART_mainMenu.DisconnectPcnItem.IsEnabled = _managerPcn.IsConnected;
        }

        private void SetTasksMenuState()
        {
            PART_mainMenu.TasksRunItem.IsEnabled = !TasksRunner.IsRun;
            PART_mainMenu.TasksStopItem.IsEnabled = TasksRunner.IsRun;
        }

        private void OnTasksChanged(object data)
        {
            PART_deviceTree.RefreshAfterHeaderStatus((MirevelDeviceModel)data);
        }

        /// <summary>
        /// Состояние прибора на сервере ПЦН: прибор списка берёт общее соединение с сервером.
        /// </summary>
        private void OnPcnDeviceState(object sender, MirevelOnline online, object data, uint serial)
        {
            // States for serials that are not in the list are ignored.
            MirevelDeviceModel model = _manager.Search(serial);
            if (model == null) return;
            model.OnlinePcn = online;
            // data is cast with as, so anything that is not a device connection clears the
            // attached connection.
            model.AttachedConnectPcn = data as MirevelDeviceConnect;
            // Recomputes the PCN connection state of the list before the tree row is redrawn.
            _manager.UpdatePcnConnected();
            PART_deviceTree.RefreshOnlineStatus(model);
        }

        /// <summary>
        /// Прибор найден или потерян на виртуальном COM-порту USB (в потоке интерфейса): прибор списка берёт или отдаёт соединение.
        /// </summary>
        private void OnUsbDeviceState(object sender, bool isCreate, object data, UsbAuthType authMethod)
        {
            // UsbDeviceChanged returns the affected device, or null when no device in the list
            // matches; the tree is refreshed only in the first case.
            MirevelDeviceModel model = _manager.UsbDeviceChanged(isCreate, (MirevelDeviceConnect)data);
            if (model != null) PART_deviceTree.RefreshOnlineStatus(model);
        }

        /// <summary>
        /// Окно настроек получает значения из Program.Config и, по OK, возвращает их туда.
        /// Строки сетевых настроек модема (SimToolKit, PPPAuth...) окно не показывает.
        /// </summary>
        private void ShowConfig()
        {
            AppConfig cfg = Program.Config;
            string yes = Application.Current.FindResource("yes").ToString();
            string no = Application.Current.FindResource("no").ToString();
            string notLimited = Application.Current.FindResource("notLimited").ToString();

            WindowConfig wc = new WindowConfig(_manager.IsRunFromAdministrator, 0);
            wc.ConnectTypStr = cfg.ConnectTypStr;
            // -1 is shown as the localized "not limited" text and other counts as digits; for
            // example, 3 becomes "3".
            wc.DeviceIOAttempts = cfg.DeviceIOAttempts == -1 ? notLimited : cfg.DeviceIOAttempts.ToString();
            // SmartIO 1 is shown as yes and any other value as no; on OK, anything except the no
            // text maps back to 1.
            wc.SmartIO = cfg.SmartIO == 1 ? yes : no;
            wc.Rs232Port = cfg.Rs232Connect.Port;
            wc.Rs232BaudRate = cfg.Rs232Connect.Baudrate;
            wc.ModemPort = cfg.ModemConnect.Port;
            wc.ModemBaudRate = cfg.ModemConnect.Baudrate;
            wc.ModemInitString = cfg.ModemConnect.InitString;
            wc.TcpAddress = cfg.TcpConnect.Address;
            wc.TcpPort = cfg.TcpConnect.Port;
            wc.DrasarenAddress = cfg.DrasarenBaseAddress;
            wc.DrasarenCertif = cfg.DrasarenCert;
            wc.NewsEnable = cfg.NewsEnable;
            wc.HelpAreaDisable = cfg.HelpAreaDisable;
            wc.RssiGraphEnable = cfg.RssiGraphEnable;
            wc.HideKeys = cfg.HideKeys;
            wc.MonRefreshPeriod = cfg.MonRefreshPeriod;
            // Cancel leaves Program.Config untouched, and none of the code below runs.
            if (wc.ShowDialog() != true) return;

            cfg.ConnectTypStr = wc.ConnectTypStr;
            // "Без ограничений" - -1: так его понимают циклы попыток связи.
            cfg.DeviceIOAttempts = wc.DeviceIOAttempts == notLimited ? -1 : wc.DeviceIOAttempts.ToIntEx();
            cfg.SmartIO = wc.SmartIO == no ? 0 : 1;
            cfg.Rs232Connect.Port = wc.Rs232Port;
            cfg.Rs232Connect.Baudrate = wc.Rs232BaudRate;
            cfg.ModemConnect.Port = wc.ModemPort;
            cfg.ModemConnect.Baudrate = wc.ModemBaudRate;
            cfg.ModemConnect.InitString = wc.ModemInitString;
            cfg.TcpConnect.Address = wc.TcpAddress;
            cfg.TcpConnect.Port = wc.TcpPort;
            cfg.DrasarenBaseAddress = wc.DrasarenAddress;
            cfg.DrasarenCert = wc.DrasarenCertif;
            cfg.NewsEnable = wc.NewsEnable;
            cfg.HelpAreaDisable = wc.HelpAreaDisable;
            cfg.RssiGraphEnable = wc.RssiGraphEnable;
            cfg.HideKeys = wc.HideKeys;
            cfg.MonRefreshPeriod = wc.MonRefreshPeriod;
            // Called only after OK, once all values are back in cfg.
            wc.ChangeLanguageClick();

            // Канал связи и его параметры - во все приборы.
            _manager.UpdateConnectTyp();
            // Pushes the new PCN state into the device list after the connection type has been
            // updated.
            _manager.UpdatePcnConnected();
            // Visibility is applied before ShowCommentArea, which loads a page only when the pane
            // is visible.
            ApplyHelpAreaDisable();
            ShowCommentArea(false);

            // "Смотреть все" - новости для типа выбранного прибора.
            if (wc.NewsShowNow && _manager.Current != null)
            {
                // News settings are saved after the news window closes.
                MirevelNewsManager news = new MirevelNewsManager(ThisAppSupportedDevices.GetAlone());
                new WindowNews(news, _manager.Current.Typ).ShowDialog();
                news.SaveAll();
            }
        }

        /// <summary>
        /// Импорт приборов из файла старого конфигуратора или с сервера ПЦН: окно ищет, добавляет
        /// и удаляет приборы через список приборов программы и дерево.
        /// </summary>
        private void ShowImport()
        {
            WindowImportConfigs wic = new WindowImportConfigs();
            wic.ManagerPcn = _managerPcn;
            // Import progress is shown in the status bar, and the tabs' status text is put back
            // once the dialog closes.
            wic.OnImportProgress += percent => PART_textStatus.Text = Application.Current.FindResource("menuDevImport").ToString() + ": " + percent + "%";
            wic.OnImportSearch += serial => _manager.Search(serial);
            wic.OnImportAdd += model =>
            {
                MirevelDeviceModel added = _manager.Add(model, true, false);
                // Add returns null when the serial already exists, and the text returned here
                // reports that; an empty string means the device was added.
                if (added == null) return Application.Current.FindResource("importAlreadyExist").ToString();
                PART_deviceTree.AddDevice(added);
                return "";
            };
            wic.OnImportDelete += model =>
            {
                // The tree node is removed before the device leaves the list.
                PART_deviceTree.DeleteDevice(model);
                _manager.Delete(model.Serial);
                return "";
            };
            wic.ShowDialog();
            PART_textStatus.Text = PART_tabs.StrStatusBar;
        }

        private void SearchDev()
        {
            WindowSearchDevsInConf w = new WindowSearchDevsInConf(_manager);
            w.TxtSearch = _searchDevText;
            // The search text is kept whether or not the dialog was confirmed, and a device is
            // selected only when one was picked.
            if (w.ShowDialog() == true && w.SelectedDev != null)
            {
                // The picked entry is looked up again by serial, so the tree receives the device
                // object from the list.
                PART_deviceTree.SelectDevice(_manager.Search(w.SelectedDev.Sn));
            }
            _searchDevText = w.TxtSearch;
        }

        private void SearchKey()
        {
            WindowSearchKeysInConf w = new WindowSearchKeysInConf(_manager);
            w.TxtSearch = _searchKeyText;
            if (w.ShowDialog() == true && w.SelectedKey != null)
            {
                // Opens the keys tab of that device at the key's section and index.
                PART_deviceTree.SelectKeysTab(w.SelectedKey.Serial, w.SelectedKey.Razdel, w.SelectedKey.Index);
            }
            _searchKeyText = w.TxtSearch;
        }

        #endregion

        #region Клавиши

        /// <summary>
        /// Each command handler runs the same code as the matching menu item.
        /// </summary>
        private void ItemNew_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PART_deviceTree.ItemNew_Executed();
        }

        private void WriteConf_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PART_deviceTree.WriteConf_Executed();
        }

        private void ReadConf_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PART_deviceTree.ReadConf_Executed();
        }

        private void LoadTemplate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PART_deviceTree.LoadTemplate_Executed();
        }

        private void SearchDev_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SearchDev();
        }

        private void SearchKey_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SearchKey();
        }

        /// <summary>
        /// Program.HelpCommand (меню "Просмотр справки", F1): справка по открытой вкладке,
        /// и тогда, когда область справки скрыта в настройках.
        /// </summary>
        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows the pane even when the settings hide it, then loads the page of the open tab.
            // The pane stays shown until ApplyHelpAreaDisable runs again after settings are
            // confirmed.
            SetCommentAreaVisible(true);
            ShowCommentArea(false);
        }

        #endregion

        #region Дерево и вкладки

        private void OnDeviceTreeSelectionChanged(MirevelDeviceModel model, DeviceTreeItemTyp itemType, int adr, bool isMultipleSel)
        {
            // The flag is stored because OnLanguageChanged calls SetView again and reuses the last
            // multiple-selection state.
            _selIsMultiple = isMultipleSel;
            SetView(model, itemType, adr);
        }

        private void SetView(MirevelDeviceModel model, DeviceTreeItemTyp itemType, int adr)
        {
            bool isCommentAreaClear = false;
            // The tabs can set isCommentAreaClear through ref; the help page is then blanked after
            // OnTabSelectionChanged has loaded it.
            PART_tabs.SetView(model, itemType, adr, ref isCommentAreaClear, _selIsMultiple);
            // Вкладка, что была открыта и раньше, о выборе не сообщает: заголовок и справка - здесь.
            OnTabSelectionChanged();
            if (isCommentAreaClear) ShowCommentArea(true);
        }

        private void OnTabSelectionChanged()
        {
            // The header and status text come from the tabs, so they follow the open tab.
            PART_textHeader.Text = PART_tabs.StrWorkspacesHeader;
            PART_textStatus.Text = PART_tabs.StrStatusBar;
            ShowCommentArea(false);
        }

        /// <summary>
        /// Тактика выхода или раздел изменились: узел прибора в дереве строится заново.
        /// </summary>
        private void OnUpdateTreeStructure(MirevelDeviceModel model)
        {
            // A null model is ignored.
            if (model != null) PART_deviceTree.UpdateDeviceInTree(model);
        }

        /// <summary>
        /// Надписи меню, узлов дерева и вкладок берутся из словаря при построении: строятся заново.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            PART_mainMenu.MainMenuRefreshLang();
            // Every device node is rebuilt, not just the selected one, because all node texts come
            // from the dictionary.
            foreach (MirevelDeviceModel model in _manager.Models)
            {
                PART_deviceTree.UpdateDeviceInTree(model);
            }
            // Rebuilds the current view from the model, node type and address that the tabs kept.
            SetView(PART_tabs.Model, PART_tabs.ItemType, PART_tabs.Adr);
        }

        #endregion

        #region Справка

        /// <summary>
        /// Страница справки вкладки (из ресурсов программы: Html/ или Html.en-US/); isClear - пустая.
        /// </summary>
        private void ShowCommentArea(bool isClear)
        {
            // Nothing is loaded while the pane is collapsed, so callers must make it visible
            // first.
            if (PART_webHelp.Visibility != Visibility.Visible) return;
            if (isClear)
            {
                // A blank page replaces the previous one, so the old page does not stay shown.
                PART_webHelp.NavigateToString("<html></html>");
                return;
            }
            // The page is read from the application resources at the URI the tabs give for the
            // open tab.
            PART_webHelp.NavigateToStream(Application.GetResourceStream(PART_tabs.UriCommentArea).Stream);
        }

        private void ApplyHelpAreaDisable()
        {
            // The pane is shown unless HelpAreaDisable holds exactly the string compared here; any
            // other value, including an empty one, shows it.
            SetCommentAreaVisible(Program.Config.HelpAreaDisable != "Да");
        }

        private void SetCommentAreaVisible(bool isVisible)
        {
            Visibility v = isVisible ? Visibility.Visible : Visibility.Collapsed;
            PART_webHelp.Visibility = v;
            PART_splitterHelp.Visibility = v;
            // The column width is also set, to 260 or 0, so a hidden pane leaves no empty space.
            PART_columnHelp.Width = isVisible ? new GridLength(260) : new GridLength(0);
        }

        #endregion
    }
}
