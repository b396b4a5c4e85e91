using System;
using System.Threading.Tasks;
using Belrevel.Lobby.Core.UDP;

namespace Belrevel.Lobby.Manager
{
    /// <summary>
    /// Game packages from the update peers of the local network, found through the
    /// NetworkDataService. Only App.InitializeUDPBroadcast creates it, and no build defines the
    /// symbols that compile its call, so App.UpdateManager stays null and DownloadManager takes
    /// the cloud download. The peers' transfer protocol is not known: UpdateGame fails.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        public UpdateManager(NetworkDataService networkDataService, string launcherApplicationKey, string appsFilePath, string gamesFilePath, string appsExtractPath, string gamesExtractPath)
        {
        }

        public Task UpdateGame(Model.GamePatch gamePatch, Action<Downloader.ProgressChangedEventArgs> reportProgress)
        {
            return Task.Run(() => { throw new NotSupportedException("No update peer protocol for " + gamePatch.Code); });
        }

        /// <summary>App disposes the NetworkDataService itself.</summary>
        public void Dispose()
        {
        }
    }
}
