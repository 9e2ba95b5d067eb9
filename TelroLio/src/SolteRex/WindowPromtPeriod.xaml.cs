/*
 * Asks the user for a date-time period in a modal dialog whose title the constructor argument can
 * replace. Window_Loaded formats whatever DtBeg and DtEnd hold into the two text boxes, so they
 * need to be set before the window is shown. OK or releasing Return parses both boxes through
 * ProcessUserInputPart, which writes DtBeg or DtEnd directly. DialogResult is set only when both
 * boxes parse.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Окно запроса временного периода
    /// </summary>
    public partial class WindowPromtPeriod : Window
    {
        /// <summary>
        /// Начало
        /// </summary>
        public DateTime DtBeg { get; set; }

        /// <summary>
        /// Конец
        /// </summary>
        public DateTime DtEnd { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public WindowPromtPeriod(string title)
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            // A null title keeps the window's existing title.
            if (title != null)
            {
                Title = title;
            }
        }

        /// <summary>
        /// Инициализация окна
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PART_textBox1.Text = DtBeg.ToStringEx(TimeStampFormat.DateTimeShort);
            PART_textBox2.Text = DtEnd.ToStringEx(TimeStampFormat.DateTimeShort);
        }

        /// <summary>
        /// Обработать входные данные
        /// </summary>
        private bool ProcessUserInput()
        {
            // Begin is parsed first, and a failure there stops before the end is read. If begin
            // succeeds and end fails, DtBeg has already been overwritten.
            if (!ProcessUserInputPart(PART_textBox1.Text, false)) return false;
            if (!ProcessUserInputPart(PART_textBox2.Text, true)) return false;
            return true;
        }

        /// <summary>
        /// Обработать входные данные
        /// </summary>
        private bool ProcessUserInputPart(string dtStr, bool isEnd)
        {
            // Expects 'date time' in two parts. For example, '05/03/24 13:45:00' gives day 5,
            // month 3, year 2024 and 13:45:00. Each failure shows a warning naming the begin or
            // the end of the period.
            string[] dateTimeStr = dtStr.SplitEx(" ");
            if (dateTimeStr.Length != 2)
            {
                if (isEnd == true) WindowMessageBox.ShowWarning("Проверьте конец периода: дата и время должны быть разделены пробелом");
                else WindowMessageBox.ShowWarning("Проверьте начало периода: дата и время должны быть разделены пробелом");
                return false;
            }

            // date
            var dateStr = dateTimeStr[0].SplitEx("/");
            if (dateStr.Length != 3)
            {
                if (isEnd == true) WindowMessageBox.ShowWarning("Проверьте конец периода: дата должна быть в формате дд/мм/гг");
                else WindowMessageBox.ShowWarning("Проверьте начало периода: дата должна быть в формате дд/мм/гг");
                return false;
            }
            var day = dateStr[0].ToIntEx();
            var month = dateStr[1].ToIntEx();
            // The year part is taken as an offset from 2000, so '24' becomes 2024.
            var year = 2000 + dateStr[2].ToIntEx();
            // Milliseconds are always zero, since the text carries whole seconds only.
            var millisecond = 0;

            // time
            var timeStr = dateTimeStr[1].SplitEx(":");
            if (timeStr.Length != 3)
            {
                if (isEnd == true) WindowMessageBox.ShowWarning("Проверьте конец периода: время должно быть в формате чч/мм/сс");
                else WindowMessageBox.ShowWarning("Проверьте начало периода: время должно быть в формате чч/мм/сс");
                return false;
            }
            var hour = timeStr[0].ToIntEx();
            var minute = timeStr[1].ToIntEx();
            var second = timeStr[2].ToIntEx();

            // The DateTime constructor throws ArgumentOutOfRangeException for impossible values
            // such as month 13 or 31/04. That is turned into a warning and a false result, leaving
            // the target property unchanged.
            try
            {
                if (isEnd == true) DtEnd = new DateTime(year, month, day, hour, minute, second, millisecond);
                else DtBeg = new DateTime(year, month, day, hour, minute, second, millisecond) ;
            }
            catch (ArgumentOutOfRangeException)
            {
                if (isEnd == true) WindowMessageBox.ShowWarning("Проверьте конец периода: неверная дата или время");
                else WindowMessageBox.ShowWarning("Проверьте начало периода: неверная дата или время");
                return false;
            }
            return true;
        }

        /// <summary>
        /// OK
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (ProcessUserInput() == true) DialogResult = true;
        }

        /// <summary>
        /// Отмена
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // DialogResult false closes the dialog and leaves DtBeg and DtEnd as the last parse
            // left them.
            DialogResult = false;
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // Return acts like OK, so a failed parse keeps the dialog open with the warning shown.
            if (e.Key == Key.Return)
            {
                if (ProcessUserInput() == true) DialogResult = true;
            }
        }
    }
}
