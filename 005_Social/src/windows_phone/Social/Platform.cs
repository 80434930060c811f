/*
 * Base for one social network inside a page: it builds the network's OAuth object, shows a browser
 * popup when the app is authorized, and closes it when the user is authorized, refused or the page
 * fails to load, re-raising each outcome as its own event. The browser's navigation to the OAuth
 * callback URL is intercepted and its parameters handed back to the OAuth object. Posting and user
 * lookup store their inputs in fields and defer to the subclass's request, whose Hammock callback
 * raises Posted or GetUserEvent.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Hammock.Silverlight.Compat;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using Hammock.Authentication.OAuth;
using Hammock;
using Hammock.Web;
using System.Web;
using System.Net.Http;

namespace windows_phone.Social
{
	//	Delegates
	public delegate void NoPermissionsPrompt();
	public delegate void GetUserCallback(dynamic user);

    /// <summary>
    /// The enum's names also serve as key prefixes in the OAuthUtil settings overloads.
    /// </summary>
    public enum SocialMediaPlatform
    {
        Twitter,
        Facebook
    }

    public delegate void GetUserEventHandler(object sender, GetUserEventArgs e);
    public delegate void PostedEventHandler(object sender, PostedEventArgs e);

    /// <summary>
    /// One social network for a page: signs in through its OAuth, in a browser popup over the
    /// page's layout root when the network needs one, and posts or reads users on the user's
    /// behalf.
    /// </summary>
    public abstract class Platform
    {
        /// <summary>
        /// Decides which OAuth implementation the constructor builds.
        /// </summary>
        public SocialMediaPlatform _platformType;
        /// <summary>
        /// Holds the sign-in browser; it sits in the layout root from construction on and is only
        /// shown while signing in.
        /// </summary>
        public Popup _popupLogin = new Popup();

        internal OAuth _oAuth;
        /// <summary>
        /// Set by Post just before _Post runs; the subclass request reads them from here.
        /// </summary>
        internal string _shareText;
        internal string _shareUrl;
        internal string _consumerKey;
        internal string _consumerKeySecret;

        private readonly WebBrowser _browser = new WebBrowser();

        public event OAuth.UserAuthorizedEventHandler UserAuthorized;
        public event OAuth.InvalidLoginEventHandler InvalidLogin;
        public event GetUserEventHandler GetUserEvent;
        public event PostedEventHandler Posted;
        public event EventHandler OAuthCancelled;
        public event EventHandler WritePermissionsDenied;
        public event EventHandler NetworkFailure;

        /// <summary>
        /// The OAuth implementation comes from the platform argument, not from the subclass. The
        /// layout root must be a live Grid, since the popup is added to its children here.
        /// </summary>
        protected Platform(SocialMediaPlatform platform, Grid layoutRoot, string consumerKey, string consumerKeySecret)
        {
            _platformType = platform;
            _consumerKey = consumerKey;
            _consumerKeySecret = consumerKeySecret;
            if (platform == SocialMediaPlatform.Twitter)
                _oAuth = new OAuthTwitter(consumerKey, consumerKeySecret, platform);
            else
                _oAuth = new OAuthFb(consumerKey, consumerKeySecret, platform);

            // Authorizing the app is what opens the login popup; each handler below closes it
            // before passing the outcome on.
            _oAuth.AppAuthorized += (sender, e) => OpenLogin();
            _oAuth.UserAuthorized += (sender, e) =>
            {
                CloseLogin();
                if (UserAuthorized != null)
                    UserAuthorized(sender, e);
            };
            _oAuth.InvalidLogin += (sender, e) =>
            {
                CloseLogin();
                if (InvalidLogin != null)
                    InvalidLogin(sender, e);
            };
            _oAuth.WritePermissionsDenied += (sender, e) =>
            {
                CloseLogin();
                if (WritePermissionsDenied != null)
                    WritePermissionsDenied(sender, e);
            };

            // Navigating watches for the callback URL; a failed page load closes the popup and is
            // reported as NetworkFailure with this platform as sender.
            _browser.Navigating += Browser_Navigating;
            _browser.NavigationFailed += (sender, e) =>
            {
                CloseLogin();
                if (NetworkFailure != null)
                    NetworkFailure(this, EventArgs.Empty);
            };
            _popupLogin.Child = _browser;
            layoutRoot.Children.Add(_popupLogin);
        }

        public void oAuthSignIn()
        {
            _oAuth.oAuthSignIn();
        }

        public void xAuthSignIn(string userName, string password)
        {
            _oAuth.xAuthSignIn(userName, password);
        }

        /// <summary>
        /// Text and URL must be stored before _Post, which reads them from the fields.
        /// </summary>
        public void Post(string text, string url)
        {
            _shareText = text;
            _shareUrl = url;
            _Post();
        }

        public void GetUser(string userId)
        {
            _GetUser(userId);
        }

        public abstract bool PostTextValidity(string postText);

        internal abstract void _Post();

        internal abstract void _GetUser(string userId);

        /// <summary>
        /// Both callbacks forward the raw Hammock response untouched; listeners must inspect its
        /// status themselves.
        /// </summary>
        internal void PostRequestCallback(RestRequest request, RestResponse response, object userState)
        {
            if (Posted != null)
                Posted(this, new PostedEventArgs { PostResponse = response });
        }

        internal void GetUserRequestCallback(RestRequest request, RestResponse response, object userState)
        {
            if (GetUserEvent != null)
                GetUserEvent(this, new GetUserEventArgs { GetUserResponse = response });
        }

        /// <summary>
        /// Closes an open sign-in popup as the user's cancel.
        /// </summary>
        internal void DismissLogin()
        {
            CloseLogin();
            if (OAuthCancelled != null)
                OAuthCancelled(this, EventArgs.Empty);
        }

        private void OpenLogin()
        {
            // Records this instance in PlatformFactory.CurrentPlatform while its popup is open.
            PlatformFactory.CurrentPlatform = this;
            _popupLogin.IsOpen = true;
            _browser.Navigate(new Uri(_oAuth.AuthorizeUrl));
        }

        private void CloseLogin()
        {
            // Queued on the popup's dispatcher so the close works when called from OAuth or
            // network callbacks off the UI thread; the popup is therefore still open when this
            // returns.
            _popupLogin.Dispatcher.BeginInvoke(() => _popupLogin.IsOpen = false);
        }

        /// <summary>
        /// The network's redirect to the callback URL ends the sign-in: its query and fragment
        /// (keys kept as they are, "#access_token" for one) go to the OAuth.
        /// </summary>
        private void Browser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Every other navigation, including the network's own login pages, loads normally.
            if (!e.Uri.AbsoluteUri.StartsWith(_oAuth.CallbackUrl))
                return;
            // Cancelling stops the browser from loading the callback page itself.
            e.Cancel = true;
            var result = new NameValueCollection();
            foreach (var part in new[] { e.Uri.Query, e.Uri.Fragment })
            {
                // Query and fragment are merged into one collection, query first, so sign-in data
                // returned in either place reaches AuthorizeUser.
                var parsed = HttpUtility.ParseQueryString(part);
                foreach (var key in parsed.AllKeys)
                    result.Add(key, parsed[key]);
            }
            _oAuth.AuthorizeUser(result);
        }
    }
}
