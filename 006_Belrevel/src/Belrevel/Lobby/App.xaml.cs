/*
 * Starts the lobby client, lets only one copy run system-wide, and then shows the login window and
 * initialises the embedded Chromium browser. OnStartup reads the command line into static Setting
 * and SessionData values before anything else reads them. The static NetworkDataService and
 * UpdateManager fields are filled only by InitializeUDPBroadcast, and OnExit disposes whichever of
 * them were created. OnExit and both unhandled-exception paths share SendSignOffStatusToKiosk,
 * which sends a short best-effort "off" status before the process goes away.
 */
using CefSharp;
using CefSharp.Wpf;
using CommonServiceLocator;
using SevenZip;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Core.UDP;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.View;
using System;
using System.Configuration;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using StartupEventArgs = System.Windows.StartupEventArgs;

namespace Belrevel.Lobby
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The "Global\" prefix puts the mutex in the machine-wide namespace, so a second copy
        /// started from another user session is also refused.
        /// </summary>
        private static readonly String MutexName = "Global\\mecury:app:Downloader";
        /// <summary>
        /// Set in OnStartup and released by CleanMutex on exit; it stays referenced in a static so
        /// the named mutex lives as long as the process.
        /// </summary>
        private static System.Threading.Mutex mutex;
        public static Belrevel.Lobby.Manager.UpdateManager UpdateManager;
        public static NetworkDataService NetworkDataService;

        protected override void OnStartup(StartupEventArgs e)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The array includes the executable path at index 0, so all counts below are one
            // higher than the number of user arguments.
            string[] args = Environment.GetCommandLineArgs();
            if (args != null)
            {
                Logger.Debug("GetCommandLineArgs " + args.Length);
                // More than two user arguments: the last three are taken as API base URL, domain
                // and port, and any earlier ones are ignored.
                if (args.Length > 3) /*Has customs path */
                {
                    Setting.CustomAPIBaseURL = args[args.Length - 3];
                    Setting.CustomDomain = args[args.Length - 2];
                    Setting.CustomPort = args[args.Length - 1];
                }
                else if (args.Length == 3)/*No customs path*/
                {
                    Logger.Debug("UserName " + args[args.Length - 2]);
                    Logger.Debug("Password ******");

                    SessionData.LoginData = new LoginData()
                    {
                        UserName = args[args.Length - 2],
                        Password = args[args.Length - 1]
                    };
                }
            }

            bool result;
            // The out value is false when the mutex already existed, meaning another copy holds
            // it.
            mutex = new Mutex(true, MutexName, out result);
            if (!result)
            {
                System.Windows.Forms.MessageBox.Show("The application has been running", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
                this.Shutdown();
            }
            else
            {
                SessionData.WindowMaximumSize = MonitorHelper.GetMaximumScreenSizePrimary();

                SevenZipBase.SetLibraryPath(StaticData.Path7z);

                LoginWindow loginWindow = new LoginWindow();
                // A LoginWindow is constructed either way, but it is registered and shown only
                // when no login view has been recorded yet.
                if (!SessionData.LoginViewExisted)
                {
                    SessionData.SetCurrentLoginView(loginWindow);
                    loginWindow.Show();
                }

                if (!Cef.IsInitialized)
                {
                    CefSharpSettings.SubprocessExitIfParentProcessClosed = true;
                    CefSettings settings = new CefSettings();
                    settings.MultiThreadedMessageLoop = true;
                    settings.CachePath = Setting.CefCachePath;
                    Cef.EnableHighDPISupport();
                    // A failed initialisation is only logged; startup continues with the login
                    // window already shown.
                    if (!Cef.Initialize(settings, true, browserProcessHandler: null))
                    {
                        Logger.Error("Unable to Initialize Cef");
                    }
                }
            }
        }

        /// <summary>
        /// Calls to this method are compiled in only when at least one of the listed symbols is
        /// defined; otherwise UpdateManager and NetworkDataService stay null.
        /// </summary>
        [System.Diagnostics.Conditional("SiteAlpha")]
        [System.Diagnostics.Conditional("SiteBravo")]
        [System.Diagnostics.Conditional("SiteCharlie")]
        [System.Diagnostics.Conditional("SiteDelta")]
        [System.Diagnostics.Conditional("SiteEcho")]
        [System.Diagnostics.Conditional("SiteFoxtrot")]
        private static void InitializeUDPBroadcast()
        {
            // The service start and UpdateManager construction run on a pool thread, so startup is
            // not blocked, and any exception there is logged rather than crashing the process.
            ThreadPool.QueueUserWorkItem(c =>
            {
                try
                {
                    NetworkDataService = new NetworkDataService();
                    NetworkDataService.Start();
                    UpdateManager = new UpdateManager(NetworkDataService, Setting.LauncherApplicationKey, Setting.AppsFilePath, Setting.GamesFilePath,
                        Setting.AppsExtractPath, Setting.GamesExtractPath);
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in start application " + ex);
                }
            });
        }
        /// <summary>
        /// Static so that views can subscribe without holding the App instance; raised after the
        /// base handler on each activation.
        /// </summary>
        public static event Action OnActive;
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (OnActive != null)
                OnActive();
        }

        public static event Action OnDeActive;
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (OnDeActive != null)
                OnDeActive();
        }
        /// <summary>
        /// Order matters: sign-off runs while services are still alive, then the mutex is released,
        /// and Environment.Exit(0) ends the process even if foreground threads remain.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Logger.Debug("Application shutdown and begin sending signoff");
            SendSignOffStatusToKiosk();
            Logger.Debug("Application shutdown and finish sending signoff");
            CleanMutex();
            WindowStateManager.DisableFullScreenMode();
            if (NetworkDataService != null)
                NetworkDataService.Dispose();
            if (UpdateManager != null)
                UpdateManager.Dispose();
            Cef.Shutdown();
            System.Windows.Application.Current.Shutdown();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Any exception from releasing is swallowed and the field is cleared, so a second call has
        /// no effect.
        /// </summary>
        public static void CleanMutex()
        {
            try
            {
                if (mutex != null)
                    mutex.ReleaseMutex();
                mutex = null;
            }
            catch (Exception)
            {
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("Application_DispatcherUnhandledException: ");
            if (e.Exception != null) Logger.Error(e.Exception);
            HandleException();
            // Marking the exception handled stops WPF from ending the app here; the app is shut
            // down through HandleException closing the main window instead.
            e.Handled = true;
        }

        private void SendSignOffStatusToKiosk()
        {
            // Runs only when a custom API URL was given and a logged-in user name is known; errors
            // from the service are swallowed.
            var sendSignOff = new Task(() =>
            {
                if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL) && SessionData.AccountModel != null && !string.IsNullOrEmpty(SessionData.AccountModel.Username))
                {
                    try
                    {
                        var authenticationService = ServiceLocator.Current.GetInstance<IAuthenticationService>();
                        authenticationService.SendAuthenticationStatus(SessionData.AccountModel.Username, "off");
                    }
                    catch
                    {
                    }
                }
            });
            sendSignOff.Start();
            // Waits at most 100 ms, so shutdown is never held up by a slow send; the request may
            // still be in flight when the process exits.
            sendSignOff.Wait(100);
        }

        /// <summary>
        /// Logs the raw event arguments and, when it is an Exception, the exception itself before
        /// attempting sign-off and closing the window.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error("CurrentDomain_UnhandledException: ");
            Logger.Error(e);
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
                Logger.Error(exception);

            HandleException();
        }

        private void HandleException()
        {
            SendSignOffStatusToKiosk();
            // Read before full screen is turned off, then closed, which may end the app through
            // the normal OnExit path and send sign-off a second time. The window is touched on
            // its own thread, as the handler may run on another.
            Belrevel.Lobby.App.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.Window mainWindow = Belrevel.Lobby.App.Current.MainWindow;
                WindowStateManager.DisableFullScreenMode();
                if (mainWindow != null)
                {
                    mainWindow.Close();
                }
            });
        }
    }
}
