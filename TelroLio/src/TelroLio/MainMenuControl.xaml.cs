/*
 * Builds the main menu in code: a File submenu, a Settings item and a Help submenu. Each command
 * item stores a MainMenuOperation in its Tag and shares one Click handler. That handler forwards
 * the operation to the delegate set through Init or Handler. The Help view item instead binds to
 * Program.HelpCommand. Headers come from application resources; the constructor applies them and
 * MainMenuRefreshLang can reapply them later. The public properties expose the items, for example
 * so outside code can toggle IsEnabled.
 */
using System.Windows;
using System.Windows.Controls;
using SolteRex;

namespace TelroLio
{
	/// <summary>
	/// Interaction logic for MainMenuControl.xaml
	/// </summary>
	public partial class MainMenuControl : Menu
	{
		/// <summary>
		/// Receives the clicked item's operation. It stays null until Init or the Handler setter
		/// runs.
		/// </summary>
		MainMenuHandler _handler;

		MenuItem _addNewItem;
		MenuItem _importItem;
		MenuItem _connectPcnItem;
		MenuItem _disconnectPcnItem;
		MenuItem _tasksRunItem;
		MenuItem _tasksStopItem;
		MenuItem _searchDevItem;
		MenuItem _searchKeyItem;
		
		MenuItem _fileItem;
		MenuItem _configItem;
		MenuItem _helpMainItem;
		MenuItem _helpItem;
		MenuItem _aboutItem;
		MenuItem _exitItem;
		
		public MainMenuHandler Handler
		{
			get { return _handler; }
			set { _handler = value; }
		}

		/// <summary>
		/// These setters, like the others, only swap the backing field. The item already placed in
		/// the menu stays there, while MainMenuRefreshLang would relabel the new object instead.
		/// </summary>
		public MenuItem AddNewItem
		{
			get { return _addNewItem; }
			set { _addNewItem = value; }
		}
		
		public MenuItem ImportItem
		{
			get { return _importItem; }
			set { _importItem = value; }
		}
		
		public MenuItem ConnectPcnItem
		{
			get { return _connectPcnItem; }
			set { _connectPcnItem = value; }
		}
						
		public MenuItem DisconnectPcnItem
		{
			get { return _disconnectPcnItem; }
			set { _disconnectPcnItem = value; }
		}
		
		public MenuItem TasksRunItem
		{
			get { return _tasksRunItem; }
			set { _tasksRunItem = value; }
		}
		
		public MenuItem TasksStopItem
		{
			get { return _tasksStopItem; }
			set { _tasksStopItem = value; }
		}
		
		public MenuItem SearchDevItem
		{
			get { return _searchDevItem; }
			set { _searchDevItem = value; }
		}

		public MenuItem SearchKeyItem
		{
			get { return _searchKeyItem; }
			set { _searchKeyItem = value; }
		}

		public MenuItem FileItem
		{
			get { return _fileItem; }
			set { _fileItem = value; }
		}
		
		public MenuItem ConfigItem
		{
			get { return _configItem; }
			set { _configItem = value; }
		}
				
		public MenuItem HelpMainItem
		{
			get {  return _helpMainItem; }
			set { _helpMainItem = value; }
		}
		
		public MenuItem HelpItem
		{
			get {  return _helpItem; }
			set { _helpItem = value; }
		}
		
		public MenuItem AboutItem
		{
			get {  return _aboutItem; }
			set { _aboutItem = value; }
		}

		public MenuItem ExitItem
		{
			get { return _exitItem; }
			set { _exitItem = value; }
		}

