/*
 * Dialog for choosing and editing server connection profiles. It lists PcnConnect entries by name
 * in a combo box and mirrors the entry at PcnConnectSel into the address, port, user and library
 * path fields. Before switching, adding or confirming, it writes the fields back into the current
 * entry through OnSaveCurrentValues. Then OnConnectListChanged rebuilds the combo items and
 * OnConnectSelChanged reloads the fields. The password is kept only in a private field and is
 * never written into an entry.
 */
using Microsoft.Win32;
using SolteRex;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace  SolteRex
{
	/// <summary>
	/// Окно подключения к серверу
	/// </summary>
	public partial class WindowConnectServer : Window
	{
		/// <summary>
		/// Expected to be filled before the window loads; Window_Loaded adds one placeholder entry
		/// when it is still empty.
		/// </summary>
		public ObservableCollection<PcnConnect> PcnConnectColl {get; set;}
		/// <summary>
		/// Index into PcnConnectColl of the entry whose values the text fields show.
		/// </summary>
		public int PcnConnectSel {get; set;}
		/// <summary>
		/// Addr through DllPath are set from the fields when OK is confirmed (DllPath also on
		/// browse), and Pass is set from the masked password.
		/// </summary>
		public string Addr {get; set;}
		public string Port {get; set;}
		public string User {get; set;}
		public string Pass {get; set;}
		public string DllPath {get; set;}
		public WindowConnectServer()
		{
			PcnConnectColl = new ObservableCollection<PcnConnect>();
			PcnConnectSel  = 0;
			Addr    = "";
			Port    = "";
			User    = "";
			Pass    = "";
			DllPath = "";
			InitializeComponent();
			Owner         = Program.CurrentWindow;
			ShowInTaskbar = false;
			Title = Application.Current.FindResource("serverConnection")?.ToString();
		}

		/// <summary>
		/// Set while PasswordBox_TextChanged rewrites the box, so the change event that its own
		/// rewrite raises is ignored.
		/// </summary>
		private bool   _isTextChangedInProgress = false;
		/// <summary>
		/// The real password; the box itself only shows bullets.
		/// </summary>
		private string _passEntered;

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (PcnConnectColl.Count == 0) {
				PcnConnectColl.Add(new PcnConnect());
				PcnConnectColl[0].Name = Application.Current.FindResource("newConnection")?.ToString();
				PcnConnectColl[0].Addr = "";
				PcnConnectColl[0].User = "";
				PcnConnectColl[0].Port = "";
				PcnConnectSel = 0;
			}
			// The list is built first so the combo selection exists before the fields are loaded
			// from the selected entry.
			OnConnectListChanged();
			OnConnectSelChanged();
			// An empty address means focus starts there; otherwise focus goes to the password.
			if (PART_textEditAddr.Text == "") {
				PART_textEditAddr.PART_textBox.Focus();
			}
			else {
				PART_textEditPass.Focus();
			}
		}

		private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
		{
			Addr    = PART_textEditAddr.Text;
			Port    = PART_textEditPort.Text;
			User    = PART_textEditUser.Text;
			Pass    = _passEntered;
			DllPath = PART_textEditDllPath.Text;
			OnSaveCurrentValues();
			DialogResult = true;
		}

		private void PART_comboBoxConnect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string editText = (sender as ComboBox).Text;
			string selText = "";
			if ((sender as ComboBox).SelectedItem != null) {
				selText = (sender as ComboBox).SelectedItem.ToString();
				// Switches only when the picked name differs from the combo text and that text is
				// not empty; entries are matched by Name, which the plus button keeps unique.
				if ((selText != editText) && (editText != "")) {
					int index = 0;
					foreach(PcnConnect pcnConnect in PcnConnectColl) {
						if (selText == pcnConnect.Name) {
							// Stores the edits into the old entry before PcnConnectSel moves away
							// from it.
							OnSaveCurrentValues();
							PcnConnectSel = index;
							OnConnectSelChanged();
							return;
						}
						index++;
					}
				}
			}
		}

		private void OnConnectSelChanged()
		{
			PART_textEditAddr.Text  = PcnConnectColl[PcnConnectSel].Addr;
			PART_textEditPort.Text  = PcnConnectColl[PcnConnectSel].Port;
			PART_textEditUser.Text  = PcnConnectColl[PcnConnectSel].User;
			PART_textEditDllPath.Text = PcnConnectColl[PcnConnectSel].DllPath;
			SetDllPathTooltip(PcnConnectColl[PcnConnectSel].DllPath);
			// Entry 0 cannot be removed, so the decrement in the minus handler never drops the
			// index below 0.
			PART_buttonMinus.IsEnabled = PcnConnectSel != 0;
		}

		private void OnConnectListChanged()
		{
			PART_comboBoxConnect.Items.Clear();
			foreach(PcnConnect pcnConnect in PcnConnectColl) {
				PART_comboBoxConnect.Items.Add(pcnConnect.Name);
			}
			PART_comboBoxConnect.SelectedIndex = PcnConnectSel;
		}

		private void OnSaveCurrentValues()
		{
			PcnConnectColl[PcnConnectSel].Addr = PART_textEditAddr.Text;
			PcnConnectColl[PcnConnectSel].Port = PART_textEditPort.Text;
			PcnConnectColl[PcnConnectSel].User = PART_textEditUser.Text;
			PcnConnectColl[PcnConnectSel].DllPath = PART_textEditDllPath.Text;
		}

		private void PART_buttonPlus_Click(object sender, RoutedEventArgs e)
		{
			WindowPromt windowPromt = new WindowPromt(Application.Current.FindResource("enterConnectionName").ToString(), false, false);
			windowPromt.Text = "";
			if (windowPromt.ShowDialog() == true) {
				string name = windowPromt.Text;
				if (name.Length == 0) {
					WindowMessageBox.ShowError(Application.Current.FindResource("nameNotAssignedAdditionCanceled").ToString());
					return;
				}
				// A name such as one of 200 characters is cut to its first 150 after a warning,
				// and the duplicate check below runs on the cut name.
				if (name.Length > 150) {
					WindowMessageBox.ShowWarning(Application.Current.FindResource("templateLenExceeds").ToString());
					name = name.Substring(0, 150);
				}
				foreach (PcnConnect pcnConnect in PcnConnectColl) {
					if (pcnConnect.Name == name) {
						WindowMessageBox.ShowError(Application.Current.FindResource("connectionWithSpecifiedNameAlreadyExistsTheAdditionIsCanceled").ToString());
						return;
					}
				}
				PcnConnectColl.Add(new PcnConnect());
				PcnConnectSel = PcnConnectColl.Count - 1;
				PcnConnectColl[PcnConnectSel].Name = name;
				// The new entry starts with whatever the fields show at this moment.
				OnSaveCurrentValues();
				OnConnectListChanged();
				OnConnectSelChanged();
			}
		}

		private void PART_buttonMinus_Click(object sender, RoutedEventArgs e)
		{
			if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("deleteConnection")?.ToString() + " '" + PcnConnectColl[PcnConnectSel].Name + "'?") == MessageBoxResult.Yes) {
				PcnConnectColl.Remove(PcnConnectColl[PcnConnectSel]);
				// Selection moves to the preceding entry; for example, deleting entry 2 leaves
				// entry 1 selected.
				PcnConnectSel--;
				OnConnectListChanged();
				OnConnectSelChanged();
			}
		}

		private void Control_KeyUp(object sender, KeyEventArgs e)
		{
			// Enter in any control wired to this handler acts as the OK button.
			if (e.Key == Key.Return) {
				PART_buttonOk_Click(null, null);
			}
			if (sender is TextEdit textEdit) {
				// Refreshes the tooltip while the library path is typed.
				if ((string)textEdit.Tag == "tagEditDllPath") {
					SetDllPathTooltip(textEdit.Text);
				}
			}
		}

		private void PasswordBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender is TextBox textBox) {
				if (textBox.Text == null) { return; }
				if (_isTextChangedInProgress) { return; }
				_isTextChangedInProgress = true;

				// Edits are applied to the stored password, since the box holds only bullets.
				string pass = _passEntered ?? "";
				foreach (TextChange change in e.Changes) {
					// Each change removes characters at its offset and inserts the typed ones. For
					// example, with "ab" entered, the box shows "••"; typing c gives "••c", so the
					// password becomes "abc" and the box shows "•••".
					int offset  = System.Math.Min(change.Offset, pass.Length);
					// Offsets are clamped to the stored password length so Remove cannot run past
					// its end.
					int removed = System.Math.Min(change.RemovedLength, pass.Length - offset);
					pass = pass.Remove(offset, removed).Insert(offset, textBox.Text.Substring(change.Offset, change.AddedLength));
				}
				_passEntered = pass;

				// "•"
				string maskedPass = "";
				for (int n = 0; n < pass.Length; n++) {
					maskedPass += "•";
				}
				// One bullet per character; this assignment raises TextChanged again, which the
				// flag turns away.
				textBox.Text = maskedPass;
				textBox.CaretIndex = textBox.Text.Length + 1;

				_isTextChangedInProgress = false;
			}
		}

		//
		// Выбрать файл библиотеки связи с сервером
		//
		private void PART_buttonBrowse_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			dlg.FileName = "";
			dlg.Filter = Application.Current.FindResource("moduleCommunicatonServerAMS")?.ToString() + " (*.dll)|*.dll|" + Application.Current.FindResource("docsAll").ToString() + " (*.*)|*.*";
			// Folder slot 4 gives the starting directory, and on success the chosen file's folder
			// is written back into the same slot.
			dlg.InitialDirectory = Program.GetInitialFolderOrDefault(4);
			dlg.Title = Application.Current.FindResource("open")?.ToString();
			if ((bool)dlg.ShowDialog(Program.CurrentWindow)) {
				Program.Config.FolderPaths[4] = System.IO.Path.GetDirectoryName(dlg.FileName);
				DllPath = dlg.FileName;
				PART_textEditDllPath.Text = dlg.FileName;
				SetDllPathTooltip(dlg.FileName);
			}
		}

		private void SetDllPathTooltip(string path)
		{
			// With no path, the tooltip shows a hint resource instead of staying empty.
			if (path == null || path == "") {
				PART_textEditDllPath.ToolTip = Application.Current.FindResource("copyFileMS_ServerClientLib_x_x")?.ToString();
			}
			else {
				PART_textEditDllPath.ToolTip = path;
			}
		}

	}
}
