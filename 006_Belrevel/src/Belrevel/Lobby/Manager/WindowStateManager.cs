/*
 * Static wrappers over user32 window calls, used for the lobby and the games' windows. Full-screen
 * mode hides the taskbar, found by its window class "Shell_TrayWnd", and disabling the mode shows
 * it again. The other methods focus, show, strip or resize a window given by handle. None of them
 * checks the return values.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrevel.Lobby.Manager
{
    /// <summary>
    /// Window calls of the lobby and its games (user32). Full-screen mode hides the taskbar; it is
    /// shown again when the mode is disabled, as on exit.
    /// </summary>
    public static class WindowStateManager
    {
        /// <summary>
        /// These are the standard Win32 values for the style index, style bits, show commands,
        /// screen metrics and SetWindowPos flags used below.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_CAPTION = 0x00C00000;
        const int WS_THICKFRAME = 0x00040000;
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;
        const int SW_RESTORE = 9;
        const int SM_CXSCREEN = 0;
        const int SM_CYSCREEN = 1;
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOZORDER = 0x0004;
        const uint SWP_FRAMECHANGED = 0x0020;
        const uint SWP_SHOWWINDOW = 0x0040;

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int index, int value);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int index);

        public static void EnableFullScreenMode()
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_HIDE);
        }

        public static void DisableFullScreenMode()
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_SHOW);
        }

        /// <summary>
        /// A minimised window is restored first, so bringing it to the front also makes it visible.
        /// </summary>
        public static void FocusWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindow(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);
        }

        public static IntPtr GetCurrentActiveWindow()
        {
            return GetForegroundWindow();
        }

        /// <summary>A game reports its window and the ShowWindow command to apply to it.</summary>
        public static void HandleWindowStateChange(long windowPointer, int state)
        {
            // The game's state is passed through unchanged as the ShowWindow command; for example
            // 0 hides the window and 9 restores it.
            ShowWindow(new IntPtr(windowPointer), state);
        }

        public static void SetWindowBorderLess(IntPtr hWnd)
        {
            // Only the caption and sizing-frame bits are cleared. All other style bits are kept as
            // read.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~(WS_CAPTION | WS_THICKFRAME));
            // SWP_FRAMECHANGED makes the new style take effect. NOSIZE, NOMOVE and NOZORDER keep
            // the window's place, size and z-order, so the zero arguments are ignored.
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_FRAMECHANGED | SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER);
        }

        /// <summary>Covers the primary screen.</summary>
        public static void SetWindowFullScreen(IntPtr hWnd)
        {
            // The window is placed at 0,0 with the primary screen's width and height (metrics 0
            // and 1). Because SWP_NOZORDER is not given, the zero insert-after handle puts it on
            // top of the z-order.
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, GetSystemMetrics(SM_CXSCREEN), GetSystemMetrics(SM_CYSCREEN), SWP_SHOWWINDOW | SWP_FRAMECHANGED);
        }
    }
}
