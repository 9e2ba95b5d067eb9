using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Окно длительного процесса: процесс идёт в отдельном потоке и пишет сюда сообщения
    /// (Add*). Кнопка до конца процесса - прервать (вызвать обработчик прерывания), после -
    /// закрыть окно.
    /// </summary>
    public partial class WindowProcess : Window
    {
        private readonly ObservableCollection<WindowProcessMessage> _messages = new ObservableCollection<WindowProcessMessage>();
        private WindowProcessCallback _run;
        private WindowProcessCallback _break;
        private bool _isFinished;

        public WindowProcess()
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            PART_listView.ItemsSource = _messages;
        }

        /// <summary>
        /// Показать окно и выполнить в нём процесс run; возвращается после закрытия окна.
        /// breakCallback вызывается, когда пользователь прерывает процесс.
        /// </summary>
        public void ShowModal(WindowProcessCallback run, WindowProcessCallback breakCallback)
        {
            _run = run;
            _break = breakCallback;
            ShowDialog();
        }

        public void AddError(string text, string desc)   { Add(WindowProcessMessageTyp.Error, text, desc); }
        public void AddWarning(string text, string desc) { Add(WindowProcessMessageTyp.Warning, text, desc); }
        public void AddInfo(string text, string desc)    { Add(WindowProcessMessageTyp.Info, text, desc); }
        public void AddBlank(string text, string desc)   { Add(WindowProcessMessageTyp.Blank, text, desc); }

        /// <summary>
        /// Вопрос пользователю; true - ответ "Да".
        /// </summary>
        public bool AddQuestion(string text, string desc)
        {
            string question = string.IsNullOrEmpty(desc) ? text : text + "\r\n" + desc;
            return Dispatcher.Invoke(() =>
                MessageBox.Show(this, question, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
        }

        private void Add(WindowProcessMessageTyp typ, string text, string desc)
        {
            Dispatcher.Invoke(() =>
            {
                var message = new WindowProcessMessage(typ, text, desc);
                _messages.Add(message);
                PART_listView.ScrollIntoView(message);
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var thread = new Thread(() =>
            {
                // Ошибка процесса остаётся сообщением в окне, а не закрывает программу.
                try { _run(this); }
                catch (Exception ex) { AddError(ex.Message, null); }
                Dispatcher.Invoke(() =>
                {
                    _isFinished = true;
                    PART_button.Content = Application.Current.FindResource("close");
                    PART_button.IsEnabled = true;
                });
            });
            thread.IsBackground = true;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Start();
        }

        private void PART_button_Click(object sender, RoutedEventArgs e)
        {
            if (_isFinished)
            {
                Close();
                return;
            }
            // Процесс сам решает, когда остановиться; до его конца окно не закрывается.
            PART_button.IsEnabled = false;
            _break(this);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_isFinished)
            {
                e.Cancel = true;
                if (PART_button.IsEnabled)
                {
                    PART_button.IsEnabled = false;
                    _break(this);
                }
            }
        }
    }
}
