/*
 * Turns a bound WPF Size into a scale factor against a 1920×1080 reference, returned as a boxed
 * double. A session maximum window size wider than 3:2 forces the height ratio; otherwise the axis
 * nearer its reference wins, with ties going to the height. ConvertBack throws, so only one-way
 * bindings work.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Converter
{
    public class NewPopupHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the value is not a System.Windows.Size, including null.
            var sizeValue = (System.Windows.Size)value;
            var windowMaximumSize = SessionData.WindowMaximumSize;
            double maxWidth = windowMaximumSize.Width;
            double maxHeight = windowMaximumSize.Height;

            double screenWidth = sizeValue.Width;
            double screenHeight = sizeValue.Height;

            if ((maxWidth / maxHeight) > 1.5)
            {
                return (screenHeight / 1080);
            }
            else
            {
                var remainCalc = Math.Abs(1 - screenWidth / 1920);
                var remainHeightCalc = Math.Abs(1 - screenHeight / 1080);

                if (remainCalc == remainHeightCalc)
                {
                    return screenHeight / 1080;
                }
                else
                {
                    // Example: 1920×1200 gives deviations 0 and 0.111, so it returns 1.0 from the
                    // width.
                    return remainCalc < remainHeightCalc ? screenWidth / 1920 : screenHeight / 1080;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
