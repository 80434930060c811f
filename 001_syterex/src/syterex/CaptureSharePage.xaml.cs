/*
 * Lets the user finish sharing a captured video. It restores the share view model and upload job
 * from page State after tombstoning and subscribes to the job's PropertyChanged, so the page
 * leaves once the job reaches VineSubmitted. The submit app-bar button follows the post toggle and
 * the job state. Submitting marks the view model busy, starts a ten-second timer and asks the view
 * model to submit; either the timer tick or the job's state change navigates back to the main
 * page. The Facebook and Twitter toggles check the connection through ProfileManager, then open an
 * OAuth popup or navigate to a login page, with DisableUI and EnableUI bracketing the Facebook
 * flow.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Services;
using Microsoft.Phone.Shell;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Media;
using syterex.Models;
using System.Windows.Threading;
using valritec.Models;
using valritec.Utilities;
using syterex.View_Models;
using jallevo.View_Models;
using jallevo;
using jallevo.Utilities;
using jallevo.Resources;
using windows_phone.Social;
using Microsoft.Phone.Tasks;

namespace syterex
{
    public partial class CaptureSharePage : PhoneApplicationPage
    {
        /// <summary>
        /// Job this page subscribes to; it is kept so OnNavigatedFrom detaches the handler from
        /// this same instance, even if the shared CurrentJob has changed since.
        /// </summary>
        VideoUploadJob _currentJob;
        /// <summary>
        /// Created on each submit click; stopped and cleared when leaving, so a late tick cannot
        /// navigate from a page that is no longer shown.
        /// </summary>
        private DispatcherTimer _submitTimer;
        
        /// <summary>
        /// Set as soon as navigation away begins and cleared on each arrival; AttemptFacebookLogin
        /// checks it before opening sign-in.
        /// </summary>
        bool _navigatingAway = false;
        /// <summary>
        /// Created lazily on the first Facebook sign-in and reused afterwards, so its handlers are
        /// attached once.
        /// </summary>
        Platform _objPlatformFacebook;
        /// <summary>
        /// True between DisableUI and EnableUI; while set, the back key is cancelled and
        /// TwitterChecked does nothing.
        /// </summary>
        bool _facebookLaunching = false;
        /// <summary>
        /// True from the moment the OAuth popup opens until authorization or cancel; if still set
        /// on leaving, OnNavigatedFrom restores the UI and clears the toggle.
        /// </summary>
        bool _facebookinProcess = false;
        ApplicationBarIconButton _submitButton;
        VineChannel channel;
        /// <summary>
        /// Set before navigating to the Twitter login page so that, on return, OnNavigatedTo reads
        /// the connection again and sets the toggle to match.
        /// </summary>
        bool _toggleTwitterAfterAuthAttempt = false;


        public String ThumbUrl { get; set; }
        public String ShareUrl { get; set; }
        public Grid ParentLayoutRoot { get; set; }

        public CaptureSharePage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            _navigatingAway = false;

            // After tombstoning the shared view model may be gone; the copy that OnNavigatedFrom
            // saved in State restores it before DataContext is set.
            if (State.ContainsKey("ViewModel"))
                VideoDataManager.Instance.ShareViewModel = State["ViewModel"] as CaptureShareViewModel;

            DataContext = VideoDataManager.Instance.ShareViewModel;

            // State is read only when there is no live job; a restored job is retried so an upload
            // that was interrupted starts again.
            if (VideoDataManager.Instance.CurrentJob == null)
            {
                if (State.ContainsKey("CurrentJob"))
                {
                    VideoDataManager.Instance.CurrentJob = State["CurrentJob"] as VideoUploadJob;
                    if (VideoDataManager.Instance.CurrentJob != null)
                        VideoDataManager.Instance.CurrentJob.Retry();
                }
            }
            
            // Registered on each arrival and unregistered in OnNavigatingFrom, so one registration
            // is active per visit; only the "uploadCancelled" string acts, and other strings are
            // ignored.
            Messenger.Default.Register<GenericMessage<String>>(this, message => {
                if (message == null) return;

                switch (message.Content)
                {
                    case "uploadCancelled":
                        var vm = DataContext as CaptureShareViewModel;
                        vm.DismissPage(this);
                        break;
                }
            });

            base.OnNavigatedTo(e);

            _currentJob = VideoDataManager.Instance.CurrentJob;

            // With no job there is nothing to share; the dismissal is queued with BeginInvoke so
            // it starts after the current navigation, and the early return leaves no job handler
            // attached.
            if (_currentJob == null)
            {
                Dispatcher.BeginInvoke(() => DismissPage());
                return;
            }
            _currentJob.PropertyChanged += new PropertyChangedEventHandler(CurrentJob_PropertyChanged);
            

            // If the first button is not an ApplicationBarIconButton the cast yields null, and its
            // label and enabled state are left as they are.
            _submitButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            
            if (_submitButton != null)
            {
                _submitButton.Text = AppResources.SubmitVine;
                SetSubmitButton();
            }
            

            // Runs on every arrival, which also refreshes the label after returning from the
            // channels page.
            UpdateChannel();

            if (_toggleTwitterAfterAuthAttempt)
            {
                _toggleTwitterAfterAuthAttempt = false;
                Dispatcher.BeginInvoke(async () =>
                {
                    TwitterToggleSwitch.IsChecked = await ProfileManager.Instance.IsTwitterConnected();
                });
            }
        }

        /// <summary>
        /// Unregistering here, before OnNavigatedFrom, keeps a late "uploadCancelled" message from
        /// dismissing a page that is already leaving.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            _navigatingAway = true;
            Messenger.Default.Unregister(this);
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method.
            if (_currentJob != null)
                _currentJob.PropertyChanged -= new PropertyChangedEventHandler(CurrentJob_PropertyChanged);

            if (_submitTimer != null)
            {
                _submitTimer.Stop();
                _submitTimer = null;
            }

            if (_objPlatformFacebook != null)
            {
                if (_objPlatformFacebook._popupLogin.IsOpen)
                    _objPlatformFacebook._popupLogin.IsOpen = false;

                _objPlatformFacebook.OAuthCancelled -= new EventHandler(objPlatformFacebook_OAuthCancelled);
                _objPlatformFacebook.UserAuthorized -= new OAuth.UserAuthorizedEventHandler(objPlatformFacebook_UserAuthorized);
                _objPlatformFacebook.WritePermissionsDenied -= new EventHandler(objPlatformFacebook_OAuthCancelled);
            }

            // A sign-in still running is abandoned, so the toggle is cleared rather than showing
            // Facebook on without a completed authorization.
            if (_facebookinProcess)
            {
                EnableUI();

                ApplicationBar.IsVisible = true;
                SystemTray.IsVisible = true;

                FacebookToggleSwitch.IsChecked = false;
                _facebookinProcess = false;
            }

            

            base.OnNavigatedFrom(e);

            // Saving both lets OnNavigatedTo rebuild the page after tombstoning; after DismissPage
            // the view model is null, so the keys are removed and a later visit restores nothing.
            if (VideoDataManager.Instance.ShareViewModel != null)
            {
                State["ViewModel"] = VideoDataManager.Instance.ShareViewModel;
                State["CurrentJob"] = VideoDataManager.Instance.CurrentJob;
            }
            else
            {
                State.Remove("ViewModel");
                State.Remove("CurrentJob");
            }

            // Undoes the block set by TwitterToggleSwitch_Checked, which stays in place while the
            // Twitter login page is shown.
            FacebookToggleSwitch.IsHitTestVisible = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Moving focus to the page takes it off the description text box.
            if (e.Key == Key.Enter)
                Focus();
            base.OnKeyUp(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back is swallowed while the Facebook check is running; if the login popup is open,
            // back closes it and runs the cancel path instead of leaving.
            if (_facebookLaunching)
                e.Cancel = true;

            if (_objPlatformFacebook != null && _objPlatformFacebook._popupLogin.IsOpen)
            {
                e.Cancel = true;
                _objPlatformFacebook._popupLogin.IsOpen = false;
                objPlatformFacebook_OAuthCancelled(this, null);
            }

            base.OnBackKeyPress(e);
        }

        private void SetSubmitButton()
        {
            // Enabled only when the post toggle is checked and a job exists that has not reached
            // VineSubmitted; for example, a checked toggle with a VineSubmitted job gives false.
            _submitButton.IsEnabled = VineToggleSwitch.IsChecked.GetValueOrDefault() && VineToggleSwitch.IsChecked.HasValue 
                && VideoDataManager.Instance != null && VideoDataManager.Instance.CurrentJob != null && VideoDataManager.Instance.CurrentJob.State != VideoUploadState.VineSubmitted;
        }

        private void Click_AppBarSubmitButton(object sender, EventArgs e)
        {
            if(VideoDataManager.Instance.CurrentJob == null)
                return;

            CaptureShareViewModel vm = DataContext as CaptureShareViewModel;
            vm.IsBusy = true; 
            UploadingVideoMessage.Visibility = Visibility.Visible;

            ApplicationBarIconButton b = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            b.IsEnabled = false;
            // The timer starts before SubmitCurrentUploadJob, so ten seconds after the click the
            // page is dismissed even if the job's State never changes.
            _submitTimer = new DispatcherTimer();
            _submitTimer.Interval = TimeSpan.FromSeconds(10.0);
            _submitTimer.Tick += new EventHandler(_submitTimer_Tick);
            _submitTimer.Start();
            vm.SubmitCurrentUploadJob();

            DarkBackground.Visibility = Visibility.Visible;
        }

        private void DismissPage()
        {
            // Clearing the view model first makes OnNavigatedFrom drop the saved State keys.
            VideoDataManager.Instance.ShareViewModel = null;
            this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_MAIN_PAGE, UriKind.Relative));
        }

        void _submitTimer_Tick(object sender, EventArgs e)
        {
            DismissPage();
        }

        void CurrentJob_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            VideoUploadJob thisJob = sender as VideoUploadJob;
            // Every State change re-evaluates the submit button; reaching VineSubmitted also
            // dismisses the page.
            if (e.PropertyName == "State")
            {
                if (thisJob.State == VideoUploadState.VineSubmitted)
                {
                    DismissPage();
                }
                SetSubmitButton();
            }
        }

        private void ReverseGeocodeQuery_QueryCompleted(object sender, QueryCompletedEventArgs<System.Collections.Generic.IList<MapLocation>> e)
        {
            // Reads the first location's address only when the query had no error and returned at
            // least one result.
            if (e.Error == null)
            {
                if (e.Result.Count > 0)
                {
                    MapAddress address = e.Result[0].Information.Address;
                }
            }
        }

        private void Click_AppBarAddChannelButton(object sender, EventArgs e)
        {
            // With no channel chosen it goes straight to the channels page; otherwise it opens the
            // context menu attached to the sender, but only when the menu's Parent is null.
            if (VideoDataManager.Instance.ShareViewModel.Channel == null)
            {
                this.SelectChannel_Tap(null, null);
            }
            else
            {
                StackPanel panel = sender as StackPanel;
                ContextMenu ctxMenu = ContextMenuService.GetContextMenu(panel);
                if (ctxMenu.Parent == null)
                {
                    ctxMenu.IsOpen = true;
                }
            }
        }

        async void objPlatformFacebook_UserAuthorized(object sender, UserAuthorizedEventArgs e)
        {
            

                try
                {
                    // The UI is re-enabled before the server call; the toggle is turned on only
                    // when the server reports success, and a missing response gets its own
                    // message.
                    EnableUI();

                    VineBaseServerResponse<object> response = await VineNetworkController.UpdateFacebookCredentials(e.UserId, e.oAuthToken);
                    if (response != null && response.Success == true)
                    {
                        FacebookToggleSwitch.IsChecked = true;
                    }
                    else
                    {
                        if (response != null)
                        {
                            MessageBox.Show(String.Format(AppResources.UnableToConnectToSocial, "Facebook"), VineConstants.APP_NAME, MessageBoxButton.OK );
                        }
                        else
                        {
                            MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK );
                        }
                    }

                    CaptureShareViewModel vm = DataContext as CaptureShareViewModel;
                    vm.IsBusy = false;

                    DarkBackground.Visibility = Visibility.Collapsed;
                    _facebookinProcess = false;
                }
                catch
                {
                    // Any exception is only logged, so _facebookinProcess and the busy state are
                    // left as they were when it was thrown.
                    System.Diagnostics.Debug.WriteLine("Need to handle error in GetProfileFacebook");
                }
            
        }

        /// <summary>
        /// Shared by OAuth cancel, denied write permissions, network failure and the back key; it
        /// clears the toggle and restores the bars.
        /// </summary>
        void objPlatformFacebook_OAuthCancelled(object sender, EventArgs e)
        {
            EnableUI();

            ApplicationBar.IsVisible = true;
            SystemTray.IsVisible = true;

            FacebookToggleSwitch.IsChecked = false;
            _facebookinProcess = false;
        }

        void _objPlatformFacebook_NetworkFailure(object sender, EventArgs e)
        {
            EnableUI();

            MessageBox.Show(AppResources.NetworkError, AppResources.ErrorCaption, MessageBoxButton.OK);

            objPlatformFacebook_OAuthCancelled(sender, e);
        }

        async Task TwitterChecked()
        {
            // Does nothing while a Facebook check is running. When not connected, it navigates to
            // the login page with the Twitter-login and go-back flags; otherwise it lifts the
            // Facebook block set by TwitterToggleSwitch_Checked.
            if (!_facebookLaunching)
            {
                if (TwitterToggleSwitch.IsChecked == true)
                {
                    bool isTwitterConnected = await ProfileManager.Instance.IsTwitterConnected();
                    if (!isTwitterConnected)
                    {
                        _toggleTwitterAfterAuthAttempt = true;
                        NavigationService.Navigate(new Uri(VineConstants.URL_VINE_LOGIN_PAGE + "?" + VineConstants.QS_ISTWITTERLOGIN + "&" + VineConstants.QS_GOBACK, UriKind.Relative));
                    }
                    else
                        FacebookToggleSwitch.IsHitTestVisible = true;
                }
                else
                    FacebookToggleSwitch.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Paired with EnableUI: DisableUI sets busy, the overlay, the disabled first button and
        /// _facebookLaunching, and EnableUI reverses each.
        /// </summary>
        void DisableUI()
        {
            CaptureShareViewModel vm = DataContext as CaptureShareViewModel;
            vm.IsBusy = true;
            DarkBackground.Visibility = Visibility.Visible;
            ApplicationBarIconButton b = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            b.IsEnabled = false;
            _facebookLaunching = true;
        }

        void EnableUI()
        {
            CaptureShareViewModel vm = DataContext as CaptureShareViewModel;
            vm.IsBusy = false;
            DarkBackground.Visibility = Visibility.Collapsed;
            ApplicationBarIconButton b = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            b.IsEnabled = true;
            _facebookLaunching = false;
        }

        async Task FacebookChecked()
        {
            
                // Only the checked state acts; unchecking Facebook triggers nothing here.
                if (FacebookToggleSwitch.IsChecked == true)
                {
                    try
                    {
                        DisableUI();

                        
                        bool isFacebookConnected = await ProfileManager.Instance.IsFacebookConnected();
                        // Sign-in also starts when the page is leaving, but AttemptFacebookLogin
                        // then does nothing.
                        if (!isFacebookConnected || _navigatingAway)
                        {
                            AttemptFacebookLogin();
                        }
                        else
                        {
                            // Already connected, so no sign-in is needed and the UI is released at
                            // once.
                            EnableUI();
                        }
                    }
                    catch
                    {
                        // A failing connection check releases the UI and leaves the toggle
                        // checked.
                        EnableUI();
                    }
                }
            
        }

        private void AttemptFacebookLogin()
        {
            // The platform is bound to LayoutRoot, where the login popup appears; NetworkFailure
            // shows an error and then runs the cancel path.
            if (_objPlatformFacebook == null)
            {
                String appId = windows_phone.Social.Facebook.API_KEY;
                _objPlatformFacebook = PlatformFactory.CreatePlatform(SocialMediaPlatform.Facebook, LayoutRoot, appId, "");
                _objPlatformFacebook.OAuthCancelled += new EventHandler(objPlatformFacebook_OAuthCancelled);
                _objPlatformFacebook.UserAuthorized += new OAuth.UserAuthorizedEventHandler(objPlatformFacebook_UserAuthorized);
                _objPlatformFacebook.WritePermissionsDenied += new EventHandler(objPlatformFacebook_OAuthCancelled);
                _objPlatformFacebook.NetworkFailure += new EventHandler(_objPlatformFacebook_NetworkFailure);
            }

            // Sign-in starts only while the page is staying; if it is leaving, the platform is
            // still created but no popup opens.
            if (!_navigatingAway)
            {
                _facebookinProcess = true;
                _objPlatformFacebook.oAuthSignIn();
            }
        }

        private void PhoneTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pushes the text to the bound source on each change, instead of waiting for the box
            // to lose focus.
            Description.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void UpdateChannel()
        {
            // A set channel shows its name in the app's green brush; with none, the add-a-channel
            // text is shown in opaque black.
            channel = VideoDataManager.Instance.ShareViewModel.Channel;

            if (channel != null)
            {
                this.channelName.Text = channel.Channel;

                channelPath.Fill = Application.Current.Resources["VineGreenBrush"] as SolidColorBrush;
            }
            else
            {
                this.channelName.Text = AppResources.AddAChannel;
                channelPath.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
        }

        private void RemoveChannel_Tap(object sender, RoutedEventArgs e)
        {
            ((sender as MenuItem).Parent as ContextMenu).IsOpen = false;
            // Closes the menu before clearing the channel, then refreshes the label.
            VideoDataManager.Instance.ShareViewModel.Channel = null;
            this.UpdateChannel();
        }

        private void SelectChannel_Tap(object sender, RoutedEventArgs e)
        {
            // Sender is null when called from Click_AppBarAddChannelButton, where no menu is open.
            if (sender != null)
            {
                ((sender as MenuItem).Parent as ContextMenu).IsOpen = false;
            }
            NavigationService.Navigate(new Uri(VineConstants.URL_VINE_CHANNELS_PAGE, UriKind.Relative));
        }

        private void Unchecked_PostVine(object sender, RoutedEventArgs e)
        {
            // Turning posting off also clears both social toggles before the button is
            // re-evaluated.
            FacebookToggleSwitch.IsChecked = false;
            TwitterToggleSwitch.IsChecked = false;

            SetSubmitButton();
        }

        private void Checked_PostVine(object sender, RoutedEventArgs e)
        {
            SetSubmitButton();
        }

        async private void FacebookToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            await FacebookChecked();
        }

        async private void TwitterToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // The Facebook toggle stops taking taps before the Twitter check awaits, so Facebook
            // sign-in cannot start while that check runs.
            FacebookToggleSwitch.IsHitTestVisible = false;
            await TwitterChecked();
        }

        private void Tap_Description(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping the area around the description gives focus to its text box.
            Description.Focus();
        }
    }
}
