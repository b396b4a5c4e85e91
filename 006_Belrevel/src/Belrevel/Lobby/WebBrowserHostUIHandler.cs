/*
 * Makes a WPF WebBrowser's MSHTML document use this object as its UI host. The constructor hooks
 * LoadCompleted and hands the object to ICustomDoc.SetUIHandler each time a page finishes loading.
 * MSHTML then calls the explicit IDocHostUIHandler members, which read Flags and
 * IsWebBrowserContextMenuEnabled at call time, so changes to them apply on the next callback.
 * GetExternal passes back the browser's ObjectForScripting. The remaining callbacks return fixed
 * HRESULTs that leave MSHTML's default behaviour in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Belrevel.Lobby
{
    /// <summary>
    /// Becomes the page host (MSHTML IDocHostUIHandler) of a WPF WebBrowser after each load, to
    /// turn its context menu off and set the host flags, while window.external still reaches the
    /// browser's ObjectForScripting.
    /// </summary>
    public class WebBrowserHostUIHandler : IDocHostUIHandler
    {
        /// <summary>
        /// HRESULTs returned as plain ints by the PreserveSig callbacks; E_NOTIMPL needs unchecked
        /// because 0x80004001 is larger than int.MaxValue.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        /// <summary>
        /// Kept so that GetExternal reads ObjectForScripting at call time rather than a copy taken
        /// at construction.
        /// </summary>
        private readonly WebBrowser browser;

        /// <summary>
        /// Cast to int into DOCHOSTUIINFO.dwFlags whenever MSHTML asks for host info.
        /// </summary>
        public HostUIFlags Flags { get; set; }
        public bool IsWebBrowserContextMenuEnabled { get; set; }

        public WebBrowserHostUIHandler(WebBrowser browser)
        {
            this.browser = browser;
            // Defaults are no 3D border and DPI awareness, with the default context menu left on.
            Flags = HostUIFlags.NO3DBORDER | HostUIFlags.DPI_AWARE;
            IsWebBrowserContextMenuEnabled = true;
            // This runs again after every load because each navigation produces a new document. If
            // Document is null or not an MSHTML document, the cast yields null and the call is
            // skipped.
            browser.LoadCompleted += (o, e) => (browser.Document as ICustomDoc)?.SetUIHandler(this);
        }

        /// <summary>
        /// When the menu is enabled, returning S_FALSE lets MSHTML show its own menu.
        /// </summary>
        int IDocHostUIHandler.ShowContextMenu(int dwID, IntPtr ppt, IntPtr pcmdtReserved, IntPtr pdispReserved)
        {
            // S_OK tells MSHTML the host has handled the menu, so none is shown.
            return IsWebBrowserContextMenuEnabled ? S_FALSE : S_OK;
        }

        /// <summary>
        /// Only dwFlags is overwritten; the other fields keep what MSHTML put in them.
        /// </summary>
        int IDocHostUIHandler.GetHostInfo(ref DOCHOSTUIINFO info)
        {
            info.dwFlags = (int)Flags;
            return S_OK;
        }

        /// <summary>
        /// S_FALSE lets MSHTML show its own UI. The S_OK members that follow are no-ops.
        /// </summary>
        int IDocHostUIHandler.ShowUI(int dwID, IntPtr activeObject, IntPtr commandTarget, IntPtr frame, IntPtr doc) { return S_FALSE; }
        int IDocHostUIHandler.HideUI() { return S_OK; }
        int IDocHostUIHandler.UpdateUI() { return S_OK; }
        int IDocHostUIHandler.EnableModeless(int fEnable) { return S_OK; }
        int IDocHostUIHandler.OnDocWindowActivate(int fActivate) { return S_OK; }
        int IDocHostUIHandler.OnFrameWindowActivate(int fActivate) { return S_OK; }
        int IDocHostUIHandler.ResizeBorder(IntPtr prcBorder, IntPtr pUIWindow, int fFrameWindow) { return S_OK; }
        /// <summary>
        /// S_FALSE means the key was not handled, so MSHTML processes it.
        /// </summary>
        int IDocHostUIHandler.TranslateAccelerator(IntPtr lpMsg, IntPtr pguidCmdGroup, int nCmdID) { return S_FALSE; }

        /// <summary>
        /// A null key with S_FALSE leaves MSHTML on its default option settings.
        /// </summary>
        int IDocHostUIHandler.GetOptionKeyPath(out string pchKey, int dw)
        {
            pchKey = null;
            return S_FALSE;
        }

        /// <summary>
        /// E_NOTIMPL makes MSHTML keep its own drop target.
        /// </summary>
        int IDocHostUIHandler.GetDropTarget(IntPtr pDropTarget, out IntPtr ppDropTarget)
        {
            ppDropTarget = IntPtr.Zero;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Replacing the host handler would otherwise cut off window.external. When
        /// ObjectForScripting is null, S_FALSE is returned and scripts get no external object.
        /// </summary>
        int IDocHostUIHandler.GetExternal(out object ppDispatch)
        {
            ppDispatch = browser.ObjectForScripting;
            return ppDispatch != null ? S_OK : S_FALSE;
        }

        /// <summary>
        /// S_FALSE leaves the URL unchanged, so no output string is allocated.
        /// </summary>
        int IDocHostUIHandler.TranslateUrl(int dwTranslate, string pchURLIn, out IntPtr ppchURLOut)
        {
            ppchURLOut = IntPtr.Zero;
            return S_FALSE;
        }

        /// <summary>
        /// S_FALSE keeps the original data object.
        /// </summary>
        int IDocHostUIHandler.FilterDataObject(IntPtr pDO, out IntPtr ppDORet)
        {
            ppDORet = IntPtr.Zero;
            return S_FALSE;
        }
    }

    /// <summary>
    /// Sequential layout with fields in native order, so the ref parameter in GetHostInfo marshals
    /// onto the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DOCHOSTUIINFO
    {
        public int cbSize;
        public int dwFlags;
        public int dwDoubleClick;
        public IntPtr pchHostCss;
        public IntPtr pchHostNS;
    }

    /// <summary>
    /// Because this is an IUnknown-based interface, the method order here must match the native
    /// vtable exactly. PreserveSig hands HRESULTs such as S_FALSE back as values rather than
    /// throwing.
    /// </summary>
    [ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        [PreserveSig] int ShowContextMenu(int dwID, IntPtr ppt, IntPtr pcmdtReserved, IntPtr pdispReserved);
        [PreserveSig] int GetHostInfo(ref DOCHOSTUIINFO info);
        [PreserveSig] int ShowUI(int dwID, IntPtr activeObject, IntPtr commandTarget, IntPtr frame, IntPtr doc);
        [PreserveSig] int HideUI();
        [PreserveSig] int UpdateUI();
        [PreserveSig] int EnableModeless(int fEnable);
        [PreserveSig] int OnDocWindowActivate(int fActivate);
        [PreserveSig] int OnFrameWindowActivate(int fActivate);
        [PreserveSig] int ResizeBorder(IntPtr prcBorder, IntPtr pUIWindow, int fFrameWindow);
        [PreserveSig] int TranslateAccelerator(IntPtr lpMsg, IntPtr pguidCmdGroup, int nCmdID);
        [PreserveSig] int GetOptionKeyPath([MarshalAs(UnmanagedType.LPWStr)] out string pchKey, int dw);
        [PreserveSig] int GetDropTarget(IntPtr pDropTarget, out IntPtr ppDropTarget);
        [PreserveSig] int GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);
        [PreserveSig] int TranslateUrl(int dwTranslate, [MarshalAs(UnmanagedType.LPWStr)] string pchURLIn, out IntPtr ppchURLOut);
        [PreserveSig] int FilterDataObject(IntPtr pDO, out IntPtr ppDORet);
    }

    /// <summary>
    /// Without PreserveSig, a failing HRESULT from SetUIHandler surfaces as a COMException in the
    /// LoadCompleted handler.
    /// </summary>
    [ComImport, Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomDoc
    {
        void SetUIHandler(IDocHostUIHandler pUIHandler);
    }
}
