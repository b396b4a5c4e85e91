using System;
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
        /// <summary>
        /// Returns null when the text cannot be encoded or conversion fails, since every exception
        /// is swallowed; callers must check for null.
        /// </summary>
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

                // Level H lets the code survive about 30% damage, at the cost of fewer characters
                // per symbol.
                barcodeWriter.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H);
                using (var qrCodeBmp = barcodeWriter.Write(qrCodeString))
                {
                    // The HBITMAP from GetHbitmap is a separate GDI object not released by
                    // disposing the bitmap.
                    returnValue = Imaging.CreateBitmapSourceFromHBitmap(qrCodeBmp.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }

            }
            catch (Exception)
            {

            }

            return returnValue;
        }
   }
}
