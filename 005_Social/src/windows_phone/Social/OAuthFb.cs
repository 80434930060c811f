/*
 * Runs Facebook sign-in with the implicit token flow. oAuthSignIn builds the authorize address and
 * raises AppAuthorized so the caller can show it. Once the caller hands back the redirect values,
 * AuthorizeUser fetches the profile, then the permission list, and raises UserAuthorized or
 * WritePermissionsDenied depending on publish rights. A missing value or a thrown exception along
 * the way ends in InvalidLogin.
 */
using System;
using System.Linq;
using Hammock.Silverlight.Compat;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Hammock.Web;

namespace windows_phone.Social
{
    public class OAuthFb : OAuth
    {
        public OAuthFb(string consumerKey, string consumerKeySecret, SocialMediaPlatform platform) : base(consumerKey, consumerKeySecret, platform) { }

        internal override string CallbackUrl
        {
            get { return AppSettingsFb.CallbackUri; }
        }

        public override string WritePermissionsUrl { get { return AppSettingsFb.WritePermissionsUrl; } }

        internal override void oAuthSignIn()
        {
            // and the login URL that will open in the web browser control
            this.AuthorizeUrl = AppSettingsFb.AuthorizeUri
                + "?" + "client_id=" + base._consumerKey
                + "&redirect_uri=" + AppSettingsFb.CallbackUri
                + "&scope=" + AppSettingsFb.publishActionsKey
                + "&response_type=token";// Will give an access token implicitly. 

           this.RaiseAppAuthorizedEvent(this, null);



        }

        async internal override void AuthorizeUser(NameValueCollection authorizeResult)
        {
            try
            {
                // The token is looked up under the literal key '#access_token', so the collection
                // passed in must hold that exact key for sign-in to go on.
                var accessToken = authorizeResult[AppSettingsFb.accessTokenFragment];
                if (accessToken != null)
                {
                    var authdata = await doGet(string.Concat(AppSettingsFb.UserProfileUri, accessToken));

                    if (authdata != null)
                    {
                        var fbData = JsonConvert.DeserializeObject<FBAuthData>(authdata);
                        if (fbData != null && fbData.Id != null)
                        {
                            this.UserID = fbData.Id;
                            this.UserAccessToken = accessToken;

                            // UserID and UserAccessToken are already set here, so they stay set
                            // even when write rights are denied.
                            bool hasWritePermissions = await this.CheckFacebookPermissions(fbData, accessToken);

                            if (hasWritePermissions)
                            {
                                this.RaiseUserAuthorized(this, null);
                            }
                            else
                            {
                                this.RaiseWritePermissionsDenied(this, null);
                            }
                            // Exit method.
                            return;
                        }
                    }

                }
            }
            catch { }
            // Raise InvalidLogin. 
            this.RaiseInvalidLogin(this,null, "");
        }

        // For Facebook
        async internal Task<bool> CheckFacebookPermissions(FBAuthData fbData, string token)
        {
            //Check the publish_actions permission
            //Use the FB permissions end point.
            string perms = await doGet(string.Format(AppSettingsFb.UserPermissionsUri, fbData.Id, token));
            // Replaces fbData's permission list with the data array from the permissions response.
            fbData.SetPermission(perms);
            return fbData.HasPublishPermission;
        }

        async private Task<string> doGet(string url)
        {
            using (var httpClient = new HttpClient())
            {
                // Each call creates and disposes its own client with a ten-second timeout and
                // returns the response body as text.
                httpClient.Timeout = new TimeSpan(0, 0, 0, 10); //10 seconds
                using (var response = await httpClient.GetAsync(url))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        internal override void xAuthSignIn(string userName, string password)
        {
            // Facebook has no password sign-in here, so callers must use oAuthSignIn.
            throw new NotSupportedException();
        }
    }
}
