/*
 * Code-behind for an inline change-password panel. A left-button press on its OK button trims the
 * three password boxes and runs the view model's local check, and it sends the change request only
 * if that check passes. The result pair then either hides the panel, clears every box and the
 * error text and shows a modal success box, or puts the returned message in the error text.
 * Editing any box clears the error and toggles that box's placeholder label. The view model is
 * taken from the DataContext, which is filled from the service locator on first use.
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
    /// Interaction logic for ChangePasswordControl.xaml
    /// </summary>
    public partial class ChangePasswordControl : UserControl, IUserControl
    {

        public ChangePasswordControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Same lazy lookup as the other lobby panels: an empty DataContext is set from the
        /// locator, and a context of another type yields null.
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
            // Swallowing the preview key event keeps the keyboard from activating the button,
            // leaving the mouse handler as the only way to submit.
            e.Handled = true;
        }

        private void btnOKChangePassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button)
            {
                var oldPassword = this.tbOldPassword.Password.Trim();
                var newPassword = this.tbNewPassword.Password.Trim();
                var confirmPassword = this.tbConfirmPassword.Password.Trim();

                // If Key is false, the handler stops here and shows Value as the message, so the
                // request is never sent for input the view model rejects.
                var valid = this.ViewModel.ValidateChangePassword(oldPassword, newPassword, confirmPassword);
                if (!valid.Key)
                {
                    this.tbChangePasswordError.Text = valid.Value;
                    this.tbChangePasswordError.Visibility = Visibility.Visible;
                    return;
                }

                var user = SessionData.AccountModel.Username;
                var changePasswordTask = this.ViewModel.ChangePassword(oldPassword, newPassword, confirmPassword);
                // The continuation can run on a pool thread, so its control updates are pushed to
                // the UI thread with Dispatcher.Invoke, which also blocks until the success dialog
                // is dismissed.
                changePasswordTask.ContinueWith(t =>
                {
                    if (t.IsFaulted && t.Exception != null)
                    {
                        Logger.Debug($"Change password for user {user} failed.");
                        Logger.Error(t.Exception);
                    }

                    // Key true means success; otherwise Value is the inline error text, which a
                    // faulted task fills with its error.
                    var result = t.IsFaulted ? new KeyValuePair<bool, string>(false, t.Exception.GetBaseException().Message) : t.Result;
                    if (result.Key)
                    {
                        this.Dispatcher.Invoke(() =>
                        {

                            this.Visibility = Visibility.Hidden;
                            this.tbOldPassword.Password = string.Empty;
                            this.tbNewPassword.Password = string.Empty;
                            this.tbConfirmPassword.Password = string.Empty;
                            this.tbChangePasswordError.Visibility = Visibility.Collapsed;
                            this.tbChangePasswordError.Text = string.Empty;

                            // Show messagebox
                            LobbyMessageBox messageBox = new LobbyMessageBox(isConfirm: false, message: "SUCCESSFULLY!");
                            var mainWindow = Window.GetWindow(this) as LobbyMainWindow;
                            // isPopupOpen on the main window is set while the dialog is up and
                            // reset by this OK handler; both steps are skipped if the host window
                            // is not a LobbyMainWindow.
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

                            this.tbChangePasswordError.Visibility = Visibility.Visible;
                            this.tbChangePasswordError.Text = result.Value;
                        });
                    }
                });

            }
            else
            {
                // Any sender other than a Button cancels: the panel hides, and all three boxes and
                // the error text are reset.
                this.Visibility = System.Windows.Visibility.Hidden;
                this.tbOldPassword.Password = string.Empty;
                this.tbNewPassword.Password = string.Empty;
                this.tbConfirmPassword.Password = string.Empty;
                this.tbChangePasswordError.Visibility = Visibility.Collapsed;
                this.tbChangePasswordError.Text = string.Empty;
            }
        }

        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tbChangePasswordError.Visibility = Visibility.Collapsed;
            this.tbChangePasswordError.Text = string.Empty;
            PasswordBox txtPassword = sender as PasswordBox;
            if (txtPassword != null)
            {
                // Each box's Tag selects its placeholder label: 1 selects the new-password label,
                // 2 the confirm label, and any other value selects the old-password label,
                // including a missing Tag, which converts to 0.
                var txtPasswordType = Convert.ToInt32(txtPassword.Tag);
                var txtPasswordLabel = lbOldPassword;
                switch (txtPasswordType)
                {
                    case 1:
                        txtPasswordLabel = lbNewPassword;
                        break;
                    case 2:
                        txtPasswordLabel = lbConfirmPassword;
                        break;
                }
                // The label acts as a placeholder that is visible only while its box is empty; for
                // example, typing one character into the box tagged 2 collapses lbConfirmPassword,
                // and deleting it shows the label again.
                txtPasswordLabel.Visibility = Visibility.Visible;
                if (txtPassword.Password.Length > 0)
                    txtPasswordLabel.Visibility = Visibility.Collapsed;
            }
        }
    }
}
