/*
 * Shows the program's change history by reading the history.txt resource through History and
 * placing the text in the text box on construction.
 */
using SolteRex;
using System.Windows;
using System.Windows.Controls;

namespace  SolteRex
{
	/// <summary>
	/// Окно истории изменения программы
	/// </summary>
	public partial class WindowHistory : Window
	{
		private const string HISTORY_PATH = "history.txt";

		public static string History
		{
			get	{ return ResourcesWpf.ReadText(HISTORY_PATH);}
		}
	
		public WindowHistory()
		{
			InitializeComponent();
			Owner         = Program.CurrentWindow;
			ShowInTaskbar = false;
			textBox1.Text = History;
		}

	}
}
