/*
 * Two binding converters give the horizontal and vertical scale factors for the lobby by comparing
 * SessionData.LobbyWindowSize with SessionData.WindowMaximumSize; the bound value, target type and
 * parameter are not read. When the maximum size is wider than 1.5 times its height, each converter
 * returns its own axis ratio, so X and Y can differ. Otherwise both return whichever ratio lies
 * closer to 1, so the lobby scales uniformly. The exception is a tie, where each converter returns
 * its own axis ratio.
 */
using Belrevel.Lobby.Model;
using System;
using System.Drawing;
using System.Windows.Data;

namespace Belrevel.Lobby.Converter
{
    public class LobbyScaleXConverter : IValueConverter
    {
        public LobbyScaleXConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Size windowSiz = SessionData.WindowMaximumSize;
            double oldWidth = windowSiz.Width;
            double oldHeight = windowSiz.Height;

            // Example: a maximum of 1920 by 1080 has a ratio of about 1.78, so this returns the
            // lobby width divided by 1920.
            if ((oldWidth / oldHeight) > 1.5)
            {
                return SessionData.LobbyWindowSize.Width / oldWidth;
            }
            var widthGap = Math.Abs(1 - (SessionData.LobbyWindowSize.Width / oldWidth));
            var heightGap = Math.Abs(1 - (SessionData.LobbyWindowSize.Height / oldHeight));
            // Equal gaps mean a uniform scale, which the width ratio gives.
            if (widthGap == heightGap) { return SessionData.LobbyWindowSize.Width / oldWidth; }
            // Example: a maximum of 1200 by 1000 (ratio 1.2) and a lobby of 900 by 900 give gaps
            // of 0.25 and 0.1, so the height ratio 0.9 is returned.
            return widthGap < heightGap ? SessionData.LobbyWindowSize.Width / oldWidth : SessionData.LobbyWindowSize.Height / oldHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class LobbyScaleYConverter : IValueConverter
    {
        public LobbyScaleYConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Size windowSiz = SessionData.WindowMaximumSize;
            double oldWidth = windowSiz.Width;
            double oldHeight = windowSiz.Height;

            if ((oldWidth / oldHeight) > 1.5)
            {
                return SessionData.LobbyWindowSize.Height / oldHeight;
            }
            var widthGap = Math.Abs(1 - (SessionData.LobbyWindowSize.Width / oldWidth));
            var heightGap = Math.Abs(1 - (SessionData.LobbyWindowSize.Height / oldHeight));
            // On a tie the Y factor keeps its own axis, the height ratio, which is the counterpart
            // of the X converter returning width.
            if(widthGap == heightGap) { return SessionData.LobbyWindowSize.Height / oldHeight; }
            return widthGap < heightGap ? SessionData.LobbyWindowSize.Width / oldWidth : SessionData.LobbyWindowSize.Height / oldHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
