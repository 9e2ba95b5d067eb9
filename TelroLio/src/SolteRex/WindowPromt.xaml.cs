using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Окно запроса строки: поле ввода или выбор из списка PART_comboBox, который заполняет
    /// вызывающий.
    /// </summary>
    public partial class WindowPromt : Window
    {
        /// <summary>
        /// Введённый текст
        /// </summary>
        public string Text
        {
            get { return PART_textBox.Text; }
            set { PART_textBox.Text = value; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="promt">Вопрос; он же заголовок окна</param>
        /// <param name="isComboBox">true - выбор из списка, false - ввод строки</param>
        /// <param name="isComboEditable">true - в списке можно набрать и своё значение</param>
        public WindowPromt(string promt, bool isComboBox = true, bool isComboEditable = false)
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            Title = promt;
            PART_textBlock.Text = promt;
            PART_textBox.Visibility = isComboBox ? Visibility.Collapsed : Visibility.Visible;
            PART_comboBox.Visibility = isComboBox ? Visibility.Visible : Visibility.Collapsed;
            PART_comboBox.IsEditable = isComboEditable;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (PART_textBox.IsVisible)
            {
                PART_textBox.SelectAll();
                PART_textBox.Focus();
            }
            else
            {
                PART_comboBox.Focus();
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
