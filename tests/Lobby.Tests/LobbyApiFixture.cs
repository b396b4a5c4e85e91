/*
 * Starts the Python lobby API script on a port it picks, reads that port from the script's first
 * output line, and points the lobby's data and authentication services at it through SimpleIoc. A
 * static AssemblyResolve handler answers requests for PresentationCore and PresentationFramework.
 * For each name it builds an in-memory assembly of empty types under the WPF names and caches it.
 * SignIn produces a signed-in account the way the lobby does and stores it in the static
 * SessionData, which every caller shares. Dispose kills the script and deletes the temporary data
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Model;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Lobby.Tests
{
    /// <summary>
    /// Starts stubs/lobby-api on a free port and wires the lobby's services to it as
    /// ViewModelLocator does. Under Mono, which has no WPF, the WPF types that the lobby's model
    /// classes name in their fields (Visibility, Storyboard, BitmapSource) are supplied empty.
    /// </summary>
    public sealed class LobbyApiFixture : IDisposable
    {
        private readonly Process server;
        private readonly string home;
        public string BaseUrl { get; }

        /// <summary>
        /// Runs once per process before the type is first used, so the handler is added only once;
        /// calling the empty InstallWpfStandIn is enough to trigger it.
        /// </summary>
        static LobbyApiFixture()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveWpf;
        }

        /// <summary>Before the first use of a lobby type; the static constructor adds the resolver once.</summary>
        public static void InstallWpfStandIn()
        {
        }

        public LobbyApiFixture()
        {
            // The lobby's data folder (LocalApplicationData) goes to a folder removed afterwards.
            home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lobby-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));

            var dir = Path.GetDirectoryName(typeof(LobbyApiFixture).Assembly.Location);
            // Climbs from the test assembly's folder until an ancestor holds the script; if none
            // does, GetDirectoryName returns null at the root and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "stubs", "lobby-api", "lobby_api.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "lobby-api", "lobby_api.py") + "\" --port 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            BaseUrl = "http://127.0.0.1:" + server.StandardOutput.ReadLine().Split(' ')[1] + "/";

            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Reset drops registrations left by an earlier fixture, such as the one each PipeTests
            // test builds, so these factories bind to this instance's BaseUrl.
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<ILobbyDataService>(() => new LobbyDataService(BaseUrl));
            SimpleIoc.Default.Register<IAuthenticationService>(() => new AuthenticationClient(BaseUrl));
        }

        /// <summary>
        /// Signs in as the lobby's view-model does and keeps the account in SessionData.
        /// </summary>
        public AccountModel SignIn(string user)
        {
            var account = new AuthenticationClient(BaseUrl).LobbySignIn(user, "secret", "Joker", "Flash");
            // The key is the lower-cased username and session code joined by a colon: user Alice
            // with code X gives "alice:X".
            var ocode = string.Format("{0}:{1}", account.Username.ToLower(), account.SessionOCode);
            account.GameDataURL = System.Text.Encoding.UTF8.GetString(extractor.EncryptionUtilities.Decrypt(ocode, account.SessionHash, account.GameDataUrl));
            account.GameDataURL += (account.GameDataURL.Contains("?") ? "&" : "?") + "sessionOCode=" + account.SessionOCode;
            return SessionData.AccountModel = account;
        }

        /// <summary>
        /// Caches one assembly per name, so a repeated resolve returns the same types; the lock
        /// covers resolves raised on different threads.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Assembly> wpf = new System.Collections.Generic.Dictionary<string, Assembly>();

        private static Assembly ResolveWpf(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            // Any other assembly name returns null, leaving its resolution to the runtime or to
            // other handlers.
            if (name != "PresentationCore" && name != "PresentationFramework")
            {
                return null;
            }
            lock (wpf)
            {
                Assembly made;
                return wpf.TryGetValue(name, out made) ? made : wpf[name] = MakeWpf(name);
            }
        }

        private static Assembly MakeWpf(string name)
        {
            // Run access keeps the assembly in memory only. Visibility gets the three WPF enum
            // names over int, and BitmapSource and Storyboard are empty public classes, so only
            // their names and the enum values resolve.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
            var module = assembly.DefineDynamicModule(name);
            if (name == "PresentationCore")
            {
                var visibility = module.DefineEnum("System.Windows.Visibility", TypeAttributes.Public, typeof(int));
                visibility.DefineLiteral("Visible", 0);
                visibility.DefineLiteral("Hidden", 1);
                visibility.DefineLiteral("Collapsed", 2);
                visibility.CreateType();
                module.DefineType("System.Windows.Media.Imaging.BitmapSource", TypeAttributes.Public).CreateType();
            }
            else
            {
                module.DefineType("System.Windows.Media.Animation.Storyboard", TypeAttributes.Public).CreateType();
            }
            return assembly;
        }

        public void Dispose()
        {
            server.Kill();
            Directory.Delete(home, true);
        }
    }
}
