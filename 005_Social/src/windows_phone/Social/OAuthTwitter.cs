using System;
using Hammock.Authentication.OAuth;
using Hammock.Silverlight.Compat;

namespace windows_phone.Social
{
    /// <summary>
    /// Twitter sign-in by xAuth: the user's name and password are exchanged for an access token
    /// in one signed request; the browser flow is not used.
    /// </summary>
    public class OAuthTwitter : OAuth
    {
        public OAuthTwitter(string consumerKey, string consumerKeySecret, SocialMediaPlatform platform) : base(consumerKey, consumerKeySecret, platform) { }

        internal override string CallbackUrl
        {
            get { return AppSettingsTwitter.CallbackUri; }
        }

        public override string WritePermissionsUrl { get { return null; } }

        internal override void oAuthSignIn()
        {
            throw new NotSupportedException();
        }

        internal override void AuthorizeUser(NameValueCollection authorizeResult)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raises UserAuthorized with the token, secret and user id of the reply, or InvalidLogin
        /// with the query as sender and the reply's body.
        /// </summary>
        internal override void xAuthSignIn(string userName, string password)
        {
            var query = new OAuthWebQuery(new OAuthCredentials
            {
                Type = OAuthType.ClientAuthentication,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                ConsumerKey = _consumerKey,
                ConsumerSecret = _consumerKeySecret,
                ClientUsername = userName,
                ClientPassword = password,
                Version = "1.0"
            });
            query.QueryResponse += (sender, e) =>
            {
                var reply = query.Result.ResponseHttpStatusCode == 200 ? OAuthUtil.GetQueryParameters(e.Response) : null;
                if (reply == null || !reply.ContainsKey(Constants.OAUTH_TOKEN))
                {
                    RaiseInvalidLogin(sender, e, e.Response);
                    return;
                }
                UserAccessToken = reply[Constants.OAUTH_TOKEN];
                UserAccessTokenSecret = reply[Constants.OAUTH_TOKEN_SECRET];
                UserID = reply[Constants.OAUTH_USER_ID];
                UserScreenName = reply[Constants.OAUTH_SCREEN_NAME];
                RaiseUserAuthorized(sender, e);
            };
            query.RequestAsync(AppSettingsTwitter.AccessTokenUri, null);
        }
    }
}
