using CefSharp;
using System;
using System.Linq;

namespace Belrevel.Lobby.Handler
{
    /// <summary>
    /// Keeps a game in its one window: new windows are not opened, and a page that opens one of
    /// the exit addresses, or closes itself, ends the game through ExitGame.
    /// </summary>
    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        private readonly string[] exitUrls;

        public event Action ExitGame;

        public CefLifeSpanHandler(string[] exitUrls)
        {
            this.exitUrls = exitUrls ?? new string[0];
        }

        public bool OnBeforePopup(string targetUrl)
        {
            // The exit addresses are kept lower case (WebGameWindow.OpenGame).
            var url = (targetUrl ?? string.Empty).ToLower();
            if (exitUrls.Any(s => url.Contains(s)))
            {
                ExitGame?.Invoke();
            }
            return true;
        }

        public bool DoClose()
        {
            ExitGame?.Invoke();
            return false;
        }
    }
}
