using System.Drawing;

namespace launcher_without_kiosk.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The form's background: a blank placeholder image (Frame_Joker.png, embedded).
        /// </summary>
        internal static Bitmap Frame_Joker
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Frame_Joker.png")); }
        }
    }
}
