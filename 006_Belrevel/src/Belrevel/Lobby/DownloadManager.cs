/*
 * Prepares a game for launch: it works out where the game's packed archive and install folder
 * live, gets the archive from the cloud or the update manager, unpacks it with an external
 * extractor process and returns a GameProcess describing the result. ProcessGame builds a
 * StartGameInfo path set and clears stale unpacked folders. It then returns an unstarted task that
 * downloads, falls back to the newest archive already on disk, extracts into the install folder
 * and trims old archives; when asked, it also unpacks the data, asset and shared plugin archives.
 * ExtractGame is the one entry point to the extractor and records each process it starts, so that
 * Dispose, through CancelDownLoad, can cancel the shared token and kill them. Errors inside the
 * task are logged and reported through GameProcess.ErrorMessage rather than faulting the task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belrevel.Lobby
{
    public class DownloadManager : IDisposable
    {
        /// <summary>
        /// Number of archives per game that CleanPreviousVersion keeps when the lobby setting
        /// TotalKeptPreviousVersion has no value.
        /// </summary>
        private const int DEFAULT_KEPT_PREVIOUS_VERSION = 2;
        /// <summary>
        /// Extension of every packed file handled here. It is also upper-cased into the archive
        /// folder name, so "dat" gives the folder prefix "DAT".
        /// </summary>
        public static readonly string ZIP_EXTENSION = "dat";
        /// <summary>
        /// Set to the GameInfo passed to the most recent ProcessGame call, before that call's task
        /// runs.
        /// </summary>
        public Model.GameInfo GameQueue = null;

        /// <summary>
        /// Supplied by the owner and shared. ProcessGame passes its token to the task, ExtractGame
        /// checks it before starting, and CancelDownLoad cancels it, which affects every holder of
        /// the same source.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        /// <summary>
        /// Created anew by each run of the task; CancelDownLoad disposes whichever instance is
        /// current.
        /// </summary>
        private Downloader.Downloader downloader = null;

        /// <summary>
        /// Every extractor process started by ExtractGame. Access is guarded by locking the list
        /// itself, because the task thread adds to it while Dispose may iterate it. Entries are
        /// never removed, so CancelDownLoad skips those that have already exited.
        /// </summary>
        List<Process> processes = new List<Process>();

        public DownloadManager(CancellationTokenSource cancelTokenSource)
        {
            this.cancelTokenSource = cancelTokenSource;
        }

        /// <summary>
        /// Stops all work in three steps: it cancels the token so pending checks bail out, disposes
        /// the downloader, and kills running extractors. A failing Kill is logged for that process
        /// only, so the remaining processes are still tried.
        /// </summary>
        private void CancelDownLoad()
        {
            if (cancelTokenSource != null && !cancelTokenSource.IsCancellationRequested)
            {
                cancelTokenSource.Cancel();
            }

            if (downloader != null)
                downloader.Dispose();

            lock (processes)
            foreach (var p in processes)
            {
                try
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug($"Kill extract process");
                    Logger.Error(ex);
                }

            }
        }

        /// <summary>
        /// A shared plugin archive to unpack. DLLName is the file name under
        /// Setting.AppCommonDataPath, and Key is passed to the extractor in place of the game key.
        /// </summary>
        private class CommonDLLInfo
        {
            public string DLLName;
            public string Key;
        }

        /// <summary>
        /// Holds every path one game needs, derived from a GameInfo by one of two initializers.
        /// ProcessGame may re-initialize it with an older version.
        /// </summary>
        private class StartGameInfo
        {
            public string sPath;
            public string zipFolder;
            public string sZipName;
            public string sZipTarget;

            public string sUnity3dPath;
            public string sUnityDataPath;
            public string sUnityDataTarget;
            public string sUnityAssetsPath;
            public string sUnityAssetsTarget;

            public string sZipPath;

            /// <summary>
            /// Standard layout: the install folder is named header_version, so each version unpacks
            /// separately. For GameHeader "A,B" the exe is {target}\A\B.exe and the data archives
            /// are {target}\B\B_Data\mData.dat and mData1.dat. With a single part "A", both names
            /// are A.
            /// </summary>
            public void Initialize(Model.GameInfo gi)
            {
                sPath = Setting.AppDataPath;
                zipFolder = $@"{sPath}\{$"{ZIP_EXTENSION.ToUpper()}{Setting.Publisher.ToUpper()}"}";
                sZipName = $@"{gi.MutexName}_{gi.Version}.{ZIP_EXTENSION}";
                gi.CheckDownloadURL();

                string zipTargetName = $"{gi.GameHeader}_{gi.Version}";
                sZipTarget = $@"{Setting.AppDataFilePath}\{zipTargetName}";

                // Splits into at most two parts, so "A,B,C" gives parent "A" and child "B,C". An
                // empty header gives no parts, and First then throws.
                string[] headStack = gi.GameHeader.Split(new[] { ',' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string headParent = headStack.First();
                string headChild = headStack.Skip(1).FirstOrDefault() ?? headStack.First();

                sUnity3dPath = $@"{sZipTarget}\{headParent}\{headChild}.exe";
                sUnityDataPath = $@"{sZipTarget}\{headChild}\{headChild}_Data\mData.{ZIP_EXTENSION}";
                sUnityDataTarget = $@"{sZipTarget}\{headChild}\{headChild}_Data";
                sUnityAssetsPath = $@"{sZipTarget}\{headChild}\{headChild}_Data\mData1.{ZIP_EXTENSION }";
                sUnityAssetsTarget = $@"{sZipTarget}\{headChild}\{headChild}_Data";
                sZipPath = $@"{zipFolder}\{sZipName}";
            }

            /// <summary>
            /// Live-game layout: the install folder is AppDataFilePath\parent with no version in
            /// its name, so all versions share one folder. sZipTarget ends up as the exe's
            /// directory, which is that same folder. The data, asset and target paths are left
            /// null.
            /// </summary>
            public void InitializeLiveGame(Model.GameInfo gi)
            {
                sPath = Setting.AppDataPath;
                zipFolder = $@"{sPath}\{$"{ZIP_EXTENSION.ToUpper()}{Setting.Publisher.ToUpper()}"}";
                sZipName = $"{gi.MutexName}_{gi.Version}.{ZIP_EXTENSION}";
                gi.CheckDownloadURL();

                string[] headStack = gi.GameHeader.Split(new[] { ',' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string headParent = headStack.First();
                string headChild = headStack.Skip(1).FirstOrDefault() ?? headStack.First();

                sZipTarget = $@"{Setting.AppDataFilePath}\{headParent}";
                sUnity3dPath = $@"{sZipTarget}\{headChild}.exe";
                sZipTarget = Path.GetDirectoryName(sUnity3dPath);
                sZipPath = $@"{zipFolder}\{sZipName}";
            }
        }

        /// <summary>
        /// Selects shared plugin archives for a game code from the lobby settings. Exclude is
        /// checked first and wins; a null Include admits every game, otherwise only listed codes
        /// pass. For example, Exclude ["g1"] with Include ["g1","g2"] admits only g2. The method
        /// never returns null: an absent or empty setting gives an empty list.
        /// </summary>
        private List<CommonDLLInfo> CheckExtractCommon(string gameCode)
        {
            List<CommonDLLInfo> infos = new List<CommonDLLInfo>();

            if (Model.SessionData.LOBSetting.Common == null || Model.SessionData.LOBSetting.Common.Count == 0)
                return infos;

            foreach (KeyValuePair<string, Model.LOBCommon> dllInfo in Model.SessionData.LOBSetting.Common)
            {
                if (dllInfo.Value.Exclude != null && dllInfo.Value.Exclude.Contains(gameCode))
                    continue;
                if (dllInfo.Value.Include != null)
                {
                    if (!dllInfo.Value.Include.Contains(gameCode))
                        continue;
                }

                infos.Add(new CommonDLLInfo()
                {
                    DLLName = dllInfo.Key,
                    Key = dllInfo.Value.Key
                });
            }

            return infos;
        }

        /// <summary>
        /// Runs the external extractor and feeds it three lines on standard input, in this order:
        /// source path, target path, key. A key given as an argument overrides the game's own key.
        /// Failures are logged and never rethrown; the result tells whether extraction succeeded.
        /// </summary>
        public bool ExtractGame(Model.GameInfo gameInfo, string zipFilePath, string extractTargetPath, string key = null)
        {
            // Once the token is cancelled, no extractor is started and the result is false.
            if (!cancelTokenSource.IsCancellationRequested)
            {

                try
                {
                    string sEXEExtractor = $@"{Setting.ExtractorPath}\extractor.exe";

                    var extPSI = new ProcessStartInfo(sEXEExtractor)
                    {
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        WorkingDirectory = Setting.ExtractorPath
                    };

                    var ExtractProc = Process.Start(extPSI);
                    // Registered before any input is written, so CancelDownLoad can kill it while
                    // it runs.
                    lock (processes)
                        processes.Add(ExtractProc);
                    // Standard output is drained so that the extractor never blocks on a full pipe.
                    ExtractProc.BeginOutputReadLine();
                    ExtractProc.StandardInput.WriteLine(zipFilePath);
                    ExtractProc.StandardInput.WriteLine(extractTargetPath);
                    if (string.IsNullOrEmpty(key))
                        ExtractProc.StandardInput.WriteLine(gameInfo.GameKey);
                    else
                        ExtractProc.StandardInput.WriteLine(key);

                    // Blocks the calling thread until the extractor exits. Any text on standard
                    // error counts as failure; the exit code is not consulted.
                    ExtractProc.WaitForExit();

                    string errorDecompressFile = ExtractProc.StandardError.ReadToEnd();

                    if (!string.IsNullOrEmpty(errorDecompressFile))
                    {
                        ExtractProc.Kill();
                        throw new Exception("Error extracting...");
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Removes a folder if it exists. Without subfolders the delete is non-recursive, which
        /// throws if files remain. Every failure is logged and swallowed, so callers cannot tell
        /// whether the folder was removed.
        /// </summary>
        public void DeleteFolder(string folder)
        {

            if (Directory.Exists(folder))
            {
                string[] directories = Directory.GetDirectories(folder);
                try
                {
                    if (directories == null || directories.Length == 0)
                        Directory.Delete(folder, false);
                    else
                        Directory.Delete(folder, true);
                }
                catch (Exception ex)
                {
                    Logger.Debug($"Delete folder {folder} failed");
                    Logger.Error(ex);
                }

            }
        }

        /// <summary>
        /// Returns an unstarted task, which the caller must Start. Path setup and stale-folder
        /// cleanup run synchronously before that. If the token is cancelled before the task starts,
        /// the task ends cancelled and its body never runs. With extract false, the returned
        /// GameProcess carries no paths.
        /// </summary>
        public Task<Model.GameProcess> ProcessGame(
            Model.GameInfo gi,
            bool extract,
            Action<Downloader.ProgressChangedEventArgs> reportProcess = null
        )
        {
            StartGameInfo si = new StartGameInfo();

            // A header containing the live group selects the shared-folder layout.
            if (gi.GameHeader.Contains(Setting.LiveGameGroup))
                si.InitializeLiveGame(gi);
            else
                si.Initialize(gi);

            GameQueue = gi;

            Model.GameProcess newProcess = new Model.GameProcess();

            // Before unpacking, old Managed* folders beside a present data archive are deleted, so
            // the later extraction writes into a clean location; a failure on one folder is logged
            // and the loop moves on. For live games these paths are null, File.Exists returns
            // false and nothing is deleted.
            if (File.Exists(si.sUnityDataPath) && Directory.Exists(si.sUnityDataTarget))
            {
                string[] managedDirs = System.IO.Directory.GetDirectories(si.sUnityDataTarget, StaticData.Managed + "*");
                if (managedDirs != null && managedDirs.Length != 0)
                {
                    for (var i = 0; i < managedDirs.Length; i++)
                    {
                        try
                        {
                            Directory.Delete(managedDirs[i], true);
                        }
                        catch (Exception e)
                        {
                            Logger.Debug("Exception in clearning Managed folder r");
                            Logger.Error(e);
                        }
                    }
                }
            }

            // Does the same for Asset* folders when the asset archive exists; the data and asset
            // targets are the same folder.
            if (File.Exists(si.sUnityAssetsPath) && Directory.Exists(si.sUnityAssetsTarget))
            {
                string[] asetsDir = System.IO.Directory.GetDirectories(si.sUnityDataTarget, StaticData.Asset + "*");
                if (asetsDir != null && asetsDir.Length != 0)
                {
                    for (var i = 0; i < asetsDir.Length; i++)
                    {
                        try
                        {
                            Directory.Delete(asetsDir[i], true);
                        }
                        catch (Exception e)
                        {
                            Logger.Debug("Exception in clearning asset folder");
                            Logger.Error(e);
                        }
                    }
                }
            }

            Task<Model.GameProcess> newDownloadTask = new Task<Model.GameProcess>(() =>
            {
                try
                {
                    downloader = new Downloader.Downloader();
                    Logger.Debug($"Enable download from cloud {Model.SessionData.LOBSetting.EnableDownloadFromCloud}");
                    if (Model.SessionData.LOBSetting.EnableDownloadFromCloud)
                    {
                        if (reportProcess != null)
                        {
                            // Each progress event also copies the token state into
                            // downloader.Cancel, so a cancellation is seen at the next report.
                            downloader.ReportDownloadProgress += (object o, Downloader.ProgressChangedEventArgs arg) =>
                            {
                                reportProcess(arg);
                                downloader.Cancel = cancelTokenSource.IsCancellationRequested;
                            };
                        }

                        downloader.DownloadFileFromUrl(gi.DownloadURL, si.zipFolder, si.sZipName);
                    }
                    else
                    {
                        // The update manager is asked only when the archive is missing. Wait
                        // blocks this task thread, and a failure surfaces as an AggregateException
                        // caught by the outer handler.
                        if (App.UpdateManager != null && !File.Exists(si.sZipPath) )
                        {
                            Model.GamePatch gp = new Model.GamePatch()
                            {
                                GameOCode = gi.GameOCode,
                                Version = gi.Version,
                                Code = gi.Code,
                                Name = gi.Name,
                                MutexName = gi.MutexName,
                                GameHeader = gi.GameHeader
                            };

                            Task downloadUpdateTask = App.UpdateManager.UpdateGame(gp, (Downloader.ProgressChangedEventArgs progress) =>
                            {
                                if (reportProcess != null)
                                    reportProcess(progress);
                            });

                            downloadUpdateTask.Wait();

                        }
                    }

                    try
                    {
                        // A non-live game whose versioned folder exists counts as installed: only
                        // IsAlreadyDownloaded is reported and nothing is extracted. Live games
                        // always go through the checks below, because their folder is shared.
                        if (Directory.Exists(si.sZipTarget) && !gi.GameHeader.Contains(Setting.LiveGameGroup))
                        {
                            if (reportProcess != null)
                                reportProcess(new Downloader.ProgressChangedEventArgs
                                {
                                    IsAlreadyDownloaded = true
                                });
                        }
                        else
                        {
                            // If the archive is still missing after the download step, the newest
                            // archive already in zipFolder is used instead. A copy of gi gets that
                            // version so gi itself stays unchanged, and si is rebuilt so all later
                            // paths point at the older version; extraction still passes gi, so its
                            // key is used.
                            if (!File.Exists(si.sZipPath))
                            {
                                string latestWorkVersion = GetLatestWorkVersion(si.zipFolder, gi.MutexName);
                                if (string.IsNullOrEmpty(latestWorkVersion))
                                {
                                    Logger.Debug($"Fail Retry {gi.Code} version {gi.Version} with older version");
                                    newProcess.ErrorMessage = $"Process game {gi.Code} version {gi.Version} failed";
                                    return newProcess;
                                }

                                Model.GameInfo gameInfo = Model.GameInfo.Copy(gi);
                                gameInfo.Version = latestWorkVersion;
                                if (gameInfo.GameHeader.Contains(Setting.LiveGameGroup))
                                    si.InitializeLiveGame(gameInfo);
                                else
                                    si.Initialize(gameInfo);

                                Logger.Debug($"Retry {gi.Code} version {gi.Version} with older version {gameInfo.Version}");
                            }

                            if (!gi.GameHeader.Contains(Setting.LiveGameGroup))
                            {
                                // Extracts into a sibling "_temp" folder and moves it into place
                                // only when it succeeded and was not cancelled. A partial extraction
                                // therefore never leaves a folder that the check above would take as
                                // installed. An older version retried above may be unpacked already,
                                // and its folder is used as it is.
                                string tempTargetPath = $@"{si.sZipTarget}_temp";

                                if (!Directory.Exists(si.sZipTarget))
                                {
                                    if (!ExtractGame(gi, si.sZipPath, tempTargetPath))
                                    {
                                        DeleteFolder(tempTargetPath);
                                        throw new Exception($"Extracting {si.sZipPath} failed");
                                    }

                                    if (!cancelTokenSource.IsCancellationRequested)
                                    {
                                        Directory.Move(tempTargetPath, si.sZipTarget);
                                    }
                                    else
                                    {
                                        Directory.Delete(tempTargetPath, true);
                                    }
                                }

                            }
                            else
                            {
                                // Live games are unpacked straight into the shared folder, and
                                // only when the exe is absent; the extractor's result is not
                                // checked here.
                                if (!File.Exists(si.sUnity3dPath))
                                    ExtractGame(gi, si.sZipPath, si.sZipTarget);
                            }

                        }


                        // Runs after every install path that did not throw, so the archive just
                        // used counts among those kept.
                        CleanPreviousVersion(si.zipFolder, gi.MutexName);

                        // Registers this instance with ProcessManager.DownloadManager, then
                        // unpacks the data and asset archives into the _Data folder. Any Managed
                        // or Asset folder produced is listed in CleanUpFolder.
                        if (extract && !cancelTokenSource.IsCancellationRequested)
                        {
                            ProcessManager.DownloadManager.Enqueue(this);

                            ExtractGame(gi, si.sUnityDataPath, si.sUnityDataTarget);
                            if (File.Exists(si.sUnityDataPath) && Directory.Exists(Path.Combine(si.sUnityDataTarget, StaticData.Managed)))
                            {
                                newProcess.CleanUpFolder.Add(Path.Combine(si.sUnityDataTarget, StaticData.Managed));
                            }

                            ExtractGame(gi, si.sUnityAssetsPath, si.sUnityAssetsTarget);
                            if (File.Exists(si.sUnityAssetsPath) && Directory.Exists(Path.Combine(si.sUnityAssetsTarget, StaticData.Asset)))
                            {
                                newProcess.CleanUpFolder.Add(Path.Combine(si.sUnityAssetsTarget, StaticData.Asset));
                            }

                            // Game codes are compared lower-cased. CheckExtractCommon never
                            // returns null, so this block, including filling in the launch paths,
                            // runs whenever extraction does. Plugins whose archive is missing on
                            // disk are skipped.
                            var commonDLLInfo = CheckExtractCommon(gi.Code.ToLower());
                            if (commonDLLInfo != null)
                            {
                                for (int i = 0; i < commonDLLInfo.Count; ++i)
                                {
                                    string sUnityPluginCommPath = $"{Setting.AppCommonDataPath}\\{commonDLLInfo[i].DLLName}";
                                    if (File.Exists(sUnityPluginCommPath))
                                    {
                                        ExtractGame(gi, sUnityPluginCommPath, si.sUnityDataTarget, commonDLLInfo[i].Key);
                                    }
                                }


                                newProcess.CacheFolder = si.sZipTarget;
                                newProcess.GameName = gi.Name;
                                newProcess.GameCode = gi.Code;
                                newProcess.DataPath = si.sUnityDataTarget;
                                newProcess.ExtPath = si.sUnity3dPath;

                            }

                        }
                    }

                    catch (Exception ex)
                    {
                        // Failures, including the throw after a failed extraction, end up in
                        // ErrorMessage; the task itself completes normally.
                        Logger.Error(ex);
                        newProcess.ErrorMessage = $"Process game {gi.Code} failed";
                    }

                }

                catch (Exception ex)
                {
                    Logger.Error(ex);
                    newProcess.ErrorMessage = $"Process game {gi.Code} failed";
                }

                return newProcess;
            }, cancelTokenSource.Token);

            return newDownloadTask;
        }

        public void Dispose()
        {
            CancelDownLoad();
        }

        /// <summary>
        /// Finds the newest archive version for a game among files named name_version.dat. The
        /// version's dot-separated parts are concatenated into one integer, so "G_1.2.3" gives 123,
        /// and the version string of the largest integer is returned. Files whose first underscore
        /// part differs from the name, ignoring case, are skipped. Any exception, including no
        /// matching file or two versions mapping to the same integer, is logged and gives an empty
        /// string.
        /// </summary>
        private string GetLatestWorkVersion(string datPath, string sGameName)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(datPath, sGameName + "*.dat");
                Dictionary<int, string> previousVersion = new Dictionary<int, string>();
                List<int> previousVersionSearch = new List<int>();
                for (int i = 0; i < files.Length; ++i)
                {
                    string[] splitData = Path.GetFileNameWithoutExtension(files[i]).Split('_');
                    if (splitData.Length == 0 || (splitData[0].Trim().Equals(sGameName.Trim(), System.StringComparison.InvariantCultureIgnoreCase) == false))
                        continue;

                    string[] versionNoSplit = splitData[1].Trim().Split('.');
                    string verno = "";
                    for (int j = 0; j < versionNoSplit.Length; ++j)
                    {
                        verno += versionNoSplit[j];
                    }

                    int iVno = int.Parse(verno);

                    previousVersion.Add(iVno, splitData[1]);
                    previousVersionSearch.Add(iVno);
                }

                previousVersionSearch.Sort();
                return previousVersion[previousVersionSearch.Last()];
            }
            catch (Exception)
            {
                Logger.Error($"Get previous version exception {sGameName}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes a game's oldest archives so that at most the kept count remain, ordering
        /// versions the same way as GetLatestWorkVersion. With archives 10, 11, 12 and 13 and the
        /// default of 2, the loop runs 4 - 2 = 2 times and deletes 10 and 11. Errors are logged and
        /// swallowed, and deletion stops at the first error.
        /// </summary>
        private void CleanPreviousVersion(string datPath, string sGameName)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(datPath, sGameName + "*.dat");
                Dictionary<int, string> previousVersion = new Dictionary<int, string>();
                List<int> previousVersionSearch = new List<int>();
                for (int i = 0; i < files.Length; ++i)
                {
                    string[] splitData = Path.GetFileNameWithoutExtension(files[i]).Split('_');
                    if (splitData.Length == 0 || (splitData[0].Trim().Equals(sGameName.Trim(), System.StringComparison.InvariantCultureIgnoreCase) == false))
                        continue;

                    string[] versionNoSplit = splitData[1].Trim().Split('.');
                    string verno = "";
                    for (int j = 0; j < versionNoSplit.Length; ++j)
                    {
                        verno += versionNoSplit[j];
                    }

                    int iVno = int.Parse(verno);

                    previousVersion.Add(iVno, files[i]);
                    previousVersionSearch.Add(iVno);
                }

                previousVersionSearch.Sort();

                int? totalKeptPreviousVersion = Model.SessionData.LOBSetting.TotalKeptPreviousVersion;

                int iKeptGameCount = !totalKeptPreviousVersion.HasValue ? DEFAULT_KEPT_PREVIOUS_VERSION: totalKeptPreviousVersion.Value;

                if (previousVersionSearch.Count > iKeptGameCount)
                {
                    for (int i = 0; i < previousVersionSearch.Count - iKeptGameCount; ++i)
                    {
                        if (File.Exists(previousVersion[previousVersionSearch[i]]))
                            File.Delete(previousVersion[previousVersionSearch[i]]);
                    }
                }
            }
            catch (Exception)
            {
                Logger.Error($"Get previous version exception {sGameName}");
            }

        }


    }
}
