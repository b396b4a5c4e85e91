/*
 * A modal WPF window that transfers credit from the signed-in session account to another account,
 * and updates the session balance when the transfer succeeds. Confirm_Click first checks the form
 * through IsValid. It then builds and signs the request fields and runs the service call on a
 * background task. Afterwards it returns to the UI thread to re-enable the form and to close the
 * window if no error was recorded. The errorMessage field is shared by validation, the background
 * task and FormatErrorMessage, and an empty value means success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System.Collections;
using System.Management;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.Core.Store;
using Daltetec.Contract.Models;

namespace Belrevel.Lobby
{
    /// <summary>
    /// Interaction logic for TransferPoint.xaml
    /// </summary>
    public partial class TransferPoint : Window
    {
        /// <summary>
        /// The hint text that the XAML puts in tbErrorMessage. It is shown again in white whenever
        /// errorMessage is empty.
        /// </summary>
        private string defaultErrorMessage;
        private double parentWidth;
        private double parentHeight;
        /// <summary>
        /// Set by IsValid, or by a failed transfer. FormatErrorMessage shows it, and the completion
        /// step reads it to decide whether to close.
        /// </summary>
        private string errorMessage;

        public TransferPoint(double parentWidth, double parentHeight)
        {
            InitializeComponent();
            this.parentWidth = parentWidth;
            this.parentHeight = parentHeight;
            tbUpline.Text = SessionData.AccountModel.Upline;

            // This must be captured before any FormatErrorMessage call replaces the text, or the
            // hint would be lost.
            defaultErrorMessage = tbErrorMessage.Text;
            FitParentSize();
        }

        void FitParentSize()
        {
            // Only a parent of 650 or narrower shrinks the window: for example, a parent width of
            // 640 gives a 400x270 window with smaller fonts. Wider parents keep the XAML sizes.
            if (parentWidth <= 650)
            {
                Height = 270;
                Width = 400;
                labelTitle.FontSize = 23;
                labelUsername.FontSize = labelAmount.FontSize = labelPwd.FontSize = 15;
                tbErrorMessage.FontSize = 12;
                btnConfirm.Height = 30;
                btnConfirm.FontSize = 15;
                btnConfirm.Width = 80;
                btnCancel.Width = 80;
                btnCancel.Height = 30;
                btnCancel.FontSize = 15;
                tbUpline.FontSize = tbUser.FontSize = tbAmount.FontSize = 15;
                tbPassword.FontSize = 17;
            }
        }

        /// <summary>
        /// The service is resolved from the service locator on every access rather than being
        /// cached.
        /// </summary>
        IGameAccessService gameAccessService
        {
            get { return ServiceLocator.Current.GetInstance<IGameAccessService>(); }
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Write-only. False blocks input on gridBody and shows the spinning loading image, while
        /// true hides the image and stops the same storyboard resource.
        /// </summary>
        bool EnableControl
        {
            set
            {
                gridBody.IsHitTestVisible = value;
                Storyboard storyboard;
                if (!value)
                {
                    imgGameLoading.Visibility = System.Windows.Visibility.Visible;

                    storyboard = FindResource("sbLoading") as Storyboard;
                    Storyboard.SetTarget(storyboard, imgGameLoading);
                    storyboard.Begin();
                }
                else
                {
                    imgGameLoading.Visibility = System.Windows.Visibility.Collapsed;

                    storyboard = FindResource("sbLoading") as Storyboard;
                    storyboard.Stop();
                }
            }
        }

        void tbAmount_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Accepts either a dot followed by digits, or digits with at most one dot. The text
            // tested is what the box would hold after this input is inserted at the caret: "12"
            // plus "." gives "12.", which passes, while "12.5" plus "." gives "12.5.", which is
            // rejected.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        string Sign(IDictionary<string, string> data, string secretKey) => Belrevel.Lobby.Helpers.SignatureHelper.Sign(data, secretKey);

        void FormatErrorMessage()
        {
            // Marshals to the UI thread, because the transfer task also calls this method.
            this.Dispatcher.Invoke(() =>
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    tbErrorMessage.Foreground = new System.Windows.Media.SolidColorBrush(Colors.White);
                    tbErrorMessage.Text = defaultErrorMessage;
                }
                else
                {
                    tbErrorMessage.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Red);
                    tbErrorMessage.Text = errorMessage;
                }
            });
        }

        /// <summary>
        /// Sets the owner before the modal call, which blocks until the window closes.
        /// </summary>
        public void ShowDialog(Window owner)
        {
            Owner = owner;
            base.ShowDialog();
        }

        void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Reading IsValid clears errorMessage or sets it to the first rule that failed.
            if (IsValid)
            {
                try
                {
                    EnableControl = false;

                    // These fields are the input to the signature, keyed with the session hash.
                    // Value is formatted under the invariant culture, so the signed text does not
                    // depend on the machine's culture.
                    Dictionary<string, string> dtData = new Dictionary<string, string>();
                    dtData.Add("Username", Username);
                    dtData.Add("Password", Password);
                    dtData.Add("Value", Amount.ToString(StaticData.FormatTwoDecimal, CultureInfo.InvariantCulture));

                    // The values are read here on the UI thread, because WPF controls cannot be
                    // read from the background task.
                    string username = Username;
                    string password = Password;
                    decimal amount = Amount;
                    // The task is not awaited, so Confirm_Click returns at once. The outer catch
                    // covers only failures before the task starts.
                    var asyncTaskGetAccount = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            string sign = Sign(dtData, SessionData.AccountModel.SessionHash);

                            // The session balance changes only when the call returns without
                            // throwing.
                            SessionData.Balance = gameAccessService.TransferCredit(SessionData.AccountModel.SessionOCode, new MemberTransferRequest()
                            {
                                Username = username,
                                Password = password,
                                Value = amount
                            },
                            sign);

                            Logger.Debug(string.Format("Transfer {0} {1} to account {2} successfully",
                                SessionData.AccountModel.Currency, amount, username));
                        }
                        catch (Exception exception)
                        {
                            Logger.Debug(string.Format("Transfer {0} {1} to account {2} failed",
                                SessionData.AccountModel.Currency, amount, username));
                            Logger.Error(exception);
                            // Leaving errorMessage set keeps the window open in the completion
                            // step below.
                            errorMessage = exception.Message;
                            FormatErrorMessage();
                        }

                        // Runs after both success and failure. It closes the window only when
                        // errorMessage is still empty, as IsValid left it.
                        this.Dispatcher.Invoke(() =>
                        {
                            EnableControl = true;
                            if (string.IsNullOrEmpty(errorMessage))
                            {
                                Close();
                            }
                        });
                    });
                }
                catch (Exception exception)
                {
                    // Reached only if building the request or starting the task throws. The form
                    // is re-enabled here directly.
                    Logger.Debug(string.Format("Transfer {0} {1} to account {2} failed",
                                SessionData.AccountModel.Currency, Amount, Username));
                    Logger.Error(exception);
                    errorMessage = exception.Message;
                    FormatErrorMessage();
                    EnableControl = true;
                }
            }
            else
            {
                FormatErrorMessage();
            }
        }

        string Username
        {
            // The trimmed upline prefix and user text are joined with no separator, so "ab" and
            // "123" give "ab123".
            get { return tbUpline.Text.Trim() + tbUser.Text.Trim(); }
        }

        decimal Amount
        {
            get
            {
                decimal amount;
                // If parsing fails, amount is left at 0, so text such as "." gives an Amount of 0
                // rather than an error. The input filter allows a dot only, whatever the culture.
                Decimal.TryParse(tbAmount.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
                // Rounded to two places with midpoints rounded away from zero: 12.345 gives 12.35
                // and 12.344 gives 12.34.
                return decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
            }
        }

        string Password
        {
            // Trimmed, so leading and trailing spaces are not sent or signed.
            get { return tbPassword.Password.Trim(); }
        }

        bool IsValid
        {
            get
            {
                // The checks run in order, and the first failure wins. Whitespace-only input
                // counts as empty, but an amount of "." passes and later yields 0.
                errorMessage = string.Empty;
                if (string.IsNullOrEmpty(tbUser.Text.Trim()))
                {
                    errorMessage = "User and amount can not be empty";
                    return false;
                }
                if (string.IsNullOrEmpty(tbAmount.Text.Trim()))
                {
                    errorMessage = "User and amount can not be empty";
                    return false;
                }
                if (string.IsNullOrEmpty(tbPassword.Password.Trim()))
                {
                    errorMessage = "Invalid Password";
                    return false;
                }
                return true;
            }
        }
    }
}
