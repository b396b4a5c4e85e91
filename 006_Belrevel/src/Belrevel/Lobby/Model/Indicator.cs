using GalaSoft.MvvmLight;

namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// One paging dot of the game list; the enabled one marks the page shown.
    /// </summary>
    public class Indicator : ViewModelBase
    {
        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }
    }
}
