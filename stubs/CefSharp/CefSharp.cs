// Stand-in for the CefSharp browser library (Chromium renderer): a renderer is not rebuilt; only the members the history viewer (005) and the lobby (006) call.
using System;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static void EnableHighDPISupport() { }

        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown() { IsInitialized = false; }
    }

    public static class CefSharpSettings
    {
        public static bool SubprocessExitIfParentProcessClosed { get; set; }
    }

    public class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }
        public string CachePath { get; set; }
    }

    public interface IBrowserProcessHandler { }
    public interface IContextMenuHandler
    {
        // Asked before a page's context menu opens; false shows no menu.
        bool OnBeforeContextMenu(string pageUrl);
    }

    public interface ILifeSpanHandler
    {
        // A page asks to open targetUrl in a new window; true cancels that window.
        bool OnBeforePopup(string targetUrl);
        // The page asks to close its browser (window.close()); false lets it close.
        bool DoClose();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code);
    }

    public enum TransitionType { AutoSubFrame }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public string Url { get; }
        public TransitionType TransitionType { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs { }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; }
    }
}
