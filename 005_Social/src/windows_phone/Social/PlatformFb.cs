/*
 * Facebook platform: posting sends a Graph API feed request for the signed-in user, carrying the
 * access token as a plain parameter, and reports the result through the base Posted event. User
 * lookup sends no request, and any text length is accepted.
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
    internal class PlatformFb : Platform
    {

        public PlatformFb(SocialMediaPlatform platform, Grid layoutRoot, string consumerKey, string consumerKeySecret)
        :base(platform, layoutRoot, consumerKey, consumerKeySecret)
		{

        }

        internal override void _Post()
        {
            RestClient client = new RestClient
            {
                Authority = "https://graph.facebook.com",
                HasElevatedPermissions = true
            }; 

            // The path uses the user ID the OAuth object obtained at sign-in, so posting needs a
            // completed sign-in.
            RestRequest request = new RestRequest
            {
                Path = "/" + _oAuth.UserID + "/feed",
                Method = WebMethod.Post
            };

            request.AddParameter("message", _shareText);
            request.AddParameter("access_token", _oAuth.UserAccessToken);

            // A null or empty URL posts the message without a link.
            if (!String.IsNullOrEmpty(_shareUrl)) {
                request.AddParameter("link", _shareUrl);
            }

            client.BeginRequest(request, new RestCallback(PostRequestCallback));
        }

        internal override void _GetUser(string userId)
        {
        }

        public override bool PostTextValidity(string postText)
        {
            // Any text is accepted, with no length check.
            return true;
        }
    }
}
