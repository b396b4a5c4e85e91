/*
 * Yields a scale factor for the primary screen's pixel bounds against a 1920×1080 reference and
 * ignores the bound value entirely. A session maximum window size wider than 3:2 picks the height
 * ratio. Otherwise the axis nearer its reference decides, with ties going to the height.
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
    public class PopupHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Drawing.Size windowMaximumSize = SessionData.WindowMaximumSize;
            double maxWidth = windowMaximumSize.Width;
            double maxHeight = windowMaximumSize.Height;

            double screenWidth, screenHeight;
            // Screen bounds are read on every call, so a display change appears only when the
            // binding re-evaluates.
            screenWidth = Screen.PrimaryScreen.Bounds.Width;
            screenHeight = Screen.PrimaryScreen.Bounds.Height;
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
