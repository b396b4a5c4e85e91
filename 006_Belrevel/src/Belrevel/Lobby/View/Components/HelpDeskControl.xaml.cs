/*
 * Code-behind for a help-desk panel that hides itself when its OK handler fires, using the same
 * lazily located LobbyViewModel as its DataContext.
 */
using CommonServiceLocator;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belrevel.Lobby.View.Components
{
    /// <summary>
    /// Interaction logic for HelpDeskControl.xaml
    /// </summary>
    public partial class HelpDeskControl : UserControl, IUserControl
    {

        public HelpDeskControl()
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

        private void btnOK_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// This handler takes MouseButtonEventArgs, so it is bound to a mouse-button event rather
        /// than Click; keyboard presses on the button are swallowed by the preview key handler
        /// above.
        /// </summary>
        private void btnOKHelpDesk_Click(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
