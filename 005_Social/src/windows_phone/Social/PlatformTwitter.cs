/*
 * Twitter platform: every request is signed as an OAuth 1.0 protected-resource call with HMAC-SHA1
 * in the Authorization header, using the app's consumer key and secret plus the user's token and
 * secret from the base OAuth object. Posting sends the stored share text as a status update, and
 * user lookup fetches a user by ID; both complete asynchronously through the base callbacks that
 * raise Posted and GetUserEvent. The share URL is not sent, so any link must already be in the
 * text.
 */
using System;
using System.Windows.Controls;
using Hammock.Authentication.OAuth;
using Hammock;
using Newtonsoft.Json;
using Hammock.Web;
using System.Windows;

namespace windows_phone.Social
{
    internal class PlatformTwitter : Platform
    {

	public PlatformTwitter(SocialMediaPlatform platform, Grid layoutRoot, string consumerKey, string consumerKeySecret)
        :base(platform, layoutRoot, consumerKey, consumerKeySecret)
		{

        }

        internal override void _Post()
        {
            // Token and secret come from the completed sign-in; the signature covers the request's
            // parameters, so they must be added before the request is sent.
            OAuthCredentials credentials = new OAuthCredentials
            {
                Type = OAuthType.ProtectedResource,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                ConsumerKey = _consumerKey,
                ConsumerSecret = _consumerKeySecret,
                Token = _oAuth.UserAccessToken,
                TokenSecret = _oAuth.UserAccessTokenSecret,
                Version = "1.0"
            };

            RestClient client = new RestClient
            {
                Authority = "https://api.twitter.com",
                HasElevatedPermissions = true
            }; 

            RestRequest request = new RestRequest
            {
                Credentials = credentials,
                Path = "/1.1/statuses/update.json",
                Method = WebMethod.Post
            };

            // Only the text is sent as the status.
            request.AddParameter("status", _shareText);

            client.BeginRequest(request, new RestCallback(PostRequestCallback));
        }

        internal override void _GetUser(string userId)
        {
            OAuthCredentials credentials = new OAuthCredentials
            {
                Type = OAuthType.ProtectedResource,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                ConsumerKey = _consumerKey,
                ConsumerSecret = _consumerKeySecret,
                Token = _oAuth.UserAccessToken,
                TokenSecret = _oAuth.UserAccessTokenSecret,
                Version = "1.0"
            };

            RestClient client = new RestClient
            {
                Authority = "https://api.twitter.com",
                HasElevatedPermissions = true
            }; 

            // The user ID is placed straight into the path's query string as given.
            RestRequest request = new RestRequest
            {
                Credentials = credentials,
                Path = "/1.1/users/show.json?user_id=" + userId,
                Method = WebMethod.Get
            }; 

            client.BeginRequest(request, new RestCallback(GetUserRequestCallback));
        }

        public override bool PostTextValidity(string postText)
        {
            // Counts UTF-16 characters: 140 passes, 141 fails. A null text throws.
            return postText.Length <= 140;
        }
    }
}
