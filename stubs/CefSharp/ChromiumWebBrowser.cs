// Stand-in for the CefSharp WPF browser control: a renderer is not rebuilt, so the page at Address is never loaded or shown and no load/console events are raised.
using System;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IDisposable
    {
        public string Address { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        private readonly NoPage page = new NoPage();

        public IBrowser GetBrowser() { return page; }

        public void Dispose() { }

        // With no renderer there is no page, so a script sent to it runs nowhere.
        private class NoPage : IBrowser, IFrame
        {
            public IFrame MainFrame { get { return this; } }
            public void ExecuteJavaScriptAsync(string code) { }
        }
    }
}
