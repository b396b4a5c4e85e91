/*
 * Holds a bindable live-game URL; setting it raises a change notice for Url.
 */
using GalaSoft.MvvmLight;
namespace Belrevel.Lobby.ViewModel
{
    public class LiveGameViewModel :ViewModelBase
    {
        private string url;

        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                RaisePropertyChanged(() => Url);
            }
        }


    }
}
