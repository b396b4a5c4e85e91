using System;

namespace Belrevel.Lobby.Manager
{
    /// <summary>
    /// Moves the shown lobby jackpot towards the last pushed value over the push's timeout,
    /// one step per timer tick.
    /// </summary>
    public class LOBJackpotManager
    {
        public event Action<long> OnMainJackpotCallback;

        private readonly object objLock = new object();
        private long from, to, current;
        private int elapsed, duration;
        private bool running;

        /// <summary>
        /// The first value is shown at once; later ones are reached after timeoutSec seconds.
        /// </summary>
        public void InitMainJackpot(float timeoutSec, long value)
        {
            lock (objLock)
            {
                from = current == 0 ? value : current;
                to = value;
                elapsed = 0;
                duration = Math.Max(1, (int)(timeoutSec * 1000));
                running = true;
            }
        }

        public void CheckTimer(int elapsedMs)
        {
            long value;
            lock (objLock)
            {
                if (!running)
                {
                    return;
                }
                elapsed = Math.Min(duration, elapsed + elapsedMs);
                current = from + (long)((to - from) * ((double)elapsed / duration));
                running = elapsed < duration;
                value = current;
            }
            OnMainJackpotCallback?.Invoke(value);
        }
    }
}
