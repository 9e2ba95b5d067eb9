using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Кнопки OK и Отмена внизу диалога. Enter нажимает OK, Esc - Отмену.
    /// </summary>
    public partial class OkCancelControl : UserControl
    {
        public event RoutedEventHandler OkClick;
        public event RoutedEventHandler CancelClick;

        public OkCancelControl()
        {
            InitializeComponent();
        }

        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (OkClick != null) OkClick(this, e);
        }

        /// <summary>
        /// Кнопка Отмена (IsCancel) и без обработчика закрывает модальный диалог с результатом false.
        /// </summary>
        private void PART_buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null) CancelClick(this, e);
        }
    }
}
