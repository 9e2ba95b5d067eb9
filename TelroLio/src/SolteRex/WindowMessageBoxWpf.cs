using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Диалог, которым программа WPF показывает сообщения ядра: при запуске программа ставит
    /// WindowMessageBox.Handler = WindowMessageBoxWpf.Show.
    /// </summary>
    public static class WindowMessageBoxWpf
    {
        public static MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage image)
        {
            // Сообщения приходят и из рабочих потоков: диалог показывается в потоке интерфейса.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                string caption;
                switch (image)
                {
                    case MessageBoxImage.Error:   caption = Application.Current.FindResource("err").ToString(); break;
                    case MessageBoxImage.Warning: caption = Application.Current.FindResource("warning").ToString(); break;
                    default:                      caption = Application.Current.FindResource("info").ToString(); break;
                }
                if (Program.CurrentWindow != null)
                    return MessageBox.Show(Program.CurrentWindow, text, caption, button, image);
                return MessageBox.Show(text, caption, button, image);
            });
        }
    }
}
