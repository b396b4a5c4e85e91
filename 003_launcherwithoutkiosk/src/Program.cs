/*
 * Entry point that enables TLS 1.2 for the launcher's web downloads, then runs the launcher form
 * on an STA thread.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace launcher_without_kiosk
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Launcher());
        }
    }
}
