/*
 * Every Show* helper only fixes the button set and icon, then goes through Show, which hands the
 * message to Handler when one is installed and otherwise answers by itself.
 */
using System;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Сообщения пользователю. Программа WPF ставит Handler, показывающий диалог. Без него
    /// (тесты, работа без экрана) сообщение запоминается в LastMessage, на вопрос ответ - No.
    /// </summary>
    public static class WindowMessageBox
    {
        public static Func<string, MessageBoxButton, MessageBoxImage, MessageBoxResult> Handler { get; set; }

        /// <summary>
        /// Written only when Handler is null; a message shown through Handler leaves the previous
        /// value in place.
        /// </summary>
        public static string LastMessage { get; private set; }

        public static MessageBoxResult ShowError(string text) => Show(text, MessageBoxButton.OK, MessageBoxImage.Error);
        public static MessageBoxResult ShowWarning(string text) => Show(text, MessageBoxButton.OK, MessageBoxImage.Warning);
        public static MessageBoxResult ShowInformation(string text) => Show(text, MessageBoxButton.OK, MessageBoxImage.Information);
        public static MessageBoxResult ShowQuestion(string text) => Show(text, MessageBoxButton.YesNo, MessageBoxImage.Question);

        internal static MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage image)
        {
            if (Handler != null) return Handler(text, button, image);
            LastMessage = text;
            // Any button set other than OK, not just YesNo, gets No here.
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.No;
        }
    }
}
