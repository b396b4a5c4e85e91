/*
 * Bindable pair of an image name and URL. The public setters raise PropertyChanged, while the
 * private auto-properties behind them store the values directly.
 */
using GalaSoft.MvvmLight;

namespace Belrevel.Lobby.Model
{
    public class GameModel : ObservableObject
    {
        private string imageName { get; set; }
        private string imageUrl { get; set; }
        public string ImageName
        {
            get
            {
                return imageName;
            }
            set
            {
                imageName = value;
                RaisePropertyChanged(() => ImageName);
            }
        }

        public string ImageUrl
        {
            get
            {
                return imageUrl;
            }
            set
            {
                imageUrl = value;
                RaisePropertyChanged(() => ImageUrl);
            }
        }

    }
}
