/*
 * Drives a profile settings page: on arrival it fetches the signed-in user's profile into a view
 * model, fills the connected-account labels and the version text, and keeps the save button in
 * step with network state and the selected pivot item. Text boxes push every edit into the view
 * model, and the save handler checks the raw box text, then sends the view model's values in one
 * profile update. Facebook and Twitter links are connected or disconnected through a social
 * platform factory and the network controller, with a shared confirmation dialog for disconnects.
 * The flags _isLoggingOut and _savingSettings keep logout and save from running into each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using windows_phone.Social;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using valritec.Models;
using valritec.Utilities;
using jallevo.Resources;
using jallevo;
using syterex.View_Models;
using jallevo.Utilities;
using syterex.Utilities;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;
namespace syterex
{
    public partial class VineSettingsPage : PhoneApplicationPage
    {
        #region Properties
        public string QueryString { get; set; }

        /// <summary>
        /// True only when the stored auth key is neither null nor empty.
        /// </summary>
        public bool IsLoggedIn { get { return !(string.IsNullOrEmpty(VineAuthData.Key)); } }

        /// <summary>
        /// Set by Tap_Logout and checked first in the save handler, so a save tapped after logout
        /// sends nothing.
        /// </summary>
        private bool _isLoggingOut = false;
        /// <summary>
        /// True only while a profile update is in flight; Tap_Logout does nothing while it is set.
        /// </summary>
        private bool _savingSettings = false;
        /// <summary>
        /// Set on load when the fetched profile already has a phone. On save, an emptied phone box
        /// is then sent as an empty string.
        /// </summary>
        private bool _hasValidPhone = false;
        /// <summary>
        /// Set on load when the fetched profile already has an email. Only then does save check the
        /// email box's length and pattern.
        /// </summary>
        private bool _hasValidEmail = false;
        #endregion

        #region Private Helpers
        VineProfilePageViewModel ViewModel
        {
            get
            {
                // Returns null if DataContext is ever replaced by an object of another type. The
                // constructor sets the expected view model.
                return DataContext as VineProfilePageViewModel;
            }
        }
        #endregion

        #region Constructor
        public VineSettingsPage()
        {
            InitializeComponent();
            // The view model must exist before any handler runs, because every handler reads it
            // through DataContext.
            DataContext = new VineProfilePageViewModel(false);
            ((SolidColorBrush)Application.Current.Resources["PhoneDisabledBrush"]).Color = Colors.LightGray;
            ((SolidColorBrush)Application.Current.Resources["PhoneRadioCheckBoxCheckBrush"]).Color = Colors.Black;
            ((SolidColorBrush)Application.Current.Resources["PhoneRadioCheckBoxPressedBrush"]).Color = (Color)Application.Current.Resources["VineGreenColor"];
            AddAppBarMenuItems();
        }
        private void AddAppBarMenuItems()
        {
            // The inner call adds the Find People item and its result is the target of the outer
            // call. The outer call adds one item whose text is Unmute or Mute, depending on the
            // current muted state.
            AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(this.ApplicationBar, AppResources.FindPeople, FindPeople_Click), XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute, Mute_Click);
        }
        #endregion

        #region Helpers
        void Phone_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus along the chain Username, Description, Location, Email, Phone, and
            // then to the pivot, which takes focus off the text boxes.
            if (e.Key == Key.Enter)
                PivotGeneral.Focus();
        }

        void Email_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Phone.Focus();
        }

        void Location_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Email.Focus();
        }

        void Description_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Location.Focus();
        }

        void Username_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Description.Focus();
        }

        void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit is copied into the view model at once, so the save handler and
            // sendResetPassword see what is on screen without a separate read.
            var viewModel = (DataContext as VineProfilePageViewModel);
            viewModel.Username = Username.Text;
        }

        void DescriptionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (DataContext as VineProfilePageViewModel);
            viewModel.Description = Description.Text;
        }

        void LocationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (DataContext as VineProfilePageViewModel);
            viewModel.Location = Location.Text;
        }

        void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (DataContext as VineProfilePageViewModel);
            viewModel.Email = Email.Text;
        }

        void PhoneTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (DataContext as VineProfilePageViewModel);
            viewModel.Phone = Phone.Text;
        }

        void Tap_EmailHintText(object sender, GestureEventArgs e)
        {
            Email.Focus();
        }

        void Tap_PhoneHintText(object sender, GestureEventArgs e)
        {
            Phone.Focus();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While a social sign-in popup is open, Back closes the popup instead of leaving the
            // page. The busy state and app bar hidden for the popup are restored here.
            if (windows_phone.Social.PlatformFactory.IsCurrentPopupOpen())
            {
                e.Cancel = true;// cancels the back button
                this.ViewModel.IsBusy = false;
                windows_phone.Social.PlatformFactory.DismissCurrentPopup();
                this.ApplicationBar.IsVisible = true;
            }
            // Runs in both cases. When e.Cancel was set above, the navigation stays cancelled.
            base.OnBackKeyPress(e);
        }
        #endregion

        #region Overrides

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            var viewModel = DataContext as VineProfilePageViewModel;

            // Buttons[0] is the save button throughout this page. It starts disabled when no
            // network is reported.
            var appBarSaveButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appBarSaveButton.IsEnabled = viewModel.IsNetworkAvailable;

            ApplicationBar.IsVisible = true;

            // The hide-sensitive-content switch can only be changed when the phone is not in the
            // alternate application profile mode.
            viewModel.HideSensitiveContentSwitchEnabled = (Windows.Phone.ApplicationModel.ApplicationProfile.Modes != Windows.Phone.ApplicationModel.ApplicationProfileModes.Alternate);

            PerformLocalizationAdjustments();
            // The busy indicator covers only the profile fetch. The flag is cleared before the
            // response is checked, so it is cleared on failure too.
            ViewModel.IsBusy = true;
            VineBaseServerResponse<VineProfileData> profileResponse = await VineNetworkController.GetMyProfile(true);

            ViewModel.IsBusy = false;
            if (profileResponse != null && profileResponse.Success == true)
            {
                viewModel.ProfileData = profileResponse.Data;
                // The flags are raised only from server data. Emails typed into an account that
                // had none skip the email checks at save.
                if (!string.IsNullOrEmpty(viewModel.Email))
                {
                    _hasValidEmail = true;
                }
                if (!string.IsNullOrEmpty(viewModel.Phone))
                {
                    _hasValidPhone = true;
                }
            }
            // Tilt feedback is switched off for the three toggle switches.
            TiltEffect.SetSuppressTilt(this.PrivateToggleSwitch, true);
            TiltEffect.SetSuppressTilt(this.HideSensitiveContentToggleSwitch, true);
            TiltEffect.SetSuppressTilt(this.SensitivePostsToggleSwitch, true);

            // The connection labels come from ProfileData as held by the view model after the
            // fetch step.
            if ((viewModel.ProfileData.FacebookConnected))
            {
                this.FacebookId.Text = AppResources.Connected;
            }
            else
            {
                this.FacebookId.Text = AppResources.NotConnected;
            }
            if ((viewModel.ProfileData.TwitterConnected))
            {
                this.TwitterId.Text = AppResources.Connected;
            }
            else
            {
                this.TwitterId.Text = AppResources.NotConnected;
            }

            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.Save;

            // Sets the mute menu text again on every visit, since the muted state may have changed
            // on another page.
            AppBarHelper.SetMenuText(XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute);

            // Reads the Version attribute of the single App element in the packaged manifest.
            // SingleOrDefault throws if there is more than one App element.
            var version = XElement.Load("WMAppManifest.xml")
                    .Descendants("App")
                    .SingleOrDefault()
                    .Attribute("Version").Value;

            AppVersion.Text = AppResources.VineLLC + " " + AppResources.VersionPrefix + version;
            base.OnNavigatedTo(e);

            UpdateBetaSettings();
        }

        private void PerformLocalizationAdjustments()
        {
            // Each override is an optional localized resource, and an empty value keeps the XAML
            // size. A non-numeric value makes int.Parse throw a FormatException.
            if (!string.IsNullOrEmpty(AppResources.Z_SETTINGS_PAGE_ACCOUNTS_LABELS_FONT_SIZE))
            {
                EmailLabel.FontSize = int.Parse(AppResources.Z_SETTINGS_PAGE_ACCOUNTS_LABELS_FONT_SIZE);//Change size
                PhoneLabel.FontSize = int.Parse(AppResources.Z_SETTINGS_PAGE_ACCOUNTS_LABELS_FONT_SIZE);
            }
            if (!string.IsNullOrEmpty(AppResources.Z_SETTINGS_PAGE_PIVOT_TOP_MARGIN))
            {
                // Only the top margin is changed; the other three sides become 0. A resource value
                // of 20 gives Thickness(0, 20, 0, 0).
                pivotSettings.Margin = new System.Windows.Thickness(0, int.Parse(AppResources.Z_SETTINGS_PAGE_PIVOT_TOP_MARGIN), 0, 0);
            }
        }
        async void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled chooser, or one that returns no stream, changes nothing.
            if (e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
            {
                var writableBmp = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
                // The preview is shown before the upload; a failed upload puts the old image back
                // and tells the user.
                var oldSource = imgProfile.Source;
                imgProfile.Source = writableBmp;

                // The decoded bitmap is encoded again as JPEG for upload, so the upload matches
                // the preview shown.
                Stream stream = ImageUtilities.ConvertToJpeg(writableBmp);

                ViewModel.IsBusy = true;
                var avatarResponse = await VineNetworkController.UpdateAvatar(stream);
                ViewModel.IsBusy = false;
                // A null response and an unsuccessful response are handled the same way.
                if (avatarResponse == null || avatarResponse.Success != true)
                {
                    imgProfile.Source = oldSource;
                    MessageBox.Show(AppResources.SettingsUpdateError, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
            }
        }
        #endregion

        #region Events
        void Tap_Logout(object sender, GestureEventArgs e)
        {
            // A logout tap during a save is ignored. Otherwise the flag is set first, the server
            // logout is called, local auth data is cleared, and the page navigates to the launch
            // page.
            if (!_savingSettings)
            {
                _isLoggingOut = true;
                VineNetworkController.Logout();
                VineAuthData.ResetAuthData();
                this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_LAUNCH_PAGE, UriKind.Relative));
            }
        }

        void Tap_ResetPassword(object sender, GestureEventArgs e)
        {
            // Network availability is checked before the prompt, so the user is never asked to
            // confirm a request that cannot be sent.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show(AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
                return;
            }
            var messageBox = new CustomMessageBox()
            {
                Title = VineConstants.APP_NAME,
                Message = AppResources.ResetPasswordPrompt,
                RightButtonContent = AppResources.ContextMenuCancel,
                LeftButtonContent = AppResources.Send,
            };
            messageBox.Dismissed += (s1, e1) =>
            {
                switch (e1.Result)
                {
                    case CustomMessageBoxResult.LeftButton:
                        // Only the Send button starts the request; any other result just closes
                        // the dialog.
                        sendResetPassword();
                        break;
                    case CustomMessageBoxResult.RightButton:
                        messageBox.Dismiss();
                        break;
                    default:
                        break;
                }
            };
            messageBox.Show();
        }

        async void sendResetPassword()
        {
            var viewModel = (DataContext as VineProfilePageViewModel);
            ViewModel.IsBusy = true;
            // Sends the address currently in the email box, via the view model, which may differ
            // from the saved profile email. Success shows no message.
            VineBaseServerResponse<VineAuthData> resetResponse = await VineNetworkController.ResetPassword(viewModel.Email);
            ViewModel.IsBusy = false;
            if (resetResponse == null || resetResponse.Success != true)
            {
                MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Regex.IsMatch throws ArgumentNullException for a null input. Otherwise the result is
        /// true only when the whole string matches the pattern.
        /// </summary>
        public static bool IsValidEmail(string strIn)
        {
            // Return true if strIn is in valid e-mail format.
            return Regex.IsMatch(strIn, @"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
        }
        void Tap_InviteText(object sender, GestureEventArgs e)
        {
            VineSendInviteUtility.SendTextMessageInvite();
        }

        void Tap_InviteEmail(object sender, GestureEventArgs e)
        {
            VineSendInviteUtility.SendEmailInvite();
        }

        void Tap_Feedback(object sender, GestureEventArgs e)
        {
            VineSendInviteUtility.SendFeedback();
        }

        void Tap_Terms(object sender, GestureEventArgs e)
        {
            // The web view page gets the target address and a stylesheet key as two query
            // parameters. The values are appended as they are, without escaping.
            this.NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_WEB_VIEW_PAGE + "?" + VineConstants.KEY_URL_TYPE + "=" + VineConstants.VINE_TOS_URL + "&" + VineConstants.KEY_CSS + "=" + VineConstants.VINE_TOS_CSS, UriKind.Relative));
        }

        void Tap_Privacy(object sender, GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_WEB_VIEW_PAGE + "?" + VineConstants.KEY_URL_TYPE + "=" + VineConstants.PRIVACY_POLICY_URL + "&" + VineConstants.KEY_CSS + "=" + VineConstants.VINE_TOS_CSS, UriKind.Relative));
        }

        void Tap_Attribution(object sender, GestureEventArgs e)
        {
            // The browser reads a relative address from the isolated store, so the packaged page
            // is put there first.
            using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Creating the directory first lets CreateFile succeed on the first run.
                // CreateFile replaces any copy left from an earlier tap.
                store.CreateDirectory("Assets");
                // The leading slash is trimmed because both the isolated-store path and the
                // resource lookup take a relative path. A path like /Assets/page.html becomes
                // Assets/page.html.
                using (var file = store.CreateFile(VineConstants.ATTRIBUTION_URL.TrimStart('/')))
                    Application.GetResourceStream(new Uri(VineConstants.ATTRIBUTION_URL.TrimStart('/'), UriKind.Relative)).Stream.CopyTo(file);
            }
            // Unlike Terms and Privacy, this page is opened without a stylesheet parameter.
            this.NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_WEB_VIEW_PAGE + "?" + VineConstants.KEY_URL_TYPE + "=" + VineConstants.ATTRIBUTION_URL, UriKind.Relative));
        }

        void Tap_FindPeople(object sender, GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri(VineConstants.URL_FIND_PEOPLE_PAGE, UriKind.Relative));
        }

        /// <summary>
        /// Saves the profile. A validation failure shows its message and returns before the page
        /// is marked as saving, so the user can correct the field and tap again.
        /// </summary>
        async void Click_AppBarCheckButton(object sender, EventArgs e)
        {
            // Checked first so that nothing is validated or sent once logout has started.
            if (_isLoggingOut) // dont save anything
                return;

            var appBarSaveButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            if (_hasValidEmail)
            {
                if (Email.Text.Length > 100 || Email.Text.Length < 6)
                {
                    MessageBox.Show(AppResources.EmailLengthTooLong, VineConstants.APP_NAME, MessageBoxButton.OK);
                    return;
                }
                var regex = new Regex(VineConstants.REGEX_VALIDATE_EMAIL);
                if (!regex.IsMatch(Email.Text))
                {
                    MessageBox.Show(AppResources.InvalidEmailAddress, VineConstants.APP_NAME, MessageBoxButton.OK);
                    return;
                }
            }

            // The limits are inclusive: 160 characters for the description, 32 for the location
            // and 20 for the phone. Each failure returns before any UI is locked.
            if (Description.Text.Length > 160)
            {
                MessageBox.Show(AppResources.DescriptionLengthTooLong, VineConstants.APP_NAME, MessageBoxButton.OK);
                return;
            }

            if (Location.Text.Length > 32)
            {
                MessageBox.Show(AppResources.LocationLengthTooLong, VineConstants.APP_NAME, MessageBoxButton.OK);
                return;
            }

            if (Phone.Text.Length > 20)
            {
                MessageBox.Show(AppResources.PhoneTooLong, VineConstants.APP_NAME, MessageBoxButton.OK);
                return;
            }

            // From here on the overlay, menu, save button and logout button are locked until the
            // response arrives. The final block unlocks them on every outcome.
            _savingSettings = true;
            Overlay.Visibility = Visibility.Visible;
            this.ApplicationBar.IsMenuEnabled = false;

            appBarSaveButton.IsEnabled = false;

            var consumerKey = TwitterVineApp.API_KEY;
            var consumerSecret = TwitterVineApp.API_SECRET;
            // Platform objects for both services are built at each save. Only the Facebook one
            // gets a handler, which restores the app bar and clears the connected flag if sign-in
            // is cancelled.
            var objPlatformTwitter = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, LayoutRoot, consumerKey, consumerSecret);

            var appId = Facebook.API_KEY;
            var objPlatformFacebook = PlatformFactory.CreatePlatform(SocialMediaPlatform.Facebook, LayoutRoot, appId, "");
            objPlatformFacebook.OAuthCancelled += new EventHandler(this.objPlatformFacebook_OAuthCancelled);

            var viewModel = DataContext as VineProfilePageViewModel;

            // Covers an account that had a phone and whose box has been cleared: the update then
            // carries an explicit empty string.
            if (string.IsNullOrEmpty(Phone.Text) && _hasValidPhone)
            {
                viewModel.Phone = "";
            }
            viewModel.IsBusy = true;

            Logout_Button.IsEnabled = false;

            VineBaseServerResponse<VineAuthData> profileResponse = await VineNetworkController.UpdateProfile(viewModel.Username, viewModel.Description, viewModel.Location, viewModel.Email, viewModel.Phone, viewModel.AvatarUrl, viewModel.Private, viewModel.ExplicitContent);
            viewModel.IsBusy = false;
            appBarSaveButton.IsEnabled = true;
            // On success the page goes back when it can. A response with an error text gets the
            // settings error message. A null response, or one with no error text, gets the network
            // error message.
            if (profileResponse != null && profileResponse.Success == true)
            {
                if (this.NavigationService.CanGoBack)
                    this.NavigationService.GoBack();
            }
            else if (profileResponse != null && !string.IsNullOrEmpty(profileResponse.Error))
            {
                MessageBox.Show(AppResources.SettingsUpdateError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }

            // Runs on every outcome, including after GoBack has been requested, so the
            // hide-sensitive-content choice is saved even when the profile update failed.
            Settings.SaveHideSensitiveContent();
            Logout_Button.IsEnabled = true;
            this.ApplicationBar.IsMenuEnabled = true;
            Overlay.Visibility = Visibility.Collapsed;
            _savingSettings = false;
        }

        void Tap_ProfileImage(object sender, GestureEventArgs e)
        {
            // A new chooser and handler are made on each tap. Width and height both use the same
            // constant, so the crop is square.
            PhotoChooserTask photoChooserTask = new PhotoChooserTask();
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
            photoChooserTask.ShowCamera = true;
            photoChooserTask.PixelHeight = VineConstants.DEFAULT_AVATAR_PHOTO_HEIGHT;
            photoChooserTask.PixelWidth = VineConstants.DEFAULT_AVATAR_PHOTO_HEIGHT;
            photoChooserTask.Show();
        }

        void Tap_Facebook(object sender, GestureEventArgs e)
        {
            // Deferred through the dispatcher, so the platform object is created and sign-in
            // starts after the tap event has finished.
            this.Dispatcher.BeginInvoke(() =>
            {
                var appId = Facebook.API_KEY;
                var objPlatformFacebook = PlatformFactory.CreatePlatform(SocialMediaPlatform.Facebook, LayoutRoot, appId, "");
                // Connected accounts get the disconnect dialog; otherwise sign-in starts and the
                // busy indicator stays on until one of the handlers below clears it.
                if (!this.ViewModel.ProfileData.FacebookConnected)
                {
                    ViewModel.IsBusy = true;
                    objPlatformFacebook.oAuthSignIn();
                    // The handlers are attached after oAuthSignIn is called on the new platform
                    // object. A denied write permission is treated the same as a cancelled
                    // sign-in.
                    objPlatformFacebook.UserAuthorized += new OAuth.UserAuthorizedEventHandler(this.objPlatformFacebook_UserAuthorized);
                    objPlatformFacebook.OAuthCancelled += new EventHandler(this.objPlatformFacebook_OAuthCancelled);
                    objPlatformFacebook.WritePermissionsDenied += new EventHandler(this.objPlatformFacebook_OAuthCancelled);
                }
                else
                {
                    Signout_Message(objPlatformFacebook, AppResources.DisconnectFromFacebook, FacebookId);
                }
            });

        }

        /// <summary>
        /// The label shows Connected before the server confirms and goes back to NotConnected if it
        /// fails; the connected flag is reloaded from ProfileManager only on success.
        /// </summary>
        async void objPlatformFacebook_UserAuthorized(object sender, UserAuthorizedEventArgs e)
        {
            this.FacebookId.Text = AppResources.Connected;
            VineBaseServerResponse<Object> updateResponse = await VineNetworkController.UpdateFacebookCredentials(e.UserId, e.oAuthToken);
            if (updateResponse != null && updateResponse.Success == true)
            {
                // On success the flag is read back from ProfileManager, not assumed.
                this.ViewModel.ProfileData.FacebookConnected = await ProfileManager.Instance.IsFacebookConnected();
            }
            else if (updateResponse != null)
            {
                // A response that reports failure gives a connect message naming Facebook. A null
                // response gives the no-response message instead.
                this.FacebookId.Text = AppResources.NotConnected;
                MessageBox.Show(String.Format(AppResources.UnableToConnectToSocial, "Facebook"), VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else
            {
                this.FacebookId.Text = AppResources.NotConnected;
                MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            this.ViewModel.IsBusy = false;
        }

        void objPlatformFacebook_OAuthCancelled(object sender, EventArgs e)
        {
            // Undoes what the sign-in popup hid, and marks Facebook as not connected so the next
            // tap starts sign-in again.
            ApplicationBar.IsVisible = true;
            SystemTray.IsVisible = true;
            this.ViewModel.ProfileData.FacebookConnected = false;
            this.ViewModel.IsBusy = false;
        }

        void Tap_Twitter(object sender, GestureEventArgs e)
        {
            var consumerKey = TwitterVineApp.API_KEY;
            var consumerSecret = TwitterVineApp.API_SECRET;
            var objPlatformTwitter = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, LayoutRoot, consumerKey, consumerSecret);
            // Connecting goes through the login page with two bare query flags, one for Twitter
            // login and one for going back afterwards. Disconnecting uses the same confirmation
            // dialog as Facebook.
            if (!this.ViewModel.ProfileData.TwitterConnected)
            {
                this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_LOGIN_PAGE + "?" + VineConstants.QS_ISTWITTERLOGIN + "&" + VineConstants.QS_GOBACK, UriKind.RelativeOrAbsolute));
            }
            else
            {
                Signout_Message(objPlatformTwitter, AppResources.DisconnectFromTwitter, TwitterId);
            }
        }

        /// <summary>
        /// Shows a Disconnect/Cancel dialog. On Disconnect it sends blank credentials for the
        /// platform's service, and only after a successful reply does it re-read the connected flag
        /// and set the given label to NotConnected.
        /// </summary>
        void Signout_Message(Platform platform, string caption, TextBlock resultTextBlock)
        {
            var messageBox = new CustomMessageBox()
            {
                Title = VineConstants.APP_NAME,
                Message = caption,
                LeftButtonContent = AppResources.Disconnect,
                RightButtonContent = AppResources.Cancel,
            };

            messageBox.Dismissed += async (s1, e1) =>
            {
                switch (e1.Result)
                {
                    case CustomMessageBoxResult.LeftButton:
                        if (platform._platformType == SocialMediaPlatform.Facebook)
                        {
                            // Sends a null user id and the literal two-character text backslash-s
                            // as the token.
                            VineBaseServerResponse<Object> updateResponse = await VineNetworkController.UpdateFacebookCredentials(null, @"\s");
                            if (updateResponse != null && updateResponse.Success == true)
                            {
                                ViewModel.ProfileData.FacebookConnected = await ProfileManager.Instance.IsFacebookConnected();
                                resultTextBlock.Text = AppResources.NotConnected;
                            }
                            else if (updateResponse != null)
                            {
                                MessageBox.Show(String.Format(AppResources.UnableToDisconnectToSocial, "Facebook"), VineConstants.APP_NAME, MessageBoxButton.OK);
                            }
                            else
                            {
                                MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
                            }
                        }
                        else
                        {
                            // All three Twitter values are the same literal backslash-s text.
                            VineBaseServerResponse<Object> updateResponse = await VineNetworkController.UpdateTwitterCredentials(@"\s", @"\s", @"\s");
                            if (updateResponse != null && updateResponse.Success == true)
                            {
                                ViewModel.ProfileData.TwitterConnected = await ProfileManager.Instance.IsTwitterConnected();
                                resultTextBlock.Text = AppResources.NotConnected;
                            }
                            else if (updateResponse != null && updateResponse.Code == 203)
                            {
                                MessageBox.Show(AppResources.RequiresTwitterAccount, VineConstants.APP_NAME, MessageBoxButton.OK);
                            }
                            else if (updateResponse != null)
                            {
                                MessageBox.Show(String.Format(AppResources.UnableToDisconnectToSocial, "Twitter"), VineConstants.APP_NAME, MessageBoxButton.OK);
                            }
                            else
                            {
                                // For Twitter a null response is reported as no network
                                // connection, whereas the Facebook branch reports it as no
                                // response from the server.
                                MessageBox.Show(AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
                            }
                        }
                        break;
                    case CustomMessageBoxResult.RightButton:
                        messageBox.Dismiss();
                        break;
                    default:
                        break;
                }
            };

            messageBox.Show();
        }

        void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                // The text block is underlined while pressed. Release and leave both remove the
                // underline, so it does not stay after the finger slides away.
                textBlock.TextDecorations = TextDecorations.Underline;
            }
        }

        void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                textBlock.TextDecorations = null;
            }
        }

        void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // Passing null is possible because the release handler reads only the sender.
            TextBlock_MouseLeftButtonUp(sender, null);
        }

        void pivotSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pivot = sender as Pivot;

            // Save is enabled only on the first pivot item, and there only when the view model
            // reports a network. Every other item disables it.
            var appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (pivot.SelectedIndex == 0)
            {
                var viewmodel = DataContext as VineProfilePageViewModel;
                appBarButton.IsEnabled = viewmodel.IsNetworkAvailable;
            }
            else
            {
                appBarButton.IsEnabled = false;
            }
        }

        void Tap_LocationBox(object sender, GestureEventArgs e)
        {
            Location.Focus();
            // Puts the caret after the last character instead of selecting the existing text. The
            // name and description boxes below do the same, while the email and phone boxes only
            // take focus.
            Location.Select(Location.Text.Length, 0);
        }

        void Tap_NameBox(object sender, GestureEventArgs e)
        {
            Username.Focus();
            Username.Select(Username.Text.Length, 0);
        }

        void Tap_DescriptionBox(object sender, GestureEventArgs e)
        {
            Description.Focus();
            Description.Select(Description.Text.Length, 0);
        }

        void Tap_EmailBox(object sender, GestureEventArgs e)
        {
            Email.Focus();
        }

        void Tap_PhoneBox(object sender, GestureEventArgs e)
        {
            Phone.Focus();
        }

        void UpdateBetaSettings()
        {

        }

        void FindPeople_Click(object sender, EventArgs e)
        {
            // Same destination as Tap_FindPeople, reached from the app bar menu item added in the
            // constructor.
            this.NavigationService.Navigate(new Uri(VineConstants.URL_FIND_PEOPLE_PAGE, UriKind.Relative));
        }

        void Mute_Click(object sender, EventArgs e)
        {
            // The mute state is toggled by the shared helper, which is also where the menu text is
            // read from.
            AppBarHelper.AppBarHelperMute_Click();
        }
        #endregion
    }

}
