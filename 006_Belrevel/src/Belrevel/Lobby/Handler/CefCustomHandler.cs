using CefSharp;

namespace Belrevel.Lobby.Handler
{
    /// <summary>
    /// Keeps the browser's own context menu (back, reload, view source) out of game pages.
    /// </summary>
    public class CefCustomHandler : IContextMenuHandler
    {
        public bool OnBeforeContextMenu(string pageUrl)
        {
            return false;
        }
    }
}
