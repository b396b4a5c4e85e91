/*
 * Code-behind for an in-lobby message panel whose OK click only hides it; its view model is read
 * from the DataContext, which is set lazily from the service locator.
 */
using CommonServiceLocator;
using Belrevel.Lobby.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belrevel.Lobby.View.Components
{
    /// <summary>
    /// Interaction logic for GameMessageBoxControl.xaml
    /// </summary>
    public partial class GameMessageBoxControl : UserControl, IUserControl
    {

        public GameMessageBoxControl()
        {
            InitializeComponent();
        }

        public LobbyViewModel ViewModel
        {
            get
            {
                if (this.DataContext == null)
                    this.DataContext = ServiceLocator.Current.GetInstance<LobbyViewModel>();

                return this.DataContext as LobbyViewModel;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnOK_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handling the preview key event stops the keyboard from pressing OK, so the panel
            // closes only by mouse click.
            e.Handled = true;
        }
    }
}
