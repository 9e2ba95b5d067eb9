/*
 * Maps a stored uint to its position, 0 to 12, in a fixed list of 13 allowed values, and back, for
 * WPF binding: Convert gives the position and ConvertBack gives the stored value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolteRex
{
    public class TimeOutputConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes to uint, so the source must hold a boxed uint; any other boxed type throws
            // InvalidCastException.
            uint OutputTime = (uint)value;

            switch (OutputTime)
            {
                case 0:
                    return 0;
                case 30:
                    return 1;
                case 60:
                    return 2;
                case 120:
                    return 3;
                case 180:
                    return 4;
                case 300:
                    return 5;
                case 420:
                    return 6;
                case 600:
                    return 7;
                case 900:
                    return 8;
                case 1200:
                    return 9;
                case 1800:
                    return 10;
                case 3600:
                    return 11;
                // 4294967294 is uint.MaxValue minus 1.
                case 4294967294:
                    return 12;
                // An unlisted value such as 45 shows as position 5, the same as 300, so passing
                // that position back stores 300.
                default:
                    return 5;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target must supply a boxed int; results use the u suffix so they come back as
            // uint and match the unboxing in Convert. For example, 8 gives 900u, which Convert
            // maps back to 8.
            int OutputTime = (int)value;
            switch (OutputTime)
            {
                case 0:
                    return 0u;
                case 1:
                    return 30u;
                case 2:
                    return 60u;
                case 3:
                    return 120u;
                case 4:
                    return 180u;
                case 5:
                    return 300u;
                case 6:
                    return 420u;
                case 7:
                    return 600u;
                case 8:
                    return 900u;
                case 9:
                    return 1200u;
                case 10:
                    return 1800u;
                case 11:
                    return 3600u;
                case 12:
                    return 4294967294u;
                default:
                    return 300u;
            }
        }
    }
}
