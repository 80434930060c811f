/*
 * Holds static endpoint, callback and key strings for the Twitter and Facebook sign-in flows, plus
 * shared storage and parameter names. OAuthFb reads the Facebook values to build its authorize
 * address, find the token in the redirect values and query the profile and permissions endpoints.
 * The Constants names key the per-platform storage that sign-out clears.
 */
namespace windows_phone.Social
{
class AppSettingsTwitter
{
public AppSettingsTwitter()
{
}
public static string RequestTokenUri = "https://api.twitter.com/oauth/request_token";
public static string AuthorizeUri = "https://api.twitter.com/oauth/authorize";
public static string AccessTokenUri = "https://api.twitter.com/oauth/access_token";
public static string CallbackUri = "http://www.google.com";
public static string OAuthVersion = "1.0a";
}
	class AppSettingsFb
	{
		public AppSettingsFb()
		{
		}
		public static string RequestTokenUri = "https://api.twitter.com/oauth/request_token";
		public static string AuthorizeUri = "https://www.facebook.com/dialog/oauth";
		public static string AccessTokenUri = "https://graph.facebook.com/oauth/access_token";
		public static string CallbackUri = "https://www.facebook.com/connect/login_success.html";
        public static string WritePermissionsUrl = "https://m.facebook.com/dialog/oauth/write"; 
		public static string OAuthVersion = "2.0";
		/// <summary>
		/// Keys for looking up values from the redirect; AuthorizeUser reads the token through
		/// accessTokenFragment, including its leading '#'.
		/// </summary>
		public static string verifyPinQS = "#code";
		public static string accessTokenFragment = "#access_token";
		public static string UserProfileUri = "https://graph.facebook.com/me?access_token=";
        /// <summary>
        /// Format slots: {0} takes the user id and {1} the access token, as filled in by
        /// CheckFacebookPermissions.
        /// </summary>
        public static string UserPermissionsUri = "https://graph.facebook.com/{0}/permissions?access_token={1}";
        /// <summary>
        /// The same permission name is requested in the authorize scope and looked up in the
        /// permissions response.
        /// </summary>
        public static string publishActionsKey = "publish_actions";
	}

    public class Constants
    {
        public Constants() { }
        public static string KEY_ACCESSTOKEN = "_accessToken";
        public static string KEY_ACCESSTOKENSECRET = "_accessTokenSecret";
        public static string KEY_USERID = "_userID";
        public static string KEY_USERNAME = "_userName";
        public static string KEY_CAN_POST = "_canPost";
        public static string OAUTH_TOKEN = "oauth_token";
        public static string OAUTH_TOKEN_SECRET = "oauth_token_secret";
        public static string OAUTH_USER_ID = "user_id";
        public static string OAUTH_SCREEN_NAME = "screen_name";
        public static string OAUTH_VERIFIER = "oauth_verifier";
        public static string OAUTH_ACCESS_TOKEN = "access_token";
        public static string ERROR_INVALID_USER_OR_PASSWORD = "Invalid user name or password";
    }
}
