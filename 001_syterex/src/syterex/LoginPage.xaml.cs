/*
 * Drives a sign-in page that takes either an email or a Twitter login name plus a password, and
 * ends by saving auth data and opening the main page, or by showing an error. OnNavigatedTo reads
 * query keys to choose Twitter mode and to set _updateTwitterCreds. That flag decides whether a
 * Twitter authorization links the new credentials and then runs a pending action or goes back,
 * instead of logging in. The check button validates the fields and queues sign-in on the
 * dispatcher: email goes through EmailAuthenticate into Authenticate, while Twitter goes through
 * the platform's xAuth call, and its UserAuthorized, InvalidLogin and GetUserEvent handlers carry
 * the flow on. The platform is created on Loaded and detached on Unloaded.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using valritec.Models;
using jallevo;
using windows_phone.Social;
using jallevo.Resources;
using syterex.Utilities;
using valritec.Utilities;
using System.Windows.Threading;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using Hammock.Web;
using syterex.View_Models;
using valritec;
using Microsoft.Phone.Net.NetworkInformation;
using Newtonsoft.Json;
using Hammock.Authentication.OAuth;

namespace syterex
{
    public partial class LoginPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set when a sign-in starts; while it is true a further tap queues nothing new. It is
        /// cleared by DisplayErrorMessage, after an email response, and at the end of
        /// platform_UserAuthorized.
        /// </summary>
        private bool _requestInProgress = false;
        /// <summary>
        /// Action taken from the navigation service in OnNavigatedTo; when non-null, a successful
        /// Twitter authorization links credentials and then runs this action instead of logging in.
        /// </summary>
        private Action actionOnAuthenticated = null;
        private bool _goBack = false;
        /// <summary>
        /// Set just before leaving after success, so that OnNavigatedFrom removes this page from
        /// the back stack.
        /// </summary>
        private bool _removeLoginPageBackEntry = false;
        /// <summary>
        /// True when the page was opened to link Twitter credentials (a pending action or the
        /// go-back key) rather than to sign in.
        /// </summary>
        private bool _updateTwitterCreds = false;
        private Platform _platform;
        /// <summary>
        /// Twitter identity and tokens kept from a login attempt so CreateTwitterAccount and
        /// platform_GetUserEvent can build an account from them; platform_GetUserEvent clears the
        /// tokens in every branch.
        /// </summary>
        private string _twitterUserId;
        private string _authToken;
        private string _authTokenSecret;

        /// <summary>
        /// Typed view of DataContext; it yields null if the context is set to another type.
        /// </summary>
        private syterex.View_Models.LoginPageViewModel ViewModel
        {
            get { return DataContext as syterex.View_Models.LoginPageViewModel; }
        }

        // Constructor
        public LoginPage()
        {
            InitializeComponent();
            // The view model set here is what ViewModel and the field bindings read and write.
            DataContext = new LoginPageViewModel();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The platform is created on each Loaded because Unloaded clears it; the sign-in
            // lambda calls it in Twitter mode.
            createTwitterPlatform();
        }

        /// <summary>
        /// Enter in the password box submits the form as if the app bar button were tapped.
        /// </summary>
        private void Password_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Click_AppBarCheckButton(sender, e);
            }
        }

        /// <summary>
        /// Enter in the email box only moves focus on to the password box.
        /// </summary>
        private void Email_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Password.Focus();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Twitter mode depends only on whether the key is present; its value is not read.
            ViewModel.IsTwitterLogin = NavigationContext.QueryString.Keys.Contains(VineConstants.QS_ISTWITTERLOGIN);
            actionOnAuthenticated = NavigationService.GetNavigationAction();
            if (NavigationContext.QueryString.Keys.Contains(VineConstants.QS_GOBACK))
            {
                _goBack = true;
            }
            // For example, when the page is opened with the go-back key and no pending action,
            // _goBack is true, so _updateTwitterCreds is true and a Twitter success goes back.
            _updateTwitterCreds = (actionOnAuthenticated != null || _goBack);

            PerformLocalizationAdjustments();

            Email.Focus();

            // Update Login Module IconButton's text
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.SignIn;

            base.OnNavigatedTo(e);
        }

        // Perform any style changes depending on the locale
        private void PerformLocalizationAdjustments()
        {
            // Labels are hidden only in Twitter mode, and only when the resource is non-empty and
            // not "0".
            if (ViewModel.IsTwitterLogin && !string.IsNullOrEmpty(AppResources.Z_LOGIN_PAGE_TWITTER_HIDE_LABELS) &&
                    AppResources.Z_LOGIN_PAGE_TWITTER_HIDE_LABELS != "0")
            {
                UsernameLabel.Visibility = PasswordLabel.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(AppResources.Z_LOGIN_PAGE_LABEL_FONT_SIZE))
            {
                // The same parsed size is applied to both labels.
                UsernameLabel.FontSize = PasswordLabel.FontSize = int.Parse(AppResources.Z_LOGIN_PAGE_LABEL_FONT_SIZE);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Remove the login page from back stack
            if (_removeLoginPageBackEntry)
            {
                // Removing the entry here, after moving on to the main page or running the pending
                // action, keeps Back from returning to the login form.
                NavigationService.RemoveBackEntry();
            }

            base.OnNavigatedFrom(e);
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching all three handlers and clearing the reference lets the next Loaded create
            // a fresh platform without duplicate subscriptions.
            if (_platform != null)
            {
                this._platform.UserAuthorized -= platform_UserAuthorized;
                this._platform.InvalidLogin -= platform_InvalidLogin;
                this._platform.GetUserEvent -= platform_GetUserEvent;
                _platform = null;
            }
        }

        private void Tap_PasswordHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Password.Focus();
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint text sits over the box and is hidden by opacity once any character is
            // typed.
            if (Password.Password.Length > 0)
            {
                PasswordHint.Opacity = 0;
            }
            else
            {
                PasswordHint.Opacity = 1;
            }

            // Pushes the password into the view model on every change, so the check button sees
            // the current value even before the box loses focus.
            Password.GetBindingExpression(PasswordBox.PasswordProperty).UpdateSource();
        }

        private void Tap_EmailHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Email.Focus();
        }

        private void Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same per-keystroke push as for the password, so ViewModel.LoginName is current when
            // the form is submitted.
            Email.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void Click_AppBarCheckButton(object sender, EventArgs e)
        {
            // Validation runs before any network work; an empty or whitespace-only name gets an
            // error worded for the current mode.
            if (string.IsNullOrWhiteSpace(ViewModel.LoginName))
            {
                if (ViewModel.IsTwitterLogin)
                {
                    DisplayErrorMessage(AppResources.InvalidLogin);
                }
                else
                {
                    DisplayErrorMessage(AppResources.InvalidEmailAddress);
                }

                return;
            }

            if (string.IsNullOrWhiteSpace(ViewModel.Password))
            {
                DisplayErrorMessage(AppResources.InvalidPass);
                return;
            }

            // The overlay shown here is hidden again by DisplayErrorMessage or by the failure
            // branches of Authenticate and platform_GetUserEvent.
            Overlay.Visibility = Visibility.Visible;

            var viewModel = DataContext as LoginPageViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The work is wrapped in an async lambda and queued on the dispatcher, so the click
            // handler returns first.
            Func<Task> SignInVine = async () =>
            {
                viewModel.IsBusy = true;

                if (!_requestInProgress)
                {
                    _requestInProgress = true;
                    UpdateUIWhilePerformingRequest(true);
                    if (viewModel.IsTwitterLogin)
                    {
                        // This call returns at once; the outcome arrives later through
                        // platform_UserAuthorized or platform_InvalidLogin.
                        _platform.xAuthSignIn(viewModel.LoginName, viewModel.Password);
                    }
                    else
                    {
                        var response = await VineNetworkController.EmailAuthenticate(viewModel.LoginName, viewModel.Password);
                        // The flag is cleared before Authenticate so that a failed email sign-in
                        // can be retried.
                        _requestInProgress = false;
                        Authenticate(response);
                    }
                }
            };

            this.Dispatcher.BeginInvoke(SignInVine);
        }

        private void createTwitterPlatform()
        {
            // Passes the app's API key and secret; LayoutRoot is handed to the factory as the host
            // element.
            _platform = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, this.LayoutRoot, TwitterVineApp.API_KEY, TwitterVineApp.API_SECRET);
            _platform.UserAuthorized += platform_UserAuthorized;
            _platform.InvalidLogin += platform_InvalidLogin;
            _platform.GetUserEvent += platform_GetUserEvent;
        }

        private void UpdateUIWhilePerformingRequest(bool busy)
        {
            var loginAppbarButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // Disabling the button while busy blocks a second submit, on top of the
            // _requestInProgress flag.
            loginAppbarButton.IsEnabled = !busy;
            if (busy)
            {
                DarkBackground.Visibility = Visibility.Visible;
            }
            else
            {
                DarkBackground.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows exactly one message: the server's error text from a 401 body, else a clock-skew
        /// message, else invalid-login; a non-401 status, or a sender that is not an OAuthWebQuery,
        /// gives the unknown-error text.
        /// </summary>
        private async void platform_InvalidLogin(object sender, InvalidLoginEventArgs e)
        {
            // Restores the UI first, through the dispatcher, since the body below awaits and then
            // shows messages through DisplayErrorMessage.
            this.Dispatcher.BeginInvoke(() => { UpdateUIWhilePerformingRequest(false); });

            bool errorDisplayed = false;
            var query = sender as OAuthWebQuery;
            if (query != null && query.Result.ResponseHttpStatusCode == 401)
            {
                TwitterBaseResponse oAuthResponse = null;
                try
                {
                    // Deserializes on a worker task; a malformed body is swallowed and leaves
                    // oAuthResponse null, which leads to the header checks.
                    oAuthResponse = await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<valritec.Models.TwitterBaseResponse>(e.Response));
                }
                catch (Exception){ }
                // If the body parses but ErrorMessage returns null, errorDisplayed stays false and
                // the unknown-error text is shown below.
                if(oAuthResponse != null)
                {
                    var errorMessage = oAuthResponse.ErrorMessage();
                    if (errorMessage != null)
                    {
                        // Show error message if found
                        DisplayErrorMessage(errorMessage);
                        errorDisplayed = true;
                    }
                }
                else
                {
                    // Uses the server's Date header to detect a wrong device clock: a header of
                    // 10:00 UTC against a device time of 10:45 UTC gives 45 minutes, which is at
                    // least 30, so the date error is shown instead of invalid-login.
                    var responseDate = query.WebResponse.Headers["Date"];
                    if (!string.IsNullOrEmpty(responseDate))
                    {
                        DateTime date;
                        if (DateTime.TryParse(responseDate, out date))
                        {
                            var timeDifference = DateTime.UtcNow - date.ToUniversalTime();
                            if (Math.Abs(timeDifference.TotalMinutes) >= 30)
                            {
                                errorDisplayed = true;
                                DisplayErrorMessage(AppResources.InvalidDateErrorMsg);
                            }
                        }
                    }

                    if (!errorDisplayed)
                    {
                        errorDisplayed = true;
                        DisplayErrorMessage(AppResources.InvalidLogin);
                    }
                }
            }

            if (!errorDisplayed)
            {
                DisplayErrorMessage(AppResources.UnknownAuthenticationError);
            }
        }

        /// <summary>
        /// Every UI change is marshalled to the dispatcher so callers on any thread can use it; it
        /// also resets the busy state, overlay, request flag and button.
        /// </summary>
        private void DisplayErrorMessage(string message)
        {
            Dispatcher.BeginInvoke(() =>
            {
                this.ViewModel.IsBusy = false;
                Overlay.Visibility = Visibility.Collapsed;

                // When no network is available, the given message is replaced by the no-connection
                // text.
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    MessageBox.Show(message, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
                }

                _requestInProgress = false;

                UpdateUIWhilePerformingRequest(false);
            });
        }

        /// <summary>
        /// Shared by the email path and Twitter login. Success saves auth data and opens the main
        /// page; failure either offers account creation (Twitter) or explains the cause (email).
        /// </summary>
        private void Authenticate(VineBaseServerResponse<VineAuthData> response)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                if (response != null && response.Success == true)
                {
                    valritec.Models.VineAuthData.SaveAuthData();
                    _removeLoginPageBackEntry = true;
                    NavigationService.Navigate(new Uri(VineConstants.URL_VINE_MAIN_PAGE, UriKind.Relative));
                }
                else
                {
                    UpdateUIWhilePerformingRequest(false);

                    var viewModel = DataContext as LoginPageViewModel;
                    if (viewModel.IsTwitterLogin)
                    {
                        // In Twitter mode a failed login is treated as having no account here, and
                        // OK starts creation from the stored Twitter tokens.
                        var result = MessageBox.Show(AppResources.CreateFromTwitterPrompt, AppResources.NewAccount, MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.OK)
                        {
                            CreateTwitterAccount();
                        }
                        else
                        {
                            viewModel.IsBusy = false;
                            Overlay.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        var message = AppResources.UnknownAuthenticationError;
                        if (response != null)
                        {
                            // Same 30-minute skew test as in platform_InvalidLogin, but using the
                            // response timestamp; for example, 20 minutes apart gives the
                            // invalid-login text.
                            var timeDifference = DateTime.UtcNow - response.Timestamp.ToUniversalTime();
                            if (Math.Abs(timeDifference.TotalMinutes) >= 30)
                            {
                                message = AppResources.InvalidDateErrorMsg;
                            }
                            else
                            {
                                message = AppResources.InvalidLogin;
                            }
                        }
                        else if (!DeviceNetworkInformation.IsNetworkAvailable)
                        {
                            // Reached only when there was no response, and only if the device
                            // reports no network; otherwise the unknown-error text stays.
                            message = AppResources.NoNetworkConnection;
                        }

                        MessageBox.Show(message, VineConstants.APP_NAME, MessageBoxButton.OK);
                        viewModel.IsBusy = false;
                        Overlay.Visibility = Visibility.Collapsed;
                    }
                }
            });
        }

        /// <summary>
        /// Has two modes set by _updateTwitterCreds: link the new Twitter tokens to the current
        /// account and then continue, or log in with them.
        /// </summary>
        private async void platform_UserAuthorized(object sender, UserAuthorizedEventArgs e) 
        {
            if (_updateTwitterCreds)
            {
                var updateTwitterCredsResponse = await VineNetworkController.UpdateTwitterCredentials(e.UserId, e.oAuthToken, e.oAuthTokenSecret);
                if (updateTwitterCredsResponse != null && updateTwitterCredsResponse.Success == true)
                {
                    if (actionOnAuthenticated != null)
                    {
                        _removeLoginPageBackEntry = true;
                        // Runs the pending action on the UI thread; setting
                        // _removeLoginPageBackEntry makes the navigation it triggers drop this
                        // page.
                        Dispatcher.BeginInvoke(actionOnAuthenticated);
                    }
                    else if (_goBack)
                    {
                        Dispatcher.BeginInvoke(() => NavigationService.GoBack());
                    }
                }
                else
                {
                    string message = AppResources.NoResponseFromServerError;
                    if (updateTwitterCredsResponse != null)
                    {
                        // Server code 222 maps to the already-in-use message; any other failure
                        // code gives the generic connect message formatted with the Twitter name.
                        if (updateTwitterCredsResponse.Code == 222)
                        {
                            message = AppResources.TwitterAccountAlreadyInUse;
                        }
                        else
                        {
                            message = String.Format(AppResources.UnableToConnectToSocial, AppResources.Twitter);
                        }
                    }

                    DisplayErrorMessage(message);
                }
            }
            else
            {
                // Login
                _twitterUserId = e.UserId;
                // The user id and tokens are stored so that CreateTwitterAccount can reuse them if
                // this login fails.
                _authToken = e.oAuthToken;
                _authTokenSecret = e.oAuthTokenSecret;
                var authResponse = await VineNetworkController.TwitterAuthenticate(e.oAuthToken, e.oAuthTokenSecret, e.UserId);
                Authenticate(authResponse);
            }

            // Runs after either branch; on a successful link DisplayErrorMessage is never called,
            // so this is where the flag resets in that case.
            _requestInProgress = false;
        }

        private void CreateTwitterAccount()
        {
            // Requests the Twitter profile; the reply arrives in platform_GetUserEvent.
            _platform.GetUser(_twitterUserId);
        }

        /// <summary>
        /// Builds an account from the Twitter profile's Name and the saved tokens; every branch
        /// clears the saved tokens, whether or not an account is created.
        /// </summary>
        private async void platform_GetUserEvent(object sender, GetUserEventArgs e)
        {
            if (e != null && e.GetUserResponse != null && e.GetUserResponse.Content != null)
            {
                var user = await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<valritec.Models.TwitterUser>(e.GetUserResponse.Content));
                if (user != null && user.Name != null)
                {
                    this.Dispatcher.BeginInvoke(() => { this.ViewModel.IsBusy = true; });
                    VineBaseServerResponse<VineAuthData> response = await VineNetworkController.CreateAccountWithTwitterCreds(user.Name, _twitterUserId, _authToken, _authTokenSecret);
                    // The success case matches Authenticate: save, mark the back entry for
                    // removal, then open the main page.
                    Action action = new Action(() =>
                    {
                        if (response != null && response.Success == true)
                        {
                            valritec.Models.VineAuthData.SaveAuthData();
                            _removeLoginPageBackEntry = true;
                            NavigationService.Navigate(new Uri(VineConstants.URL_VINE_MAIN_PAGE, UriKind.Relative));
                        }
                        else
                        {
                            MessageBox.Show(AppResources.NetworkError);
                            this.ViewModel.IsBusy = false;
                            this.Overlay.Visibility = Visibility.Collapsed;
                        }
                    });
                    this.Dispatcher.BeginInvoke(action);

                    // The tokens are cleared right after the action is queued; the create call has
                    // already received them as arguments.
                    _authToken = null;
                    _authTokenSecret = null;
                }
                else
                {
                    _authToken = null;
                    _authTokenSecret = null;
                    // A profile that parses to null or has no Name gets the same Twitter error as
                    // a missing response.
                    this.Dispatcher.BeginInvoke(() => MessageBox.Show(AppResources.TwitterError, VineConstants.APP_NAME, MessageBoxButton.OK));
                }
            }
            else
            {
                _authToken = null;
                _authTokenSecret = null;
                this.Dispatcher.BeginInvoke(() => MessageBox.Show(AppResources.TwitterError, VineConstants.APP_NAME, MessageBoxButton.OK));
            }
        }

        private void Privacy_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The target link is passed as a query value to the shared web-view page, which reads
            // it under KEY_URL_TYPE.
            NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_WEB_VIEW_PAGE + "?" +
                VineConstants.KEY_URL_TYPE + "=" + VineConstants.TWITTER_PRIVACY_POLICY_URL, UriKind.Relative));
        }

        private void TermsOfService_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_WEB_VIEW_PAGE + "?" +
                VineConstants.KEY_URL_TYPE + "=" + VineConstants.TWITTER_TOS_URL, UriKind.Relative));
        }

        private void Tap_ForgotPassword(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_FORGOT_PASSWORD_PAGE, UriKind.Relative));
        }
    }
}
