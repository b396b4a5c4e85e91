/*
 * Yields a scale factor for the primary screen's pixel bounds against a 1920×1080 reference and
 * ignores the bound value. It matches the popup height converter except that equal deviations
 * return the width ratio. A session maximum window size wider than 3:2 forces the height ratio.
 * ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Forms;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Converter
{
    public class PopupWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Drawing.Size windowMaximumSize = SessionData.WindowMaximumSize;
            double maxWidth = windowMaximumSize.Width;
            double maxHeight = windowMaximumSize.Height;

            double screenWidth, screenHeight;
            screenWidth = Screen.PrimaryScreen.Bounds.Width;
            screenHeight = Screen.PrimaryScreen.Bounds.Height;
            // Example: a 2560×1440 maximum size has a ratio of 1.778, so a 2560×1440 screen
            // returns 1.333 from its height.
            if ((maxWidth / maxHeight) > 1.5)
            {
                return (screenHeight / 1080);
            }
            else
            {
                var remainCalc = Math.Abs(1 - screenWidth / 1920);
                var remainHeightCalc = Math.Abs(1 - screenHeight / 1080);

                // Equal deviations from the reference mean a uniform scale, which the width ratio
                // gives.
                if (remainCalc == remainHeightCalc)
                {
                    return screenWidth / 1920;
                }
                else
                {
                    // 1366×1080 gives deviations of 0.289 and 0, so it returns 1.0.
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