		public MainMenuControl()
		{
			// The XAML part is loaded first, so the items added below follow anything it declares.
			this.InitializeComponent();
			
			_fileItem = new MenuItem();
			_fileItem.Height = 24;
			
			_connectPcnItem = new MenuItem();
			_connectPcnItem.Tag = MainMenuOperation.ConnectPcn;
			_connectPcnItem.Click += item_Click;
			
			_addNewItem = new MenuItem();
			_addNewItem.Tag = MainMenuOperation.AddNew;
			_addNewItem.Click += item_Click;
			
			_importItem = new MenuItem();
			_importItem.Tag = MainMenuOperation.Import;
			_importItem.Click += item_Click;
			
			_disconnectPcnItem = new MenuItem();
			_disconnectPcnItem.Tag = MainMenuOperation.DisconnectPcn;
			_disconnectPcnItem.Click += item_Click; 
			// Disconnect and, below, Stop start disabled while Connect and Run start enabled. Only
			// outside code, through the properties, changes this.
			_disconnectPcnItem.IsEnabled = false;
							
			_tasksRunItem = new MenuItem();
			_tasksRunItem.Tag = MainMenuOperation.TasksRun;
			_tasksRunItem.Click += item_Click;
			
			_tasksStopItem = new MenuItem();
			_tasksStopItem.Tag = MainMenuOperation.TasksStop;
			_tasksStopItem.Click += item_Click; 
			_tasksStopItem.IsEnabled = false;
			
			_searchDevItem = new MenuItem();
			_searchDevItem.Tag = MainMenuOperation.SearchDev;
			_searchDevItem.Click += item_Click;
			// InputGestureText only displays the shortcut beside the header; it binds no key.
			_searchDevItem.InputGestureText = "Ctrl+F";
			
			_searchKeyItem = new MenuItem();
			_searchKeyItem.Tag = MainMenuOperation.SearchKey;
			_searchKeyItem.Click += item_Click;
			_searchKeyItem.InputGestureText = "Ctrl+K";
			
			_configItem = new MenuItem();
			_configItem.Tag = MainMenuOperation.Config;
			_configItem.Click += item_Click;
			
			_exitItem = new MenuItem();
			_exitItem.Tag = MainMenuOperation.Exit;
			_exitItem.Click += item_Click;
				
			// The Help parent and the File parent get no Tag and no Click handler. They only open
			// their submenus, so item_Click never has to cast their Tag.
			_helpMainItem = new MenuItem();
			
			_helpItem = new MenuItem();
			// This item uses a command rather than a Tag. Its enabled state follows the command's
			// CanExecute, and its clicks never reach item_Click.
			_helpItem.Command = Program.HelpCommand;
			
			_aboutItem = new MenuItem();
			_aboutItem.Tag = MainMenuOperation.About;
			_aboutItem.Click += item_Click;

			// The order of addition is the display order, with separators splitting the groups:
			// add, connect/disconnect, run/stop, search, import, exit.
			_fileItem.Items.Add(_addNewItem);
			_fileItem.Items.Add(new Separator());
			_fileItem.Items.Add(_connectPcnItem);
			_fileItem.Items.Add(_disconnectPcnItem);
			_fileItem.Items.Add(new Separator());
			_fileItem.Items.Add(_tasksRunItem);
			_fileItem.Items.Add(_tasksStopItem);
			_fileItem.Items.Add(new Separator());
			_fileItem.Items.Add(_searchDevItem);
			_fileItem.Items.Add(_searchKeyItem);
			_fileItem.Items.Add(new Separator());
			_fileItem.Items.Add(_importItem);
			_fileItem.Items.Add(new Separator());
			_fileItem.Items.Add(_exitItem);
			
			_helpMainItem.Items.Add(_helpItem);
			_helpMainItem.Items.Add(new Separator());
			_helpMainItem.Items.Add(_aboutItem);

			this.Items.Add(_fileItem);
			this.Items.Add(_configItem);
			this.Items.Add(_helpMainItem);
			
			// Until this runs, every header is empty.
			MainMenuRefreshLang();
		}
		
		public void Init(MainMenuHandler handler)
		{
			_handler = handler;
		}
		
		/// <summary>
		/// Call this again after the language resources change. Each key must exist, or
		/// FindResource throws and the headers after it keep their old text.
		/// </summary>
		public void MainMenuRefreshLang()
		{
			_fileItem.Header			= Application.Current.FindResource("menuFile").ToString();
			_connectPcnItem.Header		= Application.Current.FindResource("menuPcnConnect").ToString();
			_addNewItem.Header			= Application.Current.FindResource("menuDevAdd").ToString();
			_importItem.Header			= Application.Current.FindResource("menuDevImport").ToString();
			_disconnectPcnItem.Header	= Application.Current.FindResource("menuPcnDisconnect").ToString();
			_tasksRunItem.Header		= Application.Current.FindResource("menuTaskStart").ToString();
			_tasksStopItem.Header		= Application.Current.FindResource("menuTaskSuspend").ToString();
			_searchDevItem.Header		= Application.Current.FindResource("menuSearchObjByNumOrName").ToString();
			_searchKeyItem.Header		= Application.Current.FindResource("menuSearchKeyCode").ToString();
			_configItem.Header			= Application.Current.FindResource("menuSettings").ToString();
			_exitItem.Header			= Application.Current.FindResource("menuExit").ToString();
			_helpMainItem.Header		= Application.Current.FindResource("menuHelp").ToString();
			_helpItem.Header			= Application.Current.FindResource("menuHelpView").ToString();
			_aboutItem.Header			= Application.Current.FindResource("menuAbout").ToString();
		}
		
		void item_Click(object sender, RoutedEventArgs e)
		{
			// The cast holds because only items given a MainMenuOperation Tag are wired to this
			// handler. A click before Init throws, since the delegate is still null.
			MainMenuOperation operation = (MainMenuOperation)((MenuItem)sender).Tag;
			_handler(operation);
		}
	}
}
