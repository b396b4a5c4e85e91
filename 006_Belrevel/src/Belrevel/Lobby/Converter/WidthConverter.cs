/*
 * Maps a bound double width to a fixed size: exactly 650 gives 80, exactly 1050 gives 125, and any
 * other double gives 190. A value that is not a double gives null, and converting back throws.
 */
using System;
using System.Windows.Data;

namespace Belrevel.Lobby.Converter
{
    public class WidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is double)) { return null; }
            double width = (double)value;

            // The comparison is exact, so a width of 649.9 falls through to 190.
            if (width == 650)
            {
                return 80;
            }
            else if (width == 1050)
            {
                return 125;
            }
            else
            {
                return 190;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
