/*
 * Checks a list of applications against version records fetched from a rotating set of base URLs,
 * downloads and unpacks any newer packages, then starts the lobby executable and saves the new
 * version list. OnShown takes a named mutex to refuse a second instance and may first run an
 * updater, then reads an encrypted settings file (the base URLs) and a JSON file mapping app key
 * to installed version. The checking runs on a thread-pool callback, and UI changes go back to the
 * form through BeginInvoke. For each kind of download, the index of the last URL that worked is
 * remembered in the current user's registry. The window cannot close until canClose is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace launcher_without_kiosk
{
    public class Launcher : Form
    {
        #region Constants
        /// <summary>
        /// Serializes appends to the log file, which both the worker callback and the UI thread can
        /// write.
        /// </summary>
        private static object lockSync = new object();
        /// <summary>
        /// The log lives in the roaming application data folder and is only ever appended to.
        /// </summary>
        private static readonly string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "launcher.log");
        /// <summary>
        /// Relative file names here and below resolve against the process working directory, not
        /// against CurrentDirectory (the executable's folder).
        /// </summary>
        private static readonly string SettingFilePath = "settings.dll";
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide kernel namespace, so instances in
        /// other sessions are also detected.
        /// </summary>
        private static readonly string MutexName = @"Global\syrilix:app:Downloader";
        private static readonly string SubKeyName = @"SoftWare\Syrilix-Launcher";
        /// <summary>
        /// Registry value name holding the index of the base URL that last served a version record.
        /// </summary>
        private static readonly string UrlAppVersionDownloadKey = "UrlAppVersionIndex";
        /// <summary>
        /// Prefix only; DownloadAppPackage appends "-" plus the app key, so each app remembers its
        /// own package URL.
        /// </summary>
        private static readonly string UrlAppPackageDownloadKey = "UrlAppPackageIndex";
        /// <summary>
        /// With one attempt per URL, each download loop makes exactly urls.Length tries.
        /// </summary>
        private static readonly int EachUrlMaxAttempts = 1;
        private static readonly string CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
        /// <summary>
        /// Matched as a substring of app keys; matching apps are extracted under a hidden subfolder
        /// instead of the executable folder.
        /// </summary>
        private static readonly string LiveGameKey = "livegame";
        #endregion

        #region Properties and Fields
        private static int CurrentStep = 0;
        /// <summary>
        /// Set once from the initial number of apps; dependencies appended later do not change it.
        /// </summary>
        private static int TotalSteps = 0;
        private static readonly string AppsFilePath = "apps-sd.cfg";
        /// <summary>
        /// Extraction for this app key is deferred until the form closes (see Extract).
        /// </summary>
        private static readonly string LauncherApplicationKey = "desktop-launcher-sd";
        private static readonly string LobbyApplication = "LobbySD.exe";
        /// <summary>
        /// When a file with this name exists, StartLobby replaces LobbyApplication with it before
        /// launching.
        /// </summary>
        private static readonly string LobbyApplicationTemp = "Temp.LobbySD.exe";
        private static readonly string TempDirectory = "temp-joker";
        private static readonly string UpdaterPath = Path.Combine(CurrentDirectory, "JokerUpdater.exe");
        /// <summary>
        /// Owned from OnShown until OnClosed releases it.
        /// </summary>
        private System.Threading.Mutex mutex;
        /// <summary>
        /// OnFormClosing cancels every close attempt while this is false, so each exit path sets it
        /// first.
        /// </summary>
        private bool canClose;
        #endregion

        #region Constructor
        public Launcher()
        {
            this.InitializeComponent();
            this.Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            // The bar works in percent, so SetNextStage can copy its value into the label.
            pgChecking.Minimum = 0;
            pgChecking.Maximum = 100;
        }
        #endregion

        #region Overridden Methods
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            bool createdNew;
            // With initiallyOwned true, only the first instance owns the mutex; createdNew is
            // false when another process already holds the name.
            mutex = new Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                MessageBox.Show("The application has been running", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Without this, OnFormClosing would cancel the Close below.
                this.canClose = true;
                this.Close();
                return;
            }

            // The updater runs synchronously on the UI thread, so the window is unresponsive until
            // it exits.
            if (File.Exists(UpdaterPath))
            {
                if (MessageBox.Show("Install new update for best experience.\r\nDo you want to update now?", string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                {
                    var startInfo = new ProcessStartInfo(UpdaterPath);
                    Process updaterProcess = new Process();
                    updaterProcess.EnableRaisingEvents = true;
                    updaterProcess.StartInfo = startInfo;
                    updaterProcess.Start();
                    updaterProcess.WaitForExit();

                    // Only exit code 0 deletes the updater and restarts; on any other code the
                    // normal check continues with the old files.
                    if(updaterProcess.ExitCode == 0)
                    {
                        File.Delete(UpdaterPath);
                        Application.Restart();
                        Environment.Exit(0);
                    }
                }
            }

            // Both files are required; otherwise the launcher reports and closes without checking
            // anything.
            if (!File.Exists(AppsFilePath) || !File.Exists(SettingFilePath))
            {
                MessageBox.Show("Failed to load application data", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.canClose = true;
                this.Close();
                return;
            }

            var settingDat = File.ReadAllText(SettingFilePath);

            // Decrypted text is a semicolon-separated list; for example "a ; ;b" becomes ["a","b"]
            // after trimming and dropping blanks.
            string[] baseUrls = DecryptConnectionString(settingDat).Split(';').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();

            var appsDat = File.ReadAllText(AppsFilePath, Encoding.UTF8);
            // Turned into a List so ProcessApp can append dependency entries while the loop below
            // is running.
            var appVersions = JsonConvert.DeserializeObject<IDictionary<string, string>>(appsDat).ToList();

            // The callback is async void, so the try/catch inside is the only place its failures
            // are handled.
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                try
                {
                    // Every known key starts with an empty latest version; each successful
                    // ProcessApp call replaces it.
                    var checkVersions = appVersions.ToDictionary(d => d.Key, d => string.Empty);

                    TotalSteps = checkVersions.Count;

                    // Count is re-read on each pass, so dependencies appended by ProcessApp are
                    // processed in this same loop.
                    for (int i = 0; i < appVersions.Count; i++)
                    {
                        var appDat = appVersions[i];

                        var currentVersion = await ProcessApp(this, appVersions, checkVersions, baseUrls, appDat.Key, appDat.Value);

                        if (!string.IsNullOrEmpty(currentVersion))
                        {
                            checkVersions[appDat.Key] = currentVersion;
                        }
                        else
                        {
                            MessageBox.Show("Failed to start application", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Ends the process immediately from the worker thread, without closing
                            // the form or releasing the mutex through OnClosed.
                            Environment.Exit(0);
                        }
                    }

                    bool needUpdateVersionApps = false;
                    foreach (var app in appVersions)
                    {
                        var currentVersion = app.Value;
                        var latestVersion = checkVersions[app.Key];
                        // A dependency added with an empty installed version always differs here,
                        // so discovering one forces the file rewrite.
                        if (currentVersion != latestVersion)
                        {
                            needUpdateVersionApps = true;
                            break;
                        }
                    }                        

                    this.BeginInvoke(new Action(() =>
                    {
                        pgChecking.Value = pgChecking.Maximum;
                        lblLoadingPercent.Text = "100%";
                    }));

                    // Runs on the worker thread, so StartLobby's retry sleeps do not freeze the
                    // window.
                    bool started = StartLobby();

                    if (!started)
                    {
                        MessageBox.Show("Failed to start application", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Environment.Exit(0);
                    }

                    if (needUpdateVersionApps)
                    {
                        var needResetVersionApps = checkVersions.Where(d => string.IsNullOrEmpty(d.Value)).Select(d => d.Key);

                        foreach (var key in needResetVersionApps)
                        {
                            checkVersions.Remove(key);
                        }

                        // Written in the same key-to-version shape that was read, so the next run
                        // compares against these versions.
                        var latestJson = JsonConvert.SerializeObject(checkVersions);

                        File.WriteAllText(AppsFilePath, latestJson, Encoding.UTF8);
                    }

                    // Closing goes through the UI thread; any FormClosing handler registered by
                    // Extract runs as part of this Close.
                    this.BeginInvoke(new Action(() =>
                    {
                        canClose = true;
                        this.Close();
                    }));

                    checkVersions = null;
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    this.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show("There is a failure in launching the application.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        canClose = true;
                        this.Close();
                    }));
                }
            });
        }

        /// <summary>
        /// ReleaseMutex must be called on the owning thread; OnShown and OnClosed both run on the
        /// UI thread.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                if (mutex != null)
                    mutex.ReleaseMutex();
                mutex = null;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // FormClosing handlers run inside base.OnFormClosing, so this assignment overrides
            // whatever Cancel they set: only canClose decides.
            e.Cancel = !this.canClose;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns false when a pending LobbyApplicationTemp cannot replace the current lobby; a
        /// failure in the final Process.Start is not caught here and reaches the caller's catch.
        /// </summary>
        private bool StartLobby()
        {
            bool result = true;

            if (File.Exists(LobbyApplicationTemp))
            {
                try
                {
                    var fileInfo = new FileInfo(LobbyApplication);
                    // Up to five delete attempts, one second apart, in case the old lobby file is
                    // still locked.
                    int attempt = 5;

                    while (fileInfo.Exists && attempt > 0)
                    {
                        fileInfo.Delete();

                        Thread.Sleep(TimeSpan.FromSeconds(1));

                        fileInfo.Refresh();

                        attempt--;
                    }

                    if (fileInfo.Exists)
                    {
                        result = false;
                    }
                    else
                    {
                        // Renames the downloaded lobby into place only after the old file is
                        // confirmed gone.
                        File.Move(LobbyApplicationTemp, LobbyApplication);

                        Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    }
                }
                catch
                {
                    result = false;
                }
            }

            if (result)
            {
                Process.Start(LobbyApplication);
            }

            return result;
        }

        /// <summary>
        /// Increment and display both run on the UI thread; for example, step 1 of 3 gives 1 * 100
        /// / 3 = 33 with integer division.
        /// </summary>
        public void SetNextStage()
        {
            this.BeginInvoke(new Action(() =>
            {
                Launcher.CurrentStep++;

                pgChecking.Value = CurrentStep * pgChecking.Maximum / TotalSteps;

                lblLoadingPercent.Text = string.Format("{0}%", pgChecking.Value);
            }));
        }

        /// <summary>
        /// Either runs the external extractor now or, for the launcher's own package when launchNow
        /// is false, schedules extraction for when the form closes.
        /// </summary>
        private void Extract(Launcher launcher, string appKey, string key, string target, string zipPath, bool launchNow, bool dontWait, bool delay)
        {
            if (!launchNow && appKey == LauncherApplicationKey)
            {
                // The handler is subscribed on the UI thread; Extract itself is called from the
                // worker callback.
                launcher.BeginInvoke(new Action(() =>
                {
                    bool processed = false;
                    launcher.FormClosing += (o, e) =>
                    {
                        // The first closing attempt is cancelled while extraction starts;
                        // processed then lets the Close call below go through.
                        e.Cancel = !processed;
                        if (processed) return;
                        // Starts the extractor with -delay and does not wait for it.
                        Extract(launcher, appKey, key, target, zipPath, true, true, true);
                        launcher.canClose = true;
                        processed = true;
                        launcher.Close();
                    };
                }));
            }
            else
            {
                // The extractor is expected beside the launcher executable.
                var startInfo = new ProcessStartInfo(CurrentDirectory + "\\extractor.exe");

                if (delay)
                {
                    startInfo.Arguments = "-delay";
                }

                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                var p = Process.Start(startInfo);

                // The extractor reads three lines from standard input: package path, target
                // directory, then key.
                p.StandardInput.WriteLine(zipPath);
                p.StandardInput.WriteLine(target);
                p.StandardInput.WriteLine(key);

                // When waiting, any standard error output turns into an exception that reaches the
                // catch in OnShown.
                if (!dontWait)
                {
                    p.WaitForExit();

                    string errors = p.StandardError.ReadToEnd();

                    if (!string.IsNullOrEmpty(errors))
                    {
                        throw new Exception("Error extracting...");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the server's version after an up-to-date check or a successful download and
        /// extraction, or null when the record or package cannot be fetched.
        /// </summary>
        private async Task<string> ProcessApp(Launcher launcher, List<KeyValuePair<string, string>> appVersions, IDictionary<string, string> checkVersions, string[] baseUrls, string appKey, string currentVersion)
        {
            string json = GetAppVersionString(baseUrls, appKey);

            if (String.IsNullOrEmpty(json))
            {
                return null;
            }

            // Version, Key and Dependencies are read with the indexer, so a record missing any of
            // them throws KeyNotFoundException.
            Dictionary<string, string> appDetail = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            string version = appDetail["Version"];
            string locationSetting = "";

            // "Locations" is preferred and "Location" is used when it is absent; both are
            // semicolon-separated URL lists.
            if (!appDetail.TryGetValue("Locations", out locationSetting))
            {
                appDetail.TryGetValue("Location", out locationSetting);
            }

            string[] locations = locationSetting.Split(';').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
            string key = appDetail["Key"];
            string sDependencies = appDetail["Dependencies"];
            string settingUrl = "";

            if (appDetail.TryGetValue("SettingsUrl", out settingUrl))
            {
                // The download overwrites the settings file, and its result is ignored; the base
                // URLs for this run were already decrypted, so the new file takes effect next
                // launch.
                await DownloadAppPackage(settingUrl.Split(';').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray(), SettingFilePath, appKey + "-SettingUrl");
            }

            if (!string.IsNullOrEmpty(sDependencies))
            {
                // Separated by commas or semicolons; for example "a,b;c" yields a, b and c.
                string[] dependencies = sDependencies.Split(",;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string depAppKey in dependencies)
                {
                    // checkVersions holds the original keys plus every processed key, so only
                    // unseen dependencies are appended, each with an empty version that forces a
                    // download.
                    if (!checkVersions.ContainsKey(depAppKey))
                    {
                        appVersions.Add(new KeyValuePair<string, string>(depAppKey, string.Empty));
                    }
                }
            }

            // Downloads only when the server reports a non-empty version that differs from the
            // installed one.
            if (currentVersion != version && !string.IsNullOrEmpty(version))
            {
                // Creates an empty temporary file, which the download then overwrites.
                string tempFileName = Path.GetTempFileName();

                if (await this.DownloadAppPackage(locations, tempFileName, appKey))
                {
                    string extPath = Launcher.CurrentDirectory;

                    if (appKey.Contains(LiveGameKey))
                    {
                        extPath = Path.Combine(CurrentDirectory, TempDirectory);

                        if (!Directory.Exists(extPath))
                        {
                            Directory.CreateDirectory(extPath);
                            // The hidden attribute is applied only when the folder is first
                            // created.
                            File.SetAttributes(extPath, File.GetAttributes(extPath) | FileAttributes.Hidden);
                        }

                        extPath = Path.Combine(extPath, LiveGameKey);
                    }

                    // Other apps are extracted synchronously here; the launcher's own key is
                    // deferred until close.
                    Extract(launcher, appKey, key, extPath, tempFileName, false, false, false);

                    return version;
                }

                // Null makes the caller show an error and end the process.
                return null;
            }

            // Progress advances only on this up-to-date path; the download path returns before
            // reaching it.
            this.BeginInvoke(new Action(() =>
            {
                this.SetNextStage();
            }));

            return version;
        }

        private string GetAppVersionString(string[] urls, string appKey)
        {
            return this.DownloadAppVersionString(urls, appKey);
        }

        /// <summary>
        /// Starts at the remembered URL index and tries each URL once in turn; for example, with
        /// three URLs and saved index 2 the order is 2, 0, 1. Returns null if every attempt fails.
        /// </summary>
        private string DownloadAppVersionString(string[] urls, string appKey)
        {
            int urlIndex = GetUrlIndexFromRegistry(UrlAppVersionDownloadKey);

            // The saved index may come from a longer list than the current one, so an out-of-range
            // value starts again at the first URL.
            if (urlIndex >= urls.Length)
            {
                urlIndex = 0;
            }

            string stringResult = null;
            int count = 0;
            using (WebClient client = new WebClient())
            {
                do
                {
                    try
                    {
                        string url = urls[urlIndex] + "/app-version/" + appKey;

                        stringResult = client.DownloadString(url);

                        // Remembers the URL that worked, so the next run tries it first.
                        SaveUrlIndexToRegistry(UrlAppVersionDownloadKey, urlIndex);

                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);

                        Thread.Sleep(100);
                    }

                    count++;
                    urlIndex = (urlIndex + 1) % urls.Length;
                }
                while (count < EachUrlMaxAttempts * urls.Length);
            }

            return stringResult;
        }

        /// <summary>
        /// Uses the same rotation as DownloadAppVersionString, but the saved index is per app key,
        /// and the full package URL is used as given.
        /// </summary>
        private async Task<bool> DownloadAppPackage(string[] urls, string fileName, string appKey)
        {
            string key = UrlAppPackageDownloadKey + "-" + appKey;
            int urlIndex = GetUrlIndexFromRegistry(key);

            if (urlIndex >= urls.Length)
            {
                urlIndex = 0;
            }

            int count = 0;
            using (WebClient client = new WebClient())
            {
                do
                {
                    try
                    {
                        string url = urls[urlIndex];

                        await client.DownloadFileTaskAsync(url, fileName);

                        SaveUrlIndexToRegistry(key, urlIndex);

                        return true;
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);

                        Thread.Sleep(100);
                    }

                    count++;
                    urlIndex = (urlIndex + 1) % urls.Length;
                }
                while (count < EachUrlMaxAttempts * urls.Length);
            }

            return false;
        }
        #endregion

        #region Utility Methods
        private static void WriteLog(Exception ex)
        {
            // Exception.ToString includes the type, message and stack trace.
            WriteLog(string.Format("{0}", ex));
        }

        /// <summary>
        /// Any I/O failure is swallowed, so logging never throws into its callers.
        /// </summary>
        private static void WriteLog(string message)
        {
            try
            {
                lock (lockSync)
                {
                    using (TextWriter logger = new StreamWriter(logFilePath, true))
                    {
                        logger.WriteLine(message);
                        logger.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The Base64 blob is laid out as key length byte, key, IV length byte, IV, then
        /// ciphertext; AesManaged defaults to CBC with PKCS7 padding.
        /// </summary>
        private string DecryptConnectionString(string encConnection)
        {
            byte[] packageBytes = Convert.FromBase64String(encConnection);

            int currentIndex = 0;

            using (var aesAlg = new AesManaged())
            {
                byte keyArraySize = packageBytes[currentIndex];
                currentIndex++;

                byte[] key = new byte[keyArraySize];
                Array.Copy(packageBytes, currentIndex, key, 0, keyArraySize);
                currentIndex += keyArraySize;

                // The key length must be a valid AES size (16, 24 or 32 bytes), or this setter
                // throws.
                aesAlg.Key = key;
                byte IVArraySize = packageBytes[currentIndex];
                currentIndex++;

                byte[] IV = new byte[IVArraySize];
                Array.Copy(packageBytes, currentIndex, IV, 0, IVArraySize);
                currentIndex += IVArraySize;

                aesAlg.IV = IV;

                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the CryptoStream at the end of this block flushes the
                            // final padded block into ms; reading ms before that would lose it.
                            cs.Write(packageBytes, currentIndex, packageBytes.Length - currentIndex);
                        }

                        // MemoryStream.ToArray still works after the CryptoStream has closed the
                        // stream.
                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
        }

        private void SaveUrlIndexToRegistry(string key, int index)
        {
            try
            {
                // CreateSubKey opens the key, or creates it if missing; an int value is stored as
                // a DWORD.
                using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKeyName))
                {
                    registryKey.SetValue(key, index);

                    registryKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns 0 when the key or value is missing, unreadable or not an integer.
        /// </summary>
        private int GetUrlIndexFromRegistry(string key)
        {
            int currentIndex = 0;

            try
            {
                using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubKeyName))
                {
                    if (registryKey != null)
                    {
                        object oValue = registryKey.GetValue(key);

                        if (oValue != null)
                        {
                            registryKey.Close();

                            int.TryParse(oValue.ToString(), out currentIndex);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return currentIndex;
        }
        #endregion

        #region Designer Generated
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Shows the percentage set by SetNextStage and by the final 100% update.
        /// </summary>
        private System.Windows.Forms.Label lblLoadingPercent;
        private System.Windows.Forms.ProgressBar pgChecking;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblLoadingPercent = new System.Windows.Forms.Label();
            this.pgChecking = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            //
            // lblLoadingPercent
            //
            this.lblLoadingPercent.AutoSize = true;
            this.lblLoadingPercent.BackColor = System.Drawing.Color.Transparent;
            this.lblLoadingPercent.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblLoadingPercent.Font = new System.Drawing.Font("Times New Roman", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoadingPercent.ForeColor = System.Drawing.Color.White;
            this.lblLoadingPercent.Location = new System.Drawing.Point(465, 13);
            this.lblLoadingPercent.Name = "lblLoadingPercent";
            this.lblLoadingPercent.Size = new System.Drawing.Size(41, 24);
            this.lblLoadingPercent.TabIndex = 5;
            this.lblLoadingPercent.Text = "0%";
            //
            // pgChecking
            //
            this.pgChecking.Location = new System.Drawing.Point(21, 52);
            this.pgChecking.Name = "pgChecking";
            this.pgChecking.Size = new System.Drawing.Size(490, 28);
            this.pgChecking.TabIndex = 4;
            //
            // Launcher
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::launcher_without_kiosk.Properties.Resources.Frame_Joker;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(533, 92);
            this.Controls.Add(this.lblLoadingPercent);
            this.Controls.Add(this.pgChecking);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Launcher";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #endregion
    }
}
