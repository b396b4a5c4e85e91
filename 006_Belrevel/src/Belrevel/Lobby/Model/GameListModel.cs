/*
 * Bindable holder of game and image lists, both of which start empty.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Belrevel.Lobby.Model
{
    public class GameListModel : ViewModelBase
    {
        private List<GameInfo> game;

        public List<GameInfo> Game
        {
            get { return game; }
            // Only assigning a new list raises the change notice; adding items to the current list
            // does not.
            set
            {
                game = value;
                RaisePropertyChanged(() => Game);

            }
        }

        public List<ImageInfo> Image { get; set; }

        public GameListModel()
        {

            game = new List<GameInfo>();
            Image = new List<ImageInfo>();
        }
    }
}
