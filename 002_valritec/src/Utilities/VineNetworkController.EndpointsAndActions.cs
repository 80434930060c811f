/*
 * Builds and sends HTTP requests to a remote REST API for sign-in, sign-up, follower-request
 * answers, the explicit-content flag, reposts, unlikes and sharing a post to Twitter or Facebook.
 * Each endpoint address is made by joining BASE_URL, the path constants below and caller-supplied
 * ids, and the request is passed to IssuePostRequest or IssueDeleteRequest, which return a typed
 * VineBaseServerResponse. The three account methods send form-encoded bodies along with a second
 * copy in which secrets are replaced by a placeholder, and they let exceptions propagate. The
 * other methods wrap their call in a catch-all that turns any exception into a null result.
 */
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Phone.Info;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using valritec.Models;
using valritec.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        // values
        private static string BASE_URL = "https://api.vineapp.com";
        /// <summary>
        /// Media host kept apart from BASE_URL; the avatar, video and thumbnail paths below have no
        /// leading slash, unlike the API paths.
        /// </summary>
        private static string BASE_MEDIA_URL = "https://media.vineapp.com/upload/";
        private static string AUTH_EMAIL_URL = "/users/authenticate";
        private static string AUTH_TWITTER_URL = "/users/authenticate/twitter";
        /// <summary>
        /// Ends in "email=", so an address appended to it becomes the query value directly, e.g.
        /// "/users/forgotPassword?email=a%40b.c" once encoded.
        /// </summary>
        private static string FORGOT_PASSWORD_URL = "/users/forgotPassword?email=";
        private static string USERS_URL = "/users";
        private static string SEARCH_URL = "/search/";
        private static string ME_URL = "me";
        /// <summary>
        /// Slashes on both sides let a post id be joined with no separator, e.g. postId "123" plus
        /// REPOST_URL gives "/posts/123/repost".
        /// </summary>
        private static string POSTS_URL = "/posts/";
        private static string REPOST_URL = "/repost";
        private static string COMPLAINTS_URL = "/complaints";
        private static string REPOSTS_URL = "/reposts";
        private static string UPDATE_AVATAR_URL = "avatars/";
        private static string UPLOAD_VIDEO_URL = "videos/";
        private static string UPLOAD_THUMBS_URL = "thumbs/";
        private static string UPDATE_SOCIAL_URL = " HTTP/1.1";
        private static string LIKES_URL = "/likes";
        private static string COMMENTS_URL = "/comments";
        private static string USER_SEARCH_URL = "/users/search/";
        private static string GRAPH_URL = "/timelines/graph";
        private static string POPULAR_URL = "/timelines/popular";
        private static string TRENDING_URL = "/timelines/users/trending";
        private static string TAGS_URL = "/timelines/tags/";
        private static string TAGS_SEARCH_URL = "/tags/search/";
        private static string GET_SINGLE_POST = "/timelines/posts/";
        private static string USER_TIMELINE_URL = "/timelines/users/";
        private static string CHANNELS_URL = "/timelines/channels/";
        private static string CHANNEL_LIST_URL = "/channels/featured";
        private static string USER_PROFILE_URL = "/users/profiles";
        private static string NOTIFICATIONS_COUNT_URL = "/pendingNotificationsCount";
        private static string NOTIFICATIONS_URL = "/notifications";
        private static string BLOCKED_URL = "/blocked/";
        private static string FOLLOW_REQUESTS_URL = "/notifications/followRequests";
        /// <summary>
        /// Names of query parameters rather than path segments.
        /// </summary>
        private static string PARAM_PAGE = "page";
        private static string PARAM_SIZE = "size";
        /// <summary>
        /// Used after "/users/{id}"; for userId "42" the accept call builds
        /// "/users/42/followers/requests/approve".
        /// </summary>
        private static string FOLLOWER_REQUESTS_URL = "/followers/requests";
        private static string FOLLOWERS_URL = "/followers";
        private static string FOLLOWING_URL = "/following";
        private static string SUGGESTED_URL = "/suggested";
        private static string CONTACTS_URL = "/contacts";
        private static string TWITTER_URL = "/twitter";
        private static string POST_URL = "/posts";
        private static string FACEBOOK_URL = "/facebook";
        private static string SHARE_URL = "/share";
        /// <summary>
        /// Shared by SetExplicit and ClearExplicit, which differ only in HTTP method, POST versus
        /// DELETE.
        /// </summary>
        private static string EXPLICIT_URL = "/explicit";

        // shared keys
        private static string KEY_USERNAME = "username";
        private static string KEY_PASSWORD = "password";
        private static string KEY_USERID = "userId";
        private static string KEY_COMMENT = "comment";
        private static string KEY_AVATAR_URL = "avatarUrl";
        private static string KEY_VIDEO_URL = "videoUrl";
        private static string KEY_THUMBNAIL_URL = "thumbnailUrl";
        private static string KEY_CHANNEL_ID = "channelId";
        /// <summary>
        /// The only public key, so code outside this class can read it; its "X-" prefix follows the
        /// custom HTTP header naming style.
        /// </summary>
        public static string KEY_VINE_CLIENT_ID = "X-Vine-Client";

        // shared media values
        private static string VALUE_IMG_JPEG = "image/jpeg";
        private static string VALUE_VIDEO_MP4 = "video/mp4";

        // sign up keys
        private static string KEY_EMAIL = "email";
        private static string KEY_DESCRIPTION = "description";
        private static string KEY_PHONE_NUMBER = "phoneNumber";
        private static string KEY_LOCATION = "location";

        // account update keys
        private static string KEY_PRIVATE = "private";
        private static string KEY_EXPLICIT = "explicitContent";

        // twitter keys
        private static string KEY_AUTHENTICATE = "authenticate";
        private static string KEY_TWITTERID = "twitterId";
        private static string KEY_TWITTEROAUTHTOKEN = "twitterOauthToken";
        private static string KEY_TWITTEROAUTHSECRET = "twitterOauthSecret";

        // facebook keys
        private static string KEY_FACEBOOK_ID = "facebookId";
        private static string KEY_FACEBOOK_TOKEN = "facebookOauthToken";

        // social keys
        private static string KEY_MESSAGE = "message";

        // params
        private static string PARAM_ADDRESS_BOOK = "addressBook";
        private static string PARAM_LOCALE = "locale";

        /// <summary>
        /// Process-wide static flags shared by every caller, all starting false; nothing in these
        /// methods sets or reads them.
        /// </summary>
        public static bool MainTimelineUpdated = false;
        public static bool ActivityTimelineUpdated = false;
        public static bool MyProfileUpdated = false;

        /// <summary>
        /// Created once when the type is initialized and shared by all static members of the class.
        /// </summary>
        private static VineNetworkViewModel _viewModel = new VineNetworkViewModel();

        /// <summary>
        /// Signs in with a username and password by POSTing a form to "/users/authenticate";
        /// exceptions from the request are not caught here.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> AuthenticateAccount(string loginName, string password)
        {
            // construct request
            var postArgs = new List<KeyValuePair<string, string>>();
            postArgs.Add(new KeyValuePair<string, string>(KEY_USERNAME, loginName));
            postArgs.Add(new KeyValuePair<string, string>(KEY_PASSWORD, password));

            // FormUrlEncodedContent percent-encodes each pair and joins them with "&", e.g.
            // "username=a%40b.c&password=..." as application/x-www-form-urlencoded.
            var sendPost = new FormUrlEncodedContent(postArgs);

            // Same fields and order as postArgs, but the password value is replaced by a fixed
            // placeholder so this copy carries no secret.
            var postArgsSanitized = new List<KeyValuePair<string, string>>();
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_USERNAME, loginName));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_PASSWORD, "*REDACTED*"));

            // Passed to IssuePostRequest as its fourth argument next to the real body.
            var sendPostSanitized = new FormUrlEncodedContent(postArgsSanitized);

            // do the actual request
            var serverResponse = await IssuePostRequest<VineAuthData>(BASE_URL + AUTH_EMAIL_URL,
                sendPost, null, sendPostSanitized);

            // return the typed result
            return serverResponse;
        }

        /// <summary>
        /// Signs in with an existing Twitter OAuth token and secret, sending a device token taken
        /// from the phone's unique id along with them.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> AuthenticateWithTwitter(string twitterOauthToken, string twitterOauthSecret,
            string twitterID)
        {
            // construct device token
            byte[] deviceToken = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            // Base64 turns the raw id bytes into form-safe text; every 3 bytes become 4
            // characters, e.g. a 20-byte id yields 28 characters with one "=" pad.
            string token =  Convert.ToBase64String(deviceToken);

            // construct request
            var postArgs = new List<KeyValuePair<string, string>>();
            // This key is a literal rather than a constant and is sent unredacted in both copies
            // of the form.
            postArgs.Add(new KeyValuePair<string, string>("deviceToken", token));
            postArgs.Add(new KeyValuePair<string, string>(KEY_TWITTERID, twitterID));
            postArgs.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHSECRET, twitterOauthSecret));
            postArgs.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHTOKEN, twitterOauthToken));

            // Real body with the actual OAuth token and secret.
            var sendPost = new FormUrlEncodedContent(postArgs);

            var postArgsSanitized = new List<KeyValuePair<string, string>>();
            postArgsSanitized.Add(new KeyValuePair<string, string>("deviceToken", token));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_TWITTERID, twitterID));
            // Both OAuth values are masked in the sanitized copy, while the device token and
            // Twitter id stay as given.
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHSECRET, "*REDACTED*"));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHTOKEN, "*REDACTED*"));

            var sendPostSanitized = new FormUrlEncodedContent(postArgsSanitized);

            // do the actual request
            var serverResponse = await IssuePostRequest<VineAuthData>(BASE_URL + AUTH_TWITTER_URL,
                sendPost, null, sendPostSanitized);

            // return the typed result
            return serverResponse;
        }

        /// <summary>
        /// Creates an account by POSTing all profile fields to "/users"; the server response is
        /// typed as VineAuthData, the same type the sign-in methods return.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> SignUpAccount(string username, string email, string password,
            string phone, string description, string location)
        {
            // construct request
            var postArgs = new List<KeyValuePair<string, string>>();
            postArgs.Add(new KeyValuePair<string, string>(KEY_EMAIL, email));
            postArgs.Add(new KeyValuePair<string, string>(KEY_USERNAME, username));
            postArgs.Add(new KeyValuePair<string, string>(KEY_PASSWORD, password));
            postArgs.Add(new KeyValuePair<string, string>(KEY_PHONE_NUMBER, phone));
            postArgs.Add(new KeyValuePair<string, string>(KEY_DESCRIPTION, description));
            postArgs.Add(new KeyValuePair<string, string>(KEY_LOCATION, location));
            // Fixed value, not a parameter, so every sign-up sends authenticate=true.
            postArgs.Add(new KeyValuePair<string, string>(KEY_AUTHENTICATE, "true"));

            var sendPost = new FormUrlEncodedContent(postArgs);

            // Carries the same seven fields as postArgs, but the password placeholder comes after
            // location instead of third.
            var postArgsSanitized = new List<KeyValuePair<string, string>>();
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_EMAIL, email));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_USERNAME, username));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_PHONE_NUMBER, phone));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_DESCRIPTION, description));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_LOCATION, location));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_PASSWORD, "*REDACTED*"));
            postArgsSanitized.Add(new KeyValuePair<string, string>(KEY_AUTHENTICATE, "true"));

            var sendPostSanitized = new FormUrlEncodedContent(postArgsSanitized);

            // do the actual request
            var serverResponse = await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL,
                sendPost, null, sendPostSanitized);

            // return the typed result
            return serverResponse;
        }

        /// <summary>
        /// Approves a pending follow request for userId by POSTing with no body to
        /// "/users/{id}/followers/requests/approve".
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> AcceptFollowerRequest(string userId)
        {
            // Any exception from building the address or from the request is swallowed and null is
            // returned, so callers must check for null as well as for an error inside the
            // response.
            try
            {
                // construct request
                Uri requestUri = new Uri(BASE_URL + USERS_URL + "/" + userId + FOLLOWER_REQUESTS_URL + "/approve");

                // do the actual request
                var serverResponse = await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + userId + FOLLOWER_REQUESTS_URL + "/approve", null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Mirror of AcceptFollowerRequest that ends the path with "/deny" instead of "/approve";
        /// the same catch-all returns null on any exception.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> DeclineFollowerRequest(string userId)
        {
            try
            {
                // construct request
                Uri requestUri = new Uri(BASE_URL + USERS_URL + "/" + userId + FOLLOWER_REQUESTS_URL + "/deny");

                // do the actual request
                var serverResponse = await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + userId + FOLLOWER_REQUESTS_URL + "/deny", null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Turns on the explicit-content flag for userId with a bodiless POST to
        /// "/users/{id}/explicit"; it returns null on any exception.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> SetExplicit(string userId)
        {
            try
            {
                // construct request
                Uri requestUri = new Uri(BASE_URL + USERS_URL + "/" + userId + EXPLICIT_URL);

                // do the actual request
                var serverResponse = await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + userId + EXPLICIT_URL, null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Turns the flag back off by sending DELETE to the same "/users/{id}/explicit" address
        /// that SetExplicit POSTs to.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> ClearExplicit(string userId)
        {
            try
            {
                // construct request
                Uri requestUri = new Uri(BASE_URL + USERS_URL + "/" + userId + EXPLICIT_URL);

                // do the actual request
                var serverResponse = await IssueDeleteRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + userId + EXPLICIT_URL, null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Reposts a post by POSTing with no body to "/posts/{id}/repost", e.g. postId "7" gives
        /// "/posts/7/repost"; on any exception it returns null.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineResponseData>> Revine(string postId)
        {
            try
            {
                var serverResponse = await IssuePostRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + REPOST_URL, null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Undoing a repost needs both ids, since the repost's own id is appended: postId "7" and
        /// repostID "99" give DELETE "/posts/7/repost/99".
        /// </summary>
        public async static Task<VineBaseServerResponse<VineResponseData>> Unvine(string postId, string repostID)
        {
            try
            {
                var serverResponse = await IssueDeleteRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + REPOST_URL + "/" + repostID, null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Removes the current like by sending DELETE to "/posts/{id}/likes"; on any exception it
        /// returns null.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineResponseData>> Unlike(string postId)
        {
            try
            {
                var serverResponse = await IssueDeleteRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + LIKES_URL, null, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Shares a post to Twitter with a caller-supplied message; the result is typed as object,
        /// so callers get the base response without a specific data model.
        /// </summary>
        public async static Task<VineBaseServerResponse<object>> ShareOnTwitter(string postId, string message)
        {
            try
            {
                // The form holds one field, so the body is "message=" followed by the encoded
                // text, e.g. "Look at this" becomes "message=Look+at+this".
                var postArgs = new List<KeyValuePair<string, string>>();
                postArgs.Add(new KeyValuePair<string, string>(KEY_MESSAGE, message));

                var sendPost = new FormUrlEncodedContent(postArgs);

                // SHARE_URL followed by TWITTER_URL gives "/posts/{id}/share/twitter".
                var serverResponse = await IssuePostRequest<object>(BASE_URL + POSTS_URL + postId + SHARE_URL + TWITTER_URL, sendPost, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }

        /// <summary>
        /// Same as ShareOnTwitter except the address ends in "/share/facebook"; it also returns
        /// null on any exception.
        /// </summary>
        public async static Task<VineBaseServerResponse<object>> ShareOnFacebook(string postId, string message)
        {
            try
            {
                var postArgs = new List<KeyValuePair<string, string>>();
                postArgs.Add(new KeyValuePair<string, string>(KEY_MESSAGE, message));

                var sendPost = new FormUrlEncodedContent(postArgs);

                // SHARE_URL followed by FACEBOOK_URL gives "/posts/{id}/share/facebook".
                var serverResponse = await IssuePostRequest<object>(BASE_URL + POSTS_URL + postId + SHARE_URL + FACEBOOK_URL, sendPost, true);

                // return the typed result
                return serverResponse;
            }
            catch
            {
                // do nothing special for now just return null
                return null;
            }
        }
    }
}
