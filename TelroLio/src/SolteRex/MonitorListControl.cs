using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Панель монитора со списком (питание, шлейфы, радиодатчики, измерения, сети связи).
    /// </summary>
    public class MonitorListControl : UserControl
    {
        /// <summary>
        /// The monitor assigns the same model again on each refresh, so the panel does its work
        /// in the setter (OnModelSet) rather than in a property-changed callback.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorListControl));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set
            {
                SetValue(ModelProperty, value);
                OnModelSet(value);
            }
        }

        protected virtual void OnModelSet(MirevelDeviceModel model)
        {
        }

        protected void listViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel goes to the monitor's scroll viewer, not to this list.
            if ((sender is ListView) && !e.Handled)
            {
                e.Handled = true;
                var eventArgNew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArgNew.RoutedEvent = MouseWheelEvent;
                eventArgNew.Source = sender;
                (((Control)sender).Parent as UIElement).RaiseEvent(eventArgNew);
            }
        }
    }
}
