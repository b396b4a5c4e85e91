/*
 * Upper-cases a bound string with ToUpper under the current thread culture and ignores the culture
 * argument. Any other value, including null, passes through unchanged, and ConvertBack always
 * returns null.
 */
using System;
using System.Globalization;

using System.Windows.Data;

namespace Belrevel.Lobby.Converter
{
    public class StringToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null
                && value is string)
                return ((string)value).ToUpper();

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
