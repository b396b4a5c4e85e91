namespace Belrevel.Lobby.Manager
{
    public class UpdateManager : System.IDisposable
    {
        public System.Threading.Tasks.Task UpdateGame(Model.GamePatch gamePatch, System.Action<Downloader.ProgressChangedEventArgs> reportProgress) { throw new System.NotSupportedException(); }
        public UpdateManager(object a, object b, object c, object d, object e, object f) { }
        public void Dispose() { }
    }
}
