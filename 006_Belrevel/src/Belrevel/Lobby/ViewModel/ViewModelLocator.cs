/*
 * Builds the app's SimpleIoc container and makes it the global ServiceLocator. Outside the
 * designer, it registers the view models and the HTTP service clients, each built with
 * Setting.BaseUrl, plus the logger. Code such as the claim window resolves services through
 * ServiceLocator.Current, so this constructor must run before those lookups.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Daltetec.Common.Logging;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.View;
using System.Windows.Media.Animation;

namespace Belrevel.Lobby.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // This makes ServiceLocator.Current resolve from SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // In design mode, none of these types are registered, so resolving them there fails.
            if (!GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<LobbyViewModel>();
                SimpleIoc.Default.Register<GameViewModel>();
                // The factory reads Setting.BaseUrl when the instance is first created, not at
                // registration.
                SimpleIoc.Default.Register<IAuthenticationService>(() => new AuthenticationClient(Setting.BaseUrl));
                SimpleIoc.Default.Register<IGameDataService>(() => new GameDataClient(Setting.BaseUrl));
                SimpleIoc.Default.Register<IGameAccessService>(() => new GameAccessClient(Setting.BaseUrl));
                SimpleIoc.Default.Register<IAnnouncementService>(() => new AnnouncementClient(Setting.BaseUrl));
                SimpleIoc.Default.Register<ICompetitionService>(() => new CompetitionClient(Setting.BaseUrl));
                SimpleIoc.Default.Register<ILobbyDataService>(() => new LobbyDataService(Setting.BaseUrl));
                SimpleIoc.Default.Register<ICommonLogger>(() => new NlogLogger(StaticData.LoggerName));

            }
           
            // MainViewModel is registered in both design and run modes.
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public LobbyViewModel LobbyViewModel
        {
            get
            {
                // SimpleIoc caches the default instance, so every binding gets the same
                // LobbyViewModel.
                return ServiceLocator.Current.GetInstance<LobbyViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
