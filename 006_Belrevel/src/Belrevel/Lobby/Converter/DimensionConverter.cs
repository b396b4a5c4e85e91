/*
 * An IValueConverter whose two directions both throw NotSupportedException, so it performs no
 * conversion and any binding that reaches it gets that exception.
 */
using System;
using System.Windows.Data;

namespace Belrevel.Lobby.Converter
{
    public class DimensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
