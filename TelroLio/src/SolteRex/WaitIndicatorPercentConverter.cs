/*
 * Shows an int progress value as text such as "42 %" for a WPF binding, with an empty string for
 * -1; converting back throws NotSupportedException.
 */
using System;

namespace SolteRex
{
    public class WaitIndicatorPercentConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val = (int)value;
            if (val == -1)
            {
                return "";
            }
            else
            {
                return string.Format("{0} %", val);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
