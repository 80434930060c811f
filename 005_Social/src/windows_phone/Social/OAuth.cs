/*
 * Base for platform sign-in flows: it keeps the consumer key, secret and platform, holds the
 * tokens and user details a flow fills in, and exposes events that subclasses raise through the
 * protected Raise helpers. A flow first sets AuthorizeUrl in oAuthSignIn and raises AppAuthorized.
 * AuthorizeUser then processes the redirect result and ends in UserAuthorized,
 * WritePermissionsDenied or InvalidLogin. SignOut clears the stored token, secret, user id and
 * user name for this platform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using Hammock.Silverlight.Compat;
using System.IO.IsolatedStorage;
using Hammock;
using Hammock.Authentication.OAuth;
using Microsoft.Phone.Tasks;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Hammock.Web;
namespace windows_phone.Social
{
    public abstract class OAuth
    {
        public delegate void UserAuthorizedEventHandler(object sender, UserAuthorizedEventArgs e);
        public delegate void InvalidLoginEventHandler(object sender, InvalidLoginEventArgs e);

        internal abstract string CallbackUrl { get; }
        public abstract string WritePermissionsUrl { get; }

        internal abstract void oAuthSignIn();
        internal abstract void xAuthSignIn(string userName, string password);
        internal abstract void AuthorizeUser(NameValueCollection authorizeResult);

        /// <summary>
        /// Only subclasses construct this; the platform value selects which stored settings SignOut
        /// clears.
        /// </summary>
        protected OAuth(string consumerKey, string consumerKeySecret, SocialMediaPlatform platform)
        {
            _consumerKey = consumerKey;
            _consumerKeySecret = consumerKeySecret;
            _platform = platform;
        }
        protected string _consumerKey;
        protected string _consumerKeySecret;
        protected SocialMediaPlatform _platform;

        public string AuthorizeUrl { get; set; }
        public string OAuthTokenKey { get; set; }
        public string OAuthTokenSecret { get; set; }
        public string UserAccessToken { get; set; }
        public string UserAccessTokenSecret { get; set; }
        public string UserID { get; set; }
        public string UserScreenName { get; set; }

        public bool CanPost
        {
            get
            {
                return false;
            }
        }

        internal event EventHandler AppAuthorized;
        internal event UserAuthorizedEventHandler UserAuthorized;
        internal event EventHandler WritePermissionsDenied;
        internal event InvalidLoginEventHandler InvalidLogin;

        /// <summary>
        /// Builds the event arguments from the current UserAccessToken, UserAccessTokenSecret and
        /// UserID, so these must be set before the call; the incoming response arguments are not
        /// passed on. Like every Raise helper, it does nothing when no handler is attached.
        /// </summary>
        protected void RaiseUserAuthorized(object sender, WebQueryResponseEventArgs e)
        {
            if (UserAuthorized != null)
                UserAuthorized(sender, new UserAuthorizedEventArgs()
                {
                    oAuthToken = UserAccessToken,
                    oAuthTokenSecret = UserAccessTokenSecret,
                    UserId = UserID
                });
        }

        /// <summary>
        /// Passes the caller's sender and arguments through unchanged.
        /// </summary>
        protected void RaiseWritePermissionsDenied(object sender, EventArgs e)
        {
            if (WritePermissionsDenied != null)
            {
                WritePermissionsDenied(sender, e);
            }
        }

        protected void RaiseAppAuthorizedEvent(object sender, WebQueryResponseEventArgs e)
        {
            if (AppAuthorized != null)
                AppAuthorized(sender, e);
        }

        /// <summary>
        /// Wraps the response text in InvalidLoginEventArgs; the web response arguments are not
        /// forwarded.
        /// </summary>
        protected void RaiseInvalidLogin(object sender, WebQueryResponseEventArgs e, string response)
        {
            if (InvalidLogin != null)
                InvalidLogin(sender, new InvalidLoginEventArgs() { Response=response });
        }

        /// <summary>
        /// Clears the four stored values for this platform only; in-memory properties such as
        /// UserAccessToken keep their values.
        /// </summary>
        internal void SignOut()
        {
            OAuthUtil.ClearIsolatedStorageSettingsKeyValue(_platform, Constants.KEY_ACCESSTOKEN);
            OAuthUtil.ClearIsolatedStorageSettingsKeyValue(_platform, Constants.KEY_ACCESSTOKENSECRET);
            OAuthUtil.ClearIsolatedStorageSettingsKeyValue(_platform, Constants.KEY_USERID);
            OAuthUtil.ClearIsolatedStorageSettingsKeyValue(_platform, Constants.KEY_USERNAME);

        }
        
    }
}
