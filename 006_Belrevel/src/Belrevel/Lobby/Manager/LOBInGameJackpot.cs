/*
 * Keeps one LOBJackpotManager per jackpot code and forwards each manager's stepped value through
 * OnGameJackpotCallBack, tagged with that code. A code gets its manager on its first push, and
 * later pushes re-initialise that same manager. The dictionary is locked for init and clear.
 * CheckTimer ticks a snapshot outside the lock. StopAll empties the map, so ticks do nothing until
 * the next InitGamesJackpot.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belrevel.Lobby.Manager
{
    /// <summary>
    /// The per-game jackpots: one LOBJackpotManager for each jackpot code.
    /// </summary>
    public class LOBInGameJackpot
    {
        public event System.Action<string, long> OnGameJackpotCallBack;

        private readonly Dictionary<string, LOBJackpotManager> jackpots = new Dictionary<string, LOBJackpotManager>();

        /// <summary>
        /// The three arrays are read at the same index, so timeouts and values must be at least as
        /// long as codes.
        /// </summary>
        public void InitGamesJackpot(string[] codes, int[] timeouts, long[] values)
        {
            lock (jackpots)
            {
                for (int i = 0; i < codes.Length; i++)
                {
                    LOBJackpotManager jackpot;
                    if (!jackpots.TryGetValue(codes[i], out jackpot))
                    {
                        // Copied to a local so the lambda captures this code and not the loop
                        // index, which has moved on by the time a tick fires.
                        var code = codes[i];
                        jackpot = new LOBJackpotManager();
                        jackpot.OnMainJackpotCallback += value => OnGameJackpotCallBack?.Invoke(code, value);
                        jackpots.Add(code, jackpot);
                    }
                    // An existing manager is re-aimed from the value it shows now towards the new
                    // one.
                    jackpot.InitMainJackpot(timeouts[i], values[i]);
                }
            }
        }

        public void CheckTimer(int elapsedMs)
        {
            LOBJackpotManager[] all;
            lock (jackpots)
            {
                // Ticking the copy outside the lock means callbacks that wait on the UI thread
                // never hold the dictionary lock.
                all = jackpots.Values.ToArray();
            }
            foreach (var jackpot in all)
            {
                jackpot.CheckTimer(elapsedMs);
            }
        }

        public void StopAll()
        {
            lock (jackpots)
            {
                jackpots.Clear();
            }
        }
    }
}
