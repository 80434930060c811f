/*
 * Second step of sign-up: it takes the username passed in the query string, collects email,
 * password and phone, validates the first two, and calls VineNetworkController.CreateAccount. On
 * success it saves the auth data, uploads the photo that page one left in isolated storage as the
 * avatar, and opens the main page. While the request is awaited, _requestInProgress, the disabled
 * OK button and the overlays block a second submission, and the finally block resets all of them.
 * Field values are stored in PhoneApplicationService state when the page is left so they can be
 * restored on return; page one removes them when a new sign-up begins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Phone.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;
using System.Text.RegularExpressions;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace syterex
{
    public partial class VineSignupPage2 : PhoneApplicationPage
    {
        /// <summary>
        /// Set only once validation passes and cleared in finally, so a tap during the awaited
        /// request returns early instead of sending a second request.
        /// </summary>
        private bool _requestInProgress = false;
        /// <summary>
        /// Filled from the query string in OnNavigatedTo and sent as the username to CreateAccount.
        /// </summary>
        private string _userName = string.Empty;
        public VineSignupPage2()
        {
            InitializeComponent();
            DataContext = new View_Models.VineProfilePageViewModel(true);
        }

        /// <summary>
        /// This is a cast of DataContext, so it is null if DataContext ever holds another type.
        /// </summary>
        private View_Models.VineProfilePageViewModel ViewModel
        {
            get
            {
                return this.DataContext as View_Models.VineProfilePageViewModel;
            }
        }

        private void PerformLocalizationAdjustments()
        {
            // The font size is overridden only when the resource string is non-empty, and the
            // value must parse as an int. The same size is applied to all three labels.
            if (!string.IsNullOrEmpty(AppResources.Z_SIGNUP_PAGE_LABEL_FONT_SIZE))
            {
                EmailLabel.FontSize = int.Parse(AppResources.Z_SIGNUP_PAGE_LABEL_FONT_SIZE);
                PasswordLabel.FontSize = int.Parse(AppResources.Z_SIGNUP_PAGE_LABEL_FONT_SIZE);
                PhoneLabel.FontSize = int.Parse(AppResources.Z_SIGNUP_PAGE_LABEL_FONT_SIZE);
            }
        }

        private void Phone_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter in Email moves to Password, Enter in Password moves to Phone, and Enter
                // here submits, giving the order Email, Password, Phone, submit.
                SignUpNext_Click(sender, e); 
            }
        }

        private void Password_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Phone.Focus();
            }
        }

        private void Email_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Password.Focus();
            }
        }

        private void Email_Loaded(object sender, RoutedEventArgs e)
        {
            Email.Focus();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Without a non-empty username from page one there is nothing to register, so the page
            // goes back.
            if (!NavigationContext.QueryString.Keys.Contains(VineConstants.KEY_VINEAUTHDATA_USERNAME) || string.IsNullOrEmpty(NavigationContext.QueryString[VineConstants.KEY_VINEAUTHDATA_USERNAME]))
            {
                NavigationService.GoBack();
            }
            else
            {
                _userName = NavigationContext.QueryString[VineConstants.KEY_VINEAUTHDATA_USERNAME];
            }

            PerformLocalizationAdjustments();

            // The three keys are written together on exit, so they are read together here. If any
            // read fails, the catch stops the restore, and fields assigned before the failure keep
            // their values.
            if (PhoneApplicationService.Current.State.ContainsKey("Email"))
            {
                try
                {
                    Email.Text = PhoneApplicationService.Current.State["Email"].ToString();
                    Password.Password = PhoneApplicationService.Current.State["Password"].ToString();
                    Phone.Text = PhoneApplicationService.Current.State["Phone"].ToString();

                    EmailHint.Opacity = (Email.Text.Length > 0) ? 0 : 1;
                    PasswordHint.Opacity = (Password.Password.Length > 0) ? 0 : 1;
                    PhoneHint.Opacity = (Phone.Text.Length > 0) ? 0 : 1;
                }
                catch (Exception)
                {
                   
                }

            }

            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.Create;

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // All three fields are stored on every navigation away, including to the main page, so
            // a later return can refill them.
            PhoneApplicationService.Current.State["Email"] = Email.Text;
            PhoneApplicationService.Current.State["Password"] = Password.Password;
            PhoneApplicationService.Current.State["Phone"] = Phone.Text;


            base.OnNavigatedFrom(e);
        }
                
        private async void SignUpNext_Click(object sender, System.EventArgs e)
        {
            // The overlay appears before any check, and every early validation exit collapses it
            // again before showing its message.
            Overlay.Visibility = Visibility.Visible;
            if (_requestInProgress)
            {
                return;
            }
            var validateEmailRegex = new Regex(VineConstants.REGEX_VALIDATE_EMAIL);
            var validatePasswordRegex = new Regex(VineConstants.REGEX_VALIDATE_PASSWORD);
            if (!validateEmailRegex.IsMatch(Email.Text))
            {
                Overlay.Visibility = Visibility.Collapsed;    
                MessageBox.Show(AppResources.InvalidEmailAddress, VineConstants.APP_NAME, MessageBoxButton.OK);
                return;
            }
            // The password must both match the regex and be at least 8 characters long. For
            // example, a 7-character password that matches is still rejected.
            if (!validatePasswordRegex.IsMatch(Password.Password) || Password.Password.Length < 8)
            {
                Overlay.Visibility = Visibility.Collapsed;  
                MessageBox.Show(AppResources.InvalidPass, VineConstants.APP_NAME, MessageBoxButton.OK);
                return;
            }

            // Busy state starts only after validation, so invalid input never locks the button.
            _requestInProgress = true;
            this.UpdateUIWhilePerformingRequest(true);
            ViewModel.IsBusy = true; 

            bool accountCreated = false;
            try
            {

                // The phone number is sent as typed, without any check on this page.
                VineBaseServerResponse<VineAuthData> serverResponse = await VineNetworkController.CreateAccount(_userName, Email.Text, Password.Password, Phone.Text,"","");

                // The request counts as failed if the response is null or Success is null or
                // false. The message shown is the server's Error text if there is one; otherwise
                // network availability chooses between the no-response and no-network messages.
                if (serverResponse == null || !serverResponse.Success.HasValue || !serverResponse.Success.Value)
                {
                    if (serverResponse == null || string.IsNullOrWhiteSpace(serverResponse.Error))
                    {
                        if (DeviceNetworkInformation.IsNetworkAvailable)
                        {
                            MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
                        }
                        else
                        {
                            MessageBox.Show(AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        MessageBox.Show(serverResponse.Error, VineConstants.APP_NAME, MessageBoxButton.OK);
                    }
                }
                else
                {
                    VineAuthData.SaveAuthData();
                    // This is set right after the auth data is saved, so the catch below can tell
                    // whether the account already exists.
                    accountCreated = true;

                    using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        string USER_IMAGE_NAME = VineConstants.KEY_SIGNUPUSERIMAGE;
                        // The avatar is uploaded only if page one saved the file, and the upload
                        // result is not checked, so the page goes on whether or not it succeeds.
                        if (isolatedStorageFile.FileExists(USER_IMAGE_NAME))
                        {
                            using (IsolatedStorageFileStream fileStream = isolatedStorageFile.OpenFile(USER_IMAGE_NAME, System.IO.FileMode.Open))
                            {
                                await VineNetworkController.UpdateAvatar(fileStream);
                                fileStream.Close();
                            }
                        }

                    }
                    

                    // Only this success branch reaches here, so Success is true and the main page
                    // follows the upload.
                    if (serverResponse != null && serverResponse.Success != null && serverResponse.Success.Value)
                    {
                        this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_MAIN_PAGE, UriKind.Relative));
                    }
                }

            }
            catch (Exception)
            {
                // Once the account exists a failed avatar upload still goes on to the main page,
                // so a retry does not create the account again; before that the failure is shown.
                Overlay.Visibility = Visibility.Collapsed;  
                if (accountCreated)
                {
                    this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_MAIN_PAGE, UriKind.Relative));
                }
                else
                {
                    MessageBox.Show(DeviceNetworkInformation.IsNetworkAvailable ? AppResources.NoResponseFromServerError : AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
            }        
            finally
            {
                // The finally block runs after success, failure or an exception, even after
                // navigation has started, re-enabling the button and clearing all busy visuals.
                _requestInProgress = false;
                ViewModel.IsBusy = false;
                Overlay.Visibility = Visibility.Collapsed;  
                this.UpdateUIWhilePerformingRequest(false);
            }
        }

        private void UpdateUIWhilePerformingRequest(bool busy)
        {
            // When busy is true, the OK button is disabled and DarkBackground is shown; false
            // reverses both.
            ApplicationBarIconButton okButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            okButton.IsEnabled = !busy;
            if (busy)
            {
                DarkBackground.Visibility = Visibility.Visible;
            }
            else
            {
                DarkBackground.Visibility = Visibility.Collapsed;
            }
        }

        #region Layout
        private void Tap_PasswordHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Password.Focus();         
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (Password.Password.Length > 0)
                PasswordHint.Opacity = 0;
            else
                PasswordHint.Opacity = 1;
            // Pushes the current password to its binding source on every change rather than
            // waiting for the binding's own update timing.
            BindingExpression bindingExpr = Password.GetBindingExpression(PasswordBox.PasswordProperty);
            bindingExpr.UpdateSource();
        }

        private void Tap_EmailHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Email.Focus();
        }

        private void Email_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (Email.Text.Length > 0)
                EmailHint.Opacity = 0;
            else
                EmailHint.Opacity = 1;
            // Email is pushed to its binding source on every keystroke, as the password is.
            BindingExpression bindingExpr = Email.GetBindingExpression(TextBox.TextProperty);
            bindingExpr.UpdateSource();
        }

        private void Phone_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (Phone.Text.Length > 0)
                PhoneHint.Opacity = 0;
            else
                PhoneHint.Opacity = 1;
        }

        private void Tap_PhoneHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Phone.Focus();
        }

        private void InputField_GotFocus(object sender, RoutedEventArgs e)
        {
            // Each input field shifts EmailStackPanel up by 75 on focus, and InputField_LostFocus
            // shifts it back by the same amount. The two must stay paired or the offset piles up;
            // moving between fields applies one loss and one gain, for a net change of zero.
            var currMargins = EmailStackPanel.Margin;
            EmailStackPanel.Margin = new Thickness(currMargins.Left, currMargins.Top - 75, currMargins.Right, currMargins.Bottom);
        }

        private void InputField_LostFocus(object sender, RoutedEventArgs e)
        {
            var currMargins = EmailStackPanel.Margin;
            EmailStackPanel.Margin = new Thickness(currMargins.Left, currMargins.Top + 75, currMargins.Right, currMargins.Bottom);
        }
        #endregion
    }
}
