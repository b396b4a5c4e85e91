/*
 * Computes a scale factor from a bound WPF Size against a 1920×1080 reference, like the new popup
 * height converter, but returns the width ratio when both axes deviate equally. A maximum window
 * size from SessionData that is wider than 3:2 still forces the height ratio. ConvertBack throws,
 * so only one-way bindings work.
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
    public class NewPopupWidthConverter : IValueConverter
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

            // A zero maximum height with a positive width makes this ratio infinity, which takes
            // this branch. If both are zero the ratio is NaN, which fails the test.
            if ((maxWidth / maxHeight) > 1.5)
            {
                return (screenHeight / 1080);
            }
            else
            {
                var remainCalc = Math.Abs(1 - screenWidth / 1920);
                var remainHeightCalc = Math.Abs(1 - screenHeight / 1080);

                // Exact double equality, for a uniform scale, which the width ratio gives. Any tiny
                // difference between the deviations falls through to the ratio comparison.
                if (remainCalc == remainHeightCalc)
                {
                    return screenWidth / 1920;
                }
                else
                {
                    // For 2560×1600, it returns 1.333 from the width.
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
