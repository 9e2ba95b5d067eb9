/*
 * Turns a TextBlock into a clickable link: underlined blue text with a hand cursor that raises its
 * own bubbling Click routed event when the left mouse button is released over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteRex
{
    /// <summary>
    /// Текст-ссылка: подчёркнутый текст, нажатие на который вызывает Click. Что открывать,
    /// обработчик узнаёт из Tag.
    /// </summary>
    public class TextLink : TextBlock
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextLink));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public TextLink()
        {
            TextDecorations = System.Windows.TextDecorations.Underline;
            Foreground = Brushes.Blue;
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Click is raised after the base handling, with this control as the source, so a
            // handler higher in the tree can read the Tag from it.
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
