/*
 * Sends the typed e-mail address to the server as a password reset request. On each change, the
 * text box pushes its text into the view model. The app bar button then sends that address, with
 * the button disabled and a progress indicator shown while it waits. The outcome picks one of four
 * messages: sent (and go back), the server's own error text, no response while a network is
 * available, or no network.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace syterex
{
    /// <summary>
    /// Asks the server to send a password reset e-mail to the address typed, then returns.
    /// </summary>
    public partial class ForgotPasswordPage : PhoneApplicationPage
    {
        private ForgotPasswordPageViewModel ViewModel
        {
            get { return DataContext as ForgotPasswordPageViewModel; }
        }

        public ForgotPasswordPage()
        {
            InitializeComponent();
            DataContext = new ForgotPasswordPageViewModel();
        }

        /// <summary>
        /// The button label comes from the localized resources each time the page is shown. The
        /// e-mail box takes focus so the keyboard opens at once.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.Send;
            Email.Focus();
            base.OnNavigatedTo(e);
        }

        private void Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Email.Text.Length > 0)
            {
                ViewModel.hidePasswordHintText();
            }

            // Pushed on every change, since tapping the app bar does not take the focus from the box.
            Email.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// The button stays disabled across the await, so the request cannot be sent twice. It is
        /// enabled again before any message box appears, whatever the outcome.
        /// </summary>
        private async void Click_AppBarSendButton(object sender, EventArgs e)
        {
            var sendButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            sendButton.IsEnabled = false;
            ProgressIndicator.Visibility = Visibility.Visible;

            VineBaseServerResponse<VineAuthData> response = await VineNetworkController.ForgotPassword(ViewModel.EmailAddress);

            ProgressIndicator.Visibility = Visibility.Collapsed;
            sendButton.IsEnabled = true;

            if (response != null && response.Success == true)
            {
                MessageBox.Show(AppResources.ForgotPasswordSent, VineConstants.APP_NAME, MessageBoxButton.OK);
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            else if (response != null && !string.IsNullOrWhiteSpace(response.Error))
            {
                // A failed response that carries error text shows that text as it stands.
                MessageBox.Show(response.Error, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else if (DeviceNetworkInformation.IsNetworkAvailable)
            {
                // A null or failed response with no error text is split by whether the phone has
                // any network at all.
                MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }
    }
}
