/*
 * Turns a string into a 1000x1000-pixel QR code image for WPF. Generate has ZXing draw the code as
 * a GDI bitmap, copies that bitmap's HBITMAP into a WPF BitmapSource, and then deletes the handle.
 * Any exception during encoding or conversion is swallowed, so the method returns null instead of
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;

namespace Belrevel.Lobby
{
   public static class LobbyQRCodeGenerator
   {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource Generate( string qrCodeString)
        {
            BitmapSource returnValue = null;

            try
            {
                var barcodeWriter = new BarcodeWriter
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new EncodingOptions
                    {
                        Width = 1000,
                        Height = 1000,
                        Margin = 1
                    }
                };

                // Level H is the highest QR error-correction level, so the code stays readable
                // with more damage but holds less data.
                barcodeWriter.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H);
                using (var qrCodeBmp = barcodeWriter.Write(qrCodeString))
                {
                    // The HBITMAP from GetHbitmap is a separate GDI object not released by
                    // disposing the bitmap, so it is deleted once copied.
                    IntPtr hBitmap = qrCodeBmp.GetHbitmap();
                    try
                    {
                        // Int32Rect.Empty copies the whole bitmap rather than a sub-rectangle.
                        returnValue = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }

            }
            catch (Exception)
            {

            }

            // Callers must handle null, which is returned whenever any step above throws.
            return returnValue;
        }
   }
}
