using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
	/// <summary>
	/// Класс, описывающий 1-у строку панели конфигурации
	/// </summary>
	public class ConfgListItem : ModuleNotifyBase
	{
		/// <summary>
		/// Имя категории. Может быть Null
		/// </summary>
		public string Category {get; set;}
		
		/// <summary>
		/// Имя элемента
		/// </summary>
		public string Name {get; set;}

		/// <summary>
		/// Элемент содержимого
		/// </summary>
		public object Content {get; set;}

		/// <summary>
		/// Комментарий
		/// </summary>
		public string Comment
		{
			get { return _comment;}
			set {_comment = value; OnPropertyChanged("Comment");}
		}
		private string _comment;

		/// <summary>
		/// Дополнительный текст
		/// </summary>
		public string Text
		{ 
			// Reads and writes only reach the content when it is a TextBox; otherwise get returns
			// "" and set does nothing.
			get
			{
				TextBox textBox = Content as TextBox;
				if (textBox != null) {
					return textBox.Text;
				}

				return "";
			}
			set
			{
				TextBox textBox = Content as TextBox;
				if (textBox != null) {
					textBox.Text = value;
				}
			}
		}

		/// <summary>
		/// Видимость строки
		/// </summary>
		public Visibility IsVisible 
		{
			get { return _isVisible;}
			// Only Comment and IsVisible raise PropertyChanged; Category, Name and Content do not
			// notify bound views of changes.
			set {_isVisible = value; OnPropertyChanged("IsVisible");}
		}
		private Visibility _isVisible;

		public ConfgListItem(string category, string name, object content, string comment = "")
		{
			_isVisible = Visibility.Visible;
			Category = category;
			Name     = name;
			Content  = content;
			// Assigning the field skips the change notification while the row is being built.
			_comment = comment;
		}

	}
}
