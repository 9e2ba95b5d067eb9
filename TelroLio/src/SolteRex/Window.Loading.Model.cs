/*
 * Holds the progress value and message shown by the loading window; each setter raises a change
 * notification so that bound controls refresh.
 */
using System.Windows;
using System.Windows.Controls;


namespace SolteRex
{
	public class WindowLoadingModel : ModuleNotifyBase
	{
		#region Public properties

		public int Percent
		{
			get { return _percent; }
			set
			{
				_percent = value;
				OnPropertyChanged("Percent");
			}
		}

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				OnPropertyChanged("Text");
			}
		}

		#endregion

		#region Public constructors

		public WindowLoadingModel()
		{
			// -1 is the same start value that SplashWindowShow sets on each show.
			Percent = -1;
			Text = "Загрузка...";
		}

		#endregion

		#region Private variables

		private int _percent;
		private string _text;

		#endregion
	}
}
