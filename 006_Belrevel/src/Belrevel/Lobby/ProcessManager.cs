/*
 * Starts game executables, keeps track of them while they run, and shuts them down. All of this
 * works through shared static lists that are guarded by one lock object. TryToStartGame launches a
 * process and records it in gameProcesses. A 500 ms timer from StartProcessManagerTimer then
 * prunes games that have exited: it disposes their tracking clients, deletes their cleanup folders
 * and drops live windows that have closed. CanPlayGame caps concurrent play by adding tracked
 * games, open live windows and pending clicks and comparing the sum with MaxGameCounter.
 * KillAllProcess ends extraction processes, games and live windows, then retries folders that
 * could not be deleted.
 */
using NLog;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belrevel.Lobby
{
    public static class ProcessManager
    {
        #region Private Fields

        /// <summary>
        /// Fallback cap, used when the session setting holds no MaxGameCounter value.
        /// </summary>
        private const int maxGameCounter = 3;

        /// <summary>
        /// Fallback number of timer ticks between full-screen refreshes, used when the setting has
        /// no value.
        /// </summary>
        private const int refreshTimeThreshold = 3;

        /// <summary>
        /// Only one timer is kept: StartProcessManagerTimer disposes any existing one before
        /// creating another, and StopProcessManagerTimer disposes it and sets it to null.
        /// </summary>
        private static Timer processTimer;
        #endregion

        /// <summary>
        /// Games recorded by TryToStartGame. The timer removes an entry once its process has exited
        /// or no process with its name remains. Reads and writes happen under objLock.
        /// </summary>
        public static List<GameProcess> gameProcesses = new List<GameProcess>();
        /// <summary>
        /// Extraction processes. KillAllProcess kills those still running and then empties the
        /// list.
        /// </summary>
        public static List<Process> extractGameProcesses = new List<Process>();
        /// <summary>
        /// Open live game windows. They count toward CanPlayGame and are removed by the timer once
        /// IsClosed is true.
        /// </summary>
        public static Dictionary<string, LiveGameWindow> liveGameWindow = new Dictionary<string, LiveGameWindow>();
        /// <summary>
        /// One tracking client per game. RemoveTrackingClient finds an entry by comparing
        /// GameInfo.Code with the game code.
        /// </summary>
        public static Dictionary<GameInfo, ClientTracking> TrackingClient = new Dictionary<GameInfo, ClientTracking>();
        public static Queue<DownloadManager> DownloadManager = new Queue<DownloadManager>();
        /// <summary>
        /// Folders whose deletion threw in DeleteGameData. RetryToDeleteFolder tries them again at
        /// the end of KillAllProcess.
        /// </summary>
        private static List<string> RetryDeleteFolder = new List<string>();

        /// <summary>
        /// Shared lock for gameProcesses, clickCounter, window lookups and the whole timer
        /// callback.
        /// </summary>
        private static object objLock = new object();
        /// <summary>
        /// Clicks added by IncreaseClickCounter and not yet taken back by DecreaseClickCounter.
        /// They reserve slots in CanPlayGame before a game process exists.
        /// </summary>
        private static int clickCounter = 0;

        /// <summary>
        /// A null nullable setting falls back to the constant. For example, a setting of 5 allows
        /// five concurrent games, while no setting allows 3.
        /// </summary>
        public static int MaxGameCounter => SessionData.LOBSetting.MaxGameCounter != null ? SessionData.LOBSetting.MaxGameCounter.Value : maxGameCounter;

        /// <summary>
        /// Same fallback rule as MaxGameCounter, here for the tick interval used by the timer's
        /// full-screen refresh.
        /// </summary>
        public static int RefreshTimeThreshold => SessionData.LOBSetting.RefreshTimeThreshold != null ? SessionData.LOBSetting.RefreshTimeThreshold.Value : refreshTimeThreshold;

        /// <summary>
        /// Runs the whole start under objLock, so the timer cannot prune gameProcesses in the
        /// middle of an add. It returns (true, Success) only when the executable exists and no step
        /// throws. A missing file or any exception returns (false, StartGameFailed), and no entry
        /// is added to gameProcesses.
        /// </summary>
        public static KeyValuePair<bool, StartGameStatus> TryToStartGame(GameProcess process)
        {
            lock (objLock)
            {
                if (File.Exists(process.ExtPath))
                {
                    try
                    {
                        Logger.Info(@"start game in " + process.GameCode + " " + SessionData.ScreenMode + " mode");
                        // The arguments are the publisher, both loading-logo paths and the screen
                        // mode as an integer, separated by spaces. Reading the logo path
                        // properties also creates their folders.
                        ProcessStartInfo processInfo = new ProcessStartInfo(process.ExtPath)
                        {
                            Arguments = $"{Setting.Publisher} {Setting.AppLoadingMainLogoPath} {Setting.AppLoadingSubLogoPath} {(int)SessionData.ScreenMode}"
                        };

                        Process gameProcess = Process.Start(processInfo);
                        // A new record copies the request's paths, code and cleanup folders and
                        // adds the live Process handle that the timer polls.
                        GameProcess newGameProcess = new GameProcess()
                        {
                            DataPath = process.DataPath,
                            ExtPath = process.ExtPath,
                            GameCode = process.GameCode,
                            Process = gameProcess,
                            CleanUpFolder = process.CleanUpFolder
                        };

                        // The borderless style is applied in every mode; the full-screen switch
                        // happens only when the session is in FullScreen mode.
                        WindowStateManager.SetWindowBorderLess(gameProcess.MainWindowHandle);
                        if (SessionData.ScreenMode == Model.ScreenMode.FullScreen)
                        {
                            Logger.Debug($"Switch FullScreen {gameProcess.MainWindowTitle}");
                            WindowStateManager.SetWindowFullScreen(gameProcess.MainWindowHandle);
                        }

                        gameProcesses.Add(newGameProcess);
                        Logger.Debug("Game Name " + newGameProcess.GameCode + " Prod " + newGameProcess.Process.MainWindowHandle + " Title " + newGameProcess.Process.ProcessName);
                    }
                    catch (Exception e)
                    {
                        Logger.Debug($"Start game {process.GameCode} failed");
                        Logger.Error(e);
                        return new KeyValuePair<bool, StartGameStatus>(false, StartGameStatus.StartGameFailed);
                    }
                }
                else
                {
                    Logger.Debug($"File {process.ExtPath} not existed");
                    return new KeyValuePair<bool, StartGameStatus>(false, StartGameStatus.StartGameFailed);
                }
            }
            return new KeyValuePair<bool, StartGameStatus>(true, StartGameStatus.Success);
        }

        /// <summary>
        /// Does nothing when no tracked game matches the code or the game's window handle is zero.
        /// </summary>
        public static void FocusGame(string gameCode)
        {
            IntPtr gameMainWindowHandler = GetGameMainWindowHandler(gameCode);
            if (gameMainWindowHandler != IntPtr.Zero)
            {
                WindowStateManager.FocusWindow(gameMainWindowHandler);
            }
        }

        /// <summary>
        /// Same lookup as FocusGame. It silently skips games that are not tracked or have no main
        /// window yet.
        /// </summary>
        public static void SetGameFullScreen(string gameCode)
        {
            IntPtr gameMainWindowHandler = GetGameMainWindowHandler(gameCode);

            if (gameMainWindowHandler != IntPtr.Zero)
            {
                Logger.Info($"set game {gameCode} in fullscreen mode");
                WindowStateManager.SetWindowFullScreen(gameMainWindowHandler);
            }
        }

        /// <summary>
        /// The callback captures counter and processes, so both persist across ticks and reset only
        /// when the timer is recreated. The timer fires immediately and then every 500 ms.
        /// </summary>
        public static void StartProcessManagerTimer()
        {
            if (processTimer != null)
            {
                processTimer.Dispose();
                processTimer = null;
            }

            int counter = 0;
            List<Process> processes = new List<Process>();

            processTimer = new Timer((object o) =>
            {
                lock (objLock)
                {
                    try
                    {
                        // Collects this tick's running processes for the periodic full-screen
                        // refresh below.
                        processes.Clear();
                        // Iterates backwards so that RemoveAt(j) never shifts entries that have
                        // not been visited yet.
                        for (int j = gameProcesses.Count - 1; j >= 0; j--)
                        {
                            if (gameProcesses[j].Process.HasExited)
                            {
                                // When the luckydraw game exits, focus goes back to the window
                                // saved in SessionData.PrevWindow. The saved handle is then zeroed
                                // so it is restored only once.
                                if (gameProcesses[j].GameCode.Equals("luckydraw", StringComparison.InvariantCultureIgnoreCase) && SessionData.PrevWindow != IntPtr.Zero)
                                {
                                    // The handle is copied to a local first, so the task still has
                                    // it after SessionData.PrevWindow is cleared on the next line.
                                    IntPtr hwnd = SessionData.PrevWindow;
                                    Task.Factory.StartNew(() =>
                                    {
                                        WindowStateManager.FocusWindow(hwnd);
                                    });
                                    SessionData.PrevWindow = IntPtr.Zero;
                                }
                                // Tracking cleanup and folder deletion run before RemoveAt,
                                // because both read gameProcesses[j].
                                RemoveTrackingClient(gameProcesses[j].GameCode);
                                DeleteGameData(gameProcesses[j]);
                                gameProcesses.RemoveAt(j);
                            }
                            else
                            {
                                // if parent process exist, check its child existing or not
                                Process[] p = Process.GetProcessesByName(gameProcesses[j].Process.ProcessName);
                                // GetProcessesByName matches by name only. A game counts as gone
                                // when no process with that name is left, even if its own Process
                                // object has not reported exit.
                                if (p == null || p.Length == 0)
                                {
                                    RemoveTrackingClient(gameProcesses[j].GameCode);
                                    Logger.Debug("Game Name " + gameProcesses[j].GameCode
                                        + " Prod " + gameProcesses[j].Process.MainWindowHandle
                                        + " Title " + gameProcesses[j].Process.ProcessName);

                                    DeleteGameData(gameProcesses[j]);
                                    gameProcesses.RemoveAt(j);
                                }
                                else
                                {
                                    // Every process with the game's name is collected, so one game
                                    // can add several entries.
                                    processes.AddRange(p);
                                }
                            }
                        }
                        // refresh game status from time to time to avoid un-blocking taskbar after user loss focus on fullscreen window
                        if (++counter >= RefreshTimeThreshold)
                        {
                            // With the default threshold of 3 and a 500 ms period, luckydraw
                            // windows are forced back to full screen about every 1.5 s.
                            counter = 0;
                            for (int j = 0; j < processes.Count; j++)
                            {
                                // This compares the process name, not the game code, against
                                // "luckydraw".
                                if (processes[j].ProcessName.Equals("luckydraw", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    WindowStateManager.SetWindowFullScreen(processes[j].MainWindowHandle);
                                }
                            }
                        }
                        // ToArray takes a snapshot, so entries can be removed from the dictionary
                        // without changing it during enumeration.
                        KeyValuePair<string, LiveGameWindow>[] items = liveGameWindow.Where((KeyValuePair<string, LiveGameWindow> x) => x.Value.IsClosed).ToArray();
                        for (int i = 0; i < items.Length; i++)
                        {
                            liveGameWindow.Remove(items[i].Key);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception abandons the rest of this tick; the next tick starts the
                        // scan again.
                        Logger.Debug($"Process has been exited");
                        Logger.Error(ex);
                    }
                }
            }, null, 0, 500);
        }

        /// <summary>
        /// Returns the foreground window if it belongs to the launcher or to a tracked game.
        /// Otherwise it returns the newest game's window, or the launcher's window when no games
        /// are tracked.
        /// </summary>
        public static IntPtr GetCurrentActiveWindow()
        {
            IntPtr activeWindow = WindowStateManager.GetCurrentActiveWindow();
            IntPtr launcherWindow = Process.GetCurrentProcess().MainWindowHandle;
            Logger.Debug($"Current Window Handler {launcherWindow} = active window {activeWindow} -- Name {Process.GetCurrentProcess().MainWindowTitle}");
            if (activeWindow == launcherWindow)
            {
                return activeWindow;
            }
            // The timer removes exited games under the same lock.
            lock (objLock)
            {
                for (int i = 0; i < gameProcesses.Count; i++)
                {
                    // Refresh drops cached process data so MainWindowHandle is read again.
                    gameProcesses[i].Process.Refresh();
                    if (activeWindow == gameProcesses[i].Process.MainWindowHandle)
                    {
                        Logger.Debug($"Active window {activeWindow} -- Name {gameProcesses[i].Process.MainWindowTitle}");
                        return activeWindow;
                    }
                }
                if (gameProcesses.Count > 0)
                {
                    // The last entry is the most recent start, because TryToStartGame appends to
                    // the list.
                    return gameProcesses.Last().Process.MainWindowHandle;
                }
            }
            return launcherWindow;
        }

        /// <summary>
        /// Takes the first case-insensitive code match under the lock. Refresh and the handle read
        /// happen after the lock is released.
        /// </summary>
        private static IntPtr GetGameMainWindowHandler(string gameCode)
        {
            GameProcess gameProcess;
            lock (objLock)
            {
                gameProcess = gameProcesses.Select((GameProcess x) => x)
                                           .Where((GameProcess x) => x.GameCode
                                           .Equals(gameCode, StringComparison.InvariantCultureIgnoreCase))
                                           .FirstOrDefault();
            }
            if (gameProcess != null)
            {
                gameProcess.Process.Refresh();
                return gameProcess.Process.MainWindowHandle;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// The match on Code is exact and case-sensitive. With no match, the default pair has a
        /// null key and nothing happens. A match resets RestartCounter to 0, disposes the client
        /// and removes the entry.
        /// </summary>
        private static void RemoveTrackingClient(string gameCode)
        {
            KeyValuePair<GameInfo, ClientTracking> clientTracking = TrackingClient.Where(x => x.Key.Code == gameCode).FirstOrDefault();
            if (clientTracking.Key != null && clientTracking.Value != null)
            {
                clientTracking.Key.RestartCounter = 0;
                clientTracking.Value.Dispose();
                TrackingClient.Remove(clientTracking.Key);
            }
        }

        /// <summary>
        /// Retries each recorded folder. A failure is logged and the path stays in the list.
        /// </summary>
        private static void RetryToDeleteFolder()
        {
            foreach (var p in RetryDeleteFolder)
            {
                if (Directory.Exists(p))
                {
                    try
                    {
                        Directory.Delete(p, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug($"Retry delete folder failed: {p}");
                        Logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each cleanup folder recursively. A failure queues the path in RetryDeleteFolder,
        /// and the loop carries on with the next folder.
        /// </summary>
        private static void DeleteGameData(GameProcess g)
        {
            foreach (var p in g.CleanUpFolder)
            {
                try
                {
                    if (Directory.Exists(p))
                    {
                        Directory.Delete(p, true);
                    }
                }
                catch (Exception ex)
                {
                    lock (RetryDeleteFolder)
                    {
                        RetryDeleteFolder.Add(p);
                    }
                    Logger.Debug($"DeleteGameData failed {g.GameCode}--{p}");
                    Logger.Error(ex);
                }
            }
        }

        public static void StopProcessManagerTimer()
        {
            if (processTimer != null)
            {
                processTimer.Dispose();
                processTimer = null;
            }
        }

        /// <summary>
        /// For example, with a cap of 3, one running game, one live window and one pending click
        /// sum to 3, which is not below 3, so the result is false.
        /// </summary>
        public static bool CanPlayGame
        {
            get
            {
                lock (objLock)
                {
                    return gameProcesses.Count + liveGameWindow.Count + clickCounter < MaxGameCounter;
                }
            }
        }

        public static void IncreaseClickCounter()
        {
            lock (objLock)
            {
                clickCounter++;
            }
        }

        /// <summary>
        /// Never goes below zero, so an extra decrease has no effect.
        /// </summary>
        public static void DecreaseClickCounter()
        {
            lock (objLock)
            {
                if (clickCounter > 0)
                {
                    clickCounter--;
                }
            }
        }

        public static void ResetCounter()
        {
            clickCounter = 0;
        }

        /// <summary>
        /// Extraction processes go first. Games are killed in parallel, and each one is waited on
        /// before its folders are deleted. Live windows are then closed and tracking clients
        /// disposed.
        /// </summary>
        public static void KillAllProcess()
        {
            if (extractGameProcesses != null && extractGameProcesses.Count > 0)
            {
                for (int i = 0; i < extractGameProcesses.Count; i++)
                {
                    if (!extractGameProcesses[i].HasExited)
                    {
                        try
                        {
                            extractGameProcesses[i].Kill();
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug($"Exception when killing extract process");
                            Logger.Error(ex);
                        }
                    }
                }
                extractGameProcesses.Clear();
            }
            Parallel.ForEach(gameProcesses, (GameProcess p) =>
            {
                if (p.Process != null)
                {
                    try
                    {
                        if (!p.Process.HasExited)
                        {
                            p.Process.Kill();
                            p.Process.WaitForExit();
                        }
                        DeleteGameData(p);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug($"Exception when killing game {p.GameCode} process");
                        Logger.Error(ex);
                    }
                }
            });
            foreach (var liveGame in liveGameWindow)
            {
                if (!liveGame.Value.IsClosed)
                {
                    try
                    {

                        liveGame.Value.Close();

                    }
                    catch(Exception ex)
                    {
                        Logger.Debug($"Exception when close live games");
                        Logger.Error(ex);
                    }
                
                }

            }

            liveGameWindow.Clear();
            foreach (var tracking in TrackingClient)
            {
                if (tracking.Value != null)
                {
                    tracking.Value.Dispose();
                }
            }
            TrackingClient.Clear();
            // Runs last so that folders which failed to delete in the parallel pass above get
            // another attempt.
            RetryToDeleteFolder();
        }
    }
}
