/*
 * Two binding converters give scale factors for the login screen from the primary screen's pixel
 * bounds, measured against a fixed 1920 by 1080 reference; SessionData.WindowMaximumSize only
 * decides which rule applies. When that maximum is wider than 1.5 times its height, the width
 * converter returns the width ratio and the height converter the height ratio. Otherwise both
 * return the ratio closer to 1, and each falls back to its own axis on a tie. The bound value is
 * ignored, and the screen is read on every call.
 */
using Belrevel.Lobby.Model;
using System;
using System.Drawing;
using System.Windows.Data;

namespace Belrevel.Lobby.Converter
{
    public class LoginWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Size windowSiz = SessionData.WindowMaximumSize;
            double oldWidth = windowSiz.Width;
            double oldHeight = windowSiz.Height;
            // These are the full bounds of the primary screen as reported by Windows Forms, in
            // pixels, rather than its working area.
            double width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            if ((oldWidth / oldHeight) > 1.5)
            {
                return width / 1920;
                //need to use width because there's part will always scale the height.
                //eg. (height / 1080), the login form will fit in minimum size.
            }
            var widthGap = Math.Abs(1 - (width / 1920));
            var heightGap = Math.Abs(1 - (height / 1080));

            // Equal gaps mean a uniform scale, which the width ratio gives.
            if (widthGap == heightGap) { return width / 1920; }
            // Example: a 1600 by 1080 screen outside the wide case gives gaps of about 0.167 and
            // 0, so the height ratio 1 is returned.
            return widthGap < heightGap ? width / 1920 : height / 1080;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class LoginHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Size windowSiz = SessionData.WindowMaximumSize;
            double oldWidth = windowSiz.Width;
            double oldHeight = windowSiz.Height;
            double width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            if ((oldWidth / oldHeight) > 1.5)
            {
                return height / 1080;
            }
            var widthGap = Math.Abs(1 - (width / 1920));
            var heightGap = Math.Abs(1 - (height / 1080));
            // On a tie this converter keeps the height ratio, the counterpart of the width
            // converter returning the width ratio.
            if (widthGap == heightGap) { return height / 1080; }
            return widthGap < heightGap ? width / 1920 : height / 1080;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
