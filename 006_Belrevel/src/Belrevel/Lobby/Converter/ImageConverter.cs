/*
 * Converts a bound base address, with a file name passed as the converter parameter, into a
 * BitmapImage. If building the combined address throws, it returns NullImageConverter's result for
 * the same arguments instead.
 */
using Belrevel.Lobby.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Belrevel.Lobby.Converter
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string address = (string)value;
            string imageName = (string)parameter;

            NullImageConverter nc = new NullImageConverter();

            BitmapImage imgSrc = new BitmapImage();
            try
            {
                // A malformed or relative combined string makes the Uri constructor throw, which
                // sends control to the fallback before the bitmap is initialised.
                Uri url = new Uri(address + imageName);
                imgSrc.BeginInit();
                imgSrc.UriSource = new Uri(string.Format("{0}{1}", address, imageName));
                imgSrc.EndInit();
            }
            catch (Exception e)
            {
                return nc.Convert(value, targetType, parameter, culture);
            }

            return imgSrc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so this converter only works from
            // source to target.
            return Binding.DoNothing;
        }
    }
}
