// Build bridge, not program code: placeholders for the members that core files (DownloadManager, ProcessManager) read from files still out of the build. Delete each one when its real file joins: App (App.xaml.cs, views issue), UpdateManager (UDP, networking issue), LiveGameWindow (views issue).
using System;
using System.Threading.Tasks;

namespace Belrevel.Lobby
{
    public partial class App
    {
        public static Belrevel.Lobby.Manager.UpdateManager UpdateManager;
    }

    public class LiveGameWindow
    {
        public bool IsClosed = true;

        public void Close()
        {
        }
    }
}

namespace Belrevel.Lobby.Manager
{
    public class UpdateManager : IDisposable
    {
        public Task UpdateGame(Model.GamePatch gamePatch, Action<Downloader.ProgressChangedEventArgs> reportProgress)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
