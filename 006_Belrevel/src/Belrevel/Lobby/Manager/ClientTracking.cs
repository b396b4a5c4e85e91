using Belrevel.Common;
using Belrevel.Lobby.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belrevel.Lobby.Manager
{
    /// <summary>
    /// Watches a started game until its first points report, which disposes the tracker. A game
    /// that sends none within InitTimeout counts a restart, is asked to quit and is reported by
    /// OnCLientInitFailure.
    /// </summary>
    public class ClientTracking : IDisposable
    {
        public static TimeSpan InitTimeout = TimeSpan.FromSeconds(60);

        public PipeClient client;
        public CancellationTokenSource CancelTokenSource { get; } = new CancellationTokenSource();
        public event Action<GameInfo> OnCLientInitFailure;

        private readonly GameInfo gameInfo;

        public ClientTracking(PipeClient client, GameInfo gameInfo)
        {
            this.client = client;
            this.gameInfo = gameInfo;
            Task.Delay(InitTimeout, CancelTokenSource.Token).ContinueWith(t => OnTimeout(), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void OnTimeout()
        {
            gameInfo.RestartCounter++;
            Logger.Debug($"Game {gameInfo.Code} sent no points in time ({gameInfo.RestartCounter} of {Setting.MaxRetryTime})");
            try
            {
                client.SendQuit();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            OnCLientInitFailure?.Invoke(gameInfo);
        }

        public void Dispose()
        {
            CancelTokenSource.Cancel();
        }
    }
}
