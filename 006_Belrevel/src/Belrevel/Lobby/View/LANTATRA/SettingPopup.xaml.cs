/*
 * Settings popup shown over the lobby window. While active it dims its owner to half opacity. When
 * it loses focus it restores the owner, asks the LobbyWindow to dismiss it and closes itself. The
 * sound and logout handlers first mark that a button is closing the popup, so the deactivation
 * caused by their own Close call skips that restore-and-dismiss path. The sound handler hands over
 * to a volume popup with the same owner, and the logout handler calls the owner's Logout.
 */
using System;
using System.Windows.Input;

namespace Belrevel.Lobby.View.LANTATRA
{
    /// <summary>
    /// Interaction logic for SettingPopup.xaml
    /// </summary>
    public partial class SettingPopup
    {
        /// <summary>
        /// Set by either button before it calls Close, so the deactivation that Close triggers does
        /// not restore and dismiss the owner a second time.
        /// </summary>
        bool isCloseByButton = false;
        /// <summary>
        /// Makes the sound handler run once, since a repeated mouse-down could reach it before the
        /// popup has closed.
        /// </summary>
        bool isSoundClicked = false;
        bool isLogoutClicked = false;

        public SettingPopup()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
        }
   
        /// <summary>
        /// Reached when the user clicks away from the popup. The owner is cast to LobbyWindow here,
        /// so this popup must be owned by one.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            if (!isCloseByButton)
            {
                if (this.Owner != null)
                {

                    if (!isSoundClicked)
                    {
                        this.Owner.Activate();
                    }

                    ((LobbyWindow)this.Owner).Opacity = 1;
                    ((LobbyWindow)this.Owner).DismissPopup();
                    
                }

                this.Close();
            }
        }
      
        /// <summary>
        /// Dims the lobby for as long as the popup is in front. The deactivation path or the logout
        /// handler puts the opacity back to 1.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                ((LobbyWindow)this.Owner).Opacity = 0.5;
            }
        }

        private void stpSound_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isSoundClicked)
            {
                isSoundClicked = true;
                isCloseByButton = true;

                // The owner's opacity stays at 0.5 so the lobby remains dimmed behind the volume
                // popup. The volume popup inherits the same owner, which it may need for the same
                // dismissal.
                var popup = new EditVolumePopup();

                if (this.Owner != null)
                {
                    popup.Owner = this.Owner;
                    this.Owner.Opacity = 0.5;
                }

                
                this.Close();
                popup.Show();
            }
           
        }

        private void stpLogout_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isLogoutClicked)
            {
                isLogoutClicked = true;

                isCloseByButton = true;

                if (this.Owner != null)
                {
                    // Stops clicks on the lobby while the Logout call runs.
                    this.Owner.IsHitTestVisible = false;
                   
                    ((LobbyWindow)this.Owner).Opacity = 1;
                    ((LobbyWindow)this.Owner).Logout(null, false,true);
                }

                this.Close();
            }

        }
    }
}
