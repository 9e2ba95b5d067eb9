using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Поле ввода строки. Нажатия клавиш (KeyUp) поднимаются из PART_textBox к окну.
    /// </summary>
    public partial class TextEdit : UserControl
    {
        public TextEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Введённый текст
        /// </summary>
        public string Text
        {
            get { return PART_textBox.Text; }
            set { PART_textBox.Text = value; }
        }

        /// <summary>
        /// Focus() на самом элементе передаёт фокус полю ввода.
        /// </summary>
        private void UserControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus == this)
            {
                PART_textBox.Focus();
            }
        }
    }
}
