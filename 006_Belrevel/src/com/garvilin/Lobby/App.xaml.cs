/*
 * Runs the lobby application as a single instance: startup tries a named system mutex without
 * waiting, and a second copy that cannot get it shuts down at once. Once the mutex is held,
 * startup initialises the shared libraries and this assembly's resources, sets the UI language,
 * opens the log file, reads the config and extracts resources, shutting down if extraction fails.
 * CanRun records whether this process owns the mutex. On exit, Destroy uses it to decide between
 * only closing the handle and releasing the mutex and saving the config.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using System.Threading;
using System.IO;
using com.garvilin.Lobby.game;
using com.garvilin.WeatherTyping;
using com.garvilin.Common;
using CommonLobby=com.garvilin.Lobby.CommonLobby;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Log;
using com.garvilin.Common.IO;
using com.garvilin.Lobby.view;
using com.garvilin.CommonWT;

namespace com.garvilin.Lobby {
    public partial class App : Application {
        /// <summary>
        /// Named mutex shared across processes; it is created unowned, so ownership comes only from
        /// the WaitOne in Initialize.
        /// </summary>
        private Mutex _mutex = new Mutex(false, "GarvilinLobby");
        public bool CanRun { get; set; }
        public App() {
            CanRun = false;
        }
        private void Initialize(string[] args) {
            try {
                // A timeout of 0 tests the mutex without blocking. An AbandonedMutexException
                // still gives this thread ownership, so it is swallowed and startup continues as
                // the owner.
                if (_mutex.WaitOne(0, false) == false) {
                    Destroy();
                    this.Shutdown();
                    return;
                }
            } catch (AbandonedMutexException) {
            }
            CanRun = true;
            CommonWPF.Init();
            CommonWT.CommonWT.Init();
            CommonLobby.Init();

            // Makes every FrameworkElement default to the current culture, so bound numbers and
            // dates are formatted for it instead of WPF's default en-US.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name)));
            LogWriter.Instance = new LogWriterFile(Path.Combine(PathManager.GetWritePath(), "Lobby.log"));
            // Passing "debug" as the first argument raises logging to DEBUG; any other argument,
            // or none, logs errors only.
            if (args.Length > 0 && args[0] == "debug") {
                LogWriter.Instance.Level = LogWriter.LogLevel.DEBUG;
            } else {
                LogWriter.Instance.Level= LogWriter.LogLevel.ERROR;
            }
            LobbyConfig.Instance.ReadConfig();
            try {
                new ResourceExtractor().ExtractResource();
            } catch (Exception ex) {
                LogWriter.Instance.Out("Can't read or write resource " + PathManager.GetWritePath(), LogWriter.LogLevel.ERROR);
                LogWriter.Instance.StackTrace(ex);
                Destroy();
                this.Shutdown();
            }
        }

        /// <summary>
        /// When CanRun is false the mutex was never owned, so it is closed without ReleaseMutex,
        /// which would throw. Setting _mutex to null makes a second call skip the release.
        /// </summary>
        private void Destroy() {
            if (CanRun == false) {
                if (_mutex != null) {
                    _mutex.Close();
                    _mutex = null;
                }
                return;
            }
            if (_mutex != null) {
                _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
            LobbyConfig.Instance.WriteConfig();
            return;

        }
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            Initialize(e.Args);
        }
        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            Destroy();
        }
    }
    public class CommonLobby {
        public static string ResourceRoot = "com.garvilin.Lobby.Properties.Resources";
        public static void Init() {
            // Registers a loader for the .NET resources under ResourceRoot in this assembly with
            // the shared ResourceManager.
            ResourceManager.Instance.AddLoader(new com.garvilin.Common.Resource.ResourceLoaderNET(ResourceRoot, typeof(CommonLobby).Assembly));
        }
    }
}
