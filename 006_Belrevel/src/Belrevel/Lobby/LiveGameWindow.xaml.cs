/*
 * Shows a live game page in a browser control and lets the page close the window. The URL is set
 * only on Loaded, right after ObjectForScripting exposes a Scripts object whose close() the page
 * can call. A message hook turns WM_CLOSE from the browser into Close on the window, and Closed
 * sets IsClosed so the owner can tell the window is gone.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Belrevel.Lobby
{
    /// <summary>
    /// Interaction logic for LiveGameWindow.xaml
    /// </summary>
    public partial class LiveGameWindow : Window
    {
        private WebBrowserHostUIHandler _wbHandler;
        private string url;
        public bool IsClosed = false;

        public LiveGameWindow(string url)
        {
            InitializeComponent();
            this.url = url;
            browser.MessageHook += webBrowser_MessageHook;
            _wbHandler = new WebBrowserHostUIHandler(this.browser);
            _wbHandler.IsWebBrowserContextMenuEnabled = false;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            browser.ObjectForScripting = new Scripts(this);
            browser.Source = new Uri(url);
        }
        private IntPtr webBrowser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_CLOSE = 0x0010;
            if (msg == WM_CLOSE)
            {
                // Marking the message handled keeps the browser from processing WM_CLOSE itself;
                // the window is closed instead.
                handled = true;
                this.Close();
            }

            return IntPtr.Zero;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsClosed = true;
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class Scripts
    {
        private readonly LiveGameWindow historyForm;

        public void close()
        {
            historyForm.Close();
        }

        public Scripts(LiveGameWindow historyForm)
        {
            this.historyForm = historyForm;
        }

    }
}
