/*
 * Finds the largest screen size available: it asks WMI for each resolution the video controller
 * reports and keeps the one with the largest pixel area.
 */
using System;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

namespace Belrevel.Lobby.Helpers
{
    public static class MonitorHelper
    {
        /// <summary>
        /// The largest resolution the video controller offers; the primary screen's size when WMI
        /// gives none.
        /// </summary>
        public static Size GetMaximumScreenSizePrimary()
        {
            var size = Size.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM CIM_VideoControllerResolution"))
                {
                    foreach (ManagementObject resolution in searcher.Get())
                    {
                        var width = Convert.ToInt32(resolution["HorizontalResolution"]);
                        var height = Convert.ToInt32(resolution["VerticalResolution"]);
                        // Sizes are compared by area, so 1920x1080 (2,073,600) beats 1600x1200
                        // (1,920,000); on a tie the first one seen stays.
                        if (width * height > size.Width * size.Height)
                        {
                            size = new Size(width, height);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
            // The size is still empty when WMI gave no rows, only zero-area rows, or failed.
            return size.IsEmpty ? Screen.PrimaryScreen.Bounds.Size : size;
        }
    }
}
