// Stands in for WPF's System.Windows.MessageBox and its enums (net10.0 build of the core only).
// There is no screen: MessageBox.Show hands the message to SolteRex.WindowMessageBox, which keeps it
// and answers as it does without a dialog. Enum values are WPF's.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    public enum MessageBoxResult
    {
        OK = 1,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return SolteRex.WindowMessageBox.Show(messageBoxText, button, icon);
        }
    }
}
