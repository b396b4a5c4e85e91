/*
 * Code-behind for an inline panel that changes the signed-in account's display name. A left-button
 * press on its OK button sends the trimmed text to the lobby view model. The returned
 * flag-and-message pair then either hides and clears the panel and confirms success in a modal
 * box, or shows the message in the error text. The view model comes from the DataContext, which is
 * filled from the service locator on first use, and every control update after the request goes
 * back through the dispatcher.
 */
using CommonServiceLocator;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belrevel.Lobby.View.Components
{
    /// <summary>
    /// Interaction logic for ChangeDisplaynameControl.xaml
    /// </summary>
    public partial class ChangeDisplaynameControl : UserControl, IUserControl
    {
   
        public ChangeDisplaynameControl()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Lazily fills an empty DataContext with the locator's LobbyViewModel, so the first read
        /// fixes the context; a DataContext of another type makes this return null.
        /// </summary>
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
            // Marking the tunnelling key event handled keeps Enter or Space from reaching the
            // button, so only the mouse handler below can submit.
            e.Handled = true;
        }

        private void btnOKChangeDisplayName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press from any other sender just hides the panel and clears the text without
            // sending a request.
            if (sender is Button)
            {
                var displayName = this.tbDisplayName.Text.Trim();
                // Read before the request starts, so the failure log names the account that sent
                // it.
                var user = SessionData.AccountModel.Username;
                var changeDisplayNameTask = this.ViewModel.ChangeDisplayName(displayName);

                // The continuation may run off the UI thread, which is why every control change
                // inside it goes through Dispatcher.Invoke.
                changeDisplayNameTask.ContinueWith(t =>
                {
                    if (t.IsFaulted && t.Exception != null)
                    {
                        Logger.Debug($"Change display name {displayName} for user {user} failed.");
                        Logger.Error(t.Exception);
                    }
                    // Key is the success flag; on failure Value holds the message shown inline, and a
                    // faulted task shows its error there too.
                    var result = t.IsFaulted ? new KeyValuePair<bool, string>(false, t.Exception.GetBaseException().Message) : t.Result;
                    if (result.Key)
                    {
                        // Invoke is synchronous, so this continuation stays blocked until the
                        // success dialog below is closed.
                        this.Dispatcher.Invoke(() =>
                        {

                            this.Visibility = System.Windows.Visibility.Hidden;
                            this.tbDisplayName.Text = string.Empty;
                            this.tbChangeDisplayNameError.Visibility = System.Windows.Visibility.Collapsed;
                            this.tbChangeDisplayNameError.Text = string.Empty;

                            // Show messagebox
                            LobbyMessageBox messageBox = new LobbyMessageBox(isConfirm: false, message: "SUCCESSFULLY!");
                            var mainWindow = Window.GetWindow(this) as LobbyMainWindow;
                            // The main window's isPopupOpen flag is raised just before the dialog
                            // opens and lowered here when OK is clicked; a host window that is not
                            // a LobbyMainWindow skips both steps.
                            messageBox.OKClick += (msg_o, msg_args) =>
                            {
                                if (mainWindow != null)
                                    mainWindow.isPopupOpen = false;
                                messageBox.Hide();
                            };
                            if (mainWindow != null)
                                mainWindow.isPopupOpen = true;

                            messageBox.Owner = Window.GetWindow(this);
                            messageBox.ShowDialog();
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {

                            this.tbChangeDisplayNameError.Visibility = System.Windows.Visibility.Visible;
                            this.tbChangeDisplayNameError.Text = result.Value;
                        });
                    }
                });
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                this.tbDisplayName.Text = string.Empty;
            }
        }
    }
}
