using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using valritec.Models;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using valritec;
using Windows.Storage;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        /// <summary>
        /// Read-only access to the static _viewModel field; there is no setter here.
        /// </summary>
        public static VineNetworkViewModel ViewModel
        {
            get { return _viewModel; }
        }

        //returns a vineauthdata
        public static async Task<VineBaseServerResponse<VineAuthData>> EmailAuthenticate(string loginName, string password)
        {
            // The login object is built once and sent twice: the request body wraps it directly,
            // while a deep copy tagged with the X-Vine-Logging-Copy header goes as the logging
            // content, so the two HttpContent objects do not wrap the same instance.
            VineLogin res = new VineLogin();
            res.username = loginName;
            res.password = password;

            return await IssuePostRequest<VineAuthData>(
                 "/users/authenticate", new ObjectContent<VineLogin>(res, new JsonMediaTypeFormatter()), "application/json", new ObjectContent<VineLogin>((VineLogin)DeepCopier.DeepCopy(res), new JsonMediaTypeFormatter()){Headers={{"X-Vine-Logging-Copy","true"}}});
        }

        public static async Task<VineBaseServerResponse<VineAuthData>> TwitterAuthenticate(string twitterOauthToken, string twitterOauthSecret, string twitterID)
        {
            // The JSON body is assembled by string concatenation with service fixed to twitter.
            // StringContent without a media type defaults to text/plain, so application/json
            // appears here only as the contentType argument. No logging copy is passed.
            return await IssuePostRequest<VineAuthData>(
                 "/users/authenticate/twitter", new StringContent("{\"service\":\"twitter\",\"token\":\"" + twitterOauthToken + "\",\"secret\":\"" + twitterOauthSecret + "\",\"id\":\"" + twitterID + "\"}"), "application/json",null);
        }

        public static async Task<VineBaseServerResponse<VineAuthData>> CreateAccount(string username, string email, string password, string phone = "", string description = "", string location = "")
        {
            // Phone, description and location default to empty strings, so all six fields are set
            // even when the caller supplies only the first three.
            VineAccountCreate res = new VineAccountCreate();
            res.username = username;
            res.password = password;
            res.email = email;
            res.description = description;
            res.location = location;
            res.phoneNumber = phone;

            return await IssuePostRequest<VineAuthData>(
                 "/users", new ObjectContent<VineAccountCreate>(res, new JsonMediaTypeFormatter()), "application/json", new ObjectContent<VineAccountCreate>((VineAccountCreate)DeepCopier.DeepCopy(res), new JsonMediaTypeFormatter()){Headers={{"X-Vine-Logging-Copy","true"}}});
        }

        public static async Task<VineBaseServerResponse<VineAuthData>> CreateAccountWithTwitterCreds(string username, string twitterId, string twitterOauthToken, string twitterOauthSecret)
        {
            // The body carries all four fields form-encoded, but the logging copy carries only the
            // two OAuth fields, leaving out username and twitterId.
            return await IssuePostRequest<VineAuthData>(
                 "/users", new FormUrlEncodedContent(new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("twitterId", twitterId), new KeyValuePair<string, string>("twitterOAuthToken", twitterOauthToken), new KeyValuePair<string, string>("twitterOAuthSecret", twitterOauthSecret) }), "application/x-www-form-urlencoded", new FormUrlEncodedContent(new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("twitterOAuthToken", twitterOauthToken), new KeyValuePair<string, string>("twitterOAuthSecret", twitterOauthSecret) }){Headers={{"X-Vine-Logging-Copy","true"}}});
        }

        public static async Task<VineBaseServerResponse<VineTimelineData>> TogglePostLikeStatus(string postId, bool currentlyLiked)
        {
            // An unliked post needs a single POST to /posts/likes/{postId}. A liked one is first
            // unliked with Unlike, then re-read with GetPost (second argument true), so both
            // branches return timeline data for the post.
            if (!currentlyLiked)
            {
                return await IssuePostRequest<VineTimelineData>("/posts/likes/" + postId, null, "", null);
            }
            else
            {
                await Unlike(postId);
                return await GetPost(postId, true);
            }
        }

        public static async Task<VineBaseServerResponse<VineTimelineData>> ToggleRevineStatus(string postId, bool isRevined, string myRepostId)
        {
            if (!isRevined)
            {
                // Reposting POSTs against the original post id, but undoing a repost deletes by
                // the caller's own repost id.
                return await IssuePostRequest<VineTimelineData>("/posts/repost/" + postId, null, "", null);
            }
            else
            {
                // The repost id goes as a one-element JSON array body such as ["abc"]. Because
                // this body is not null, IssueDeleteRequest sends it through IssuePostOrPutRequest
                // rather than Delete.
                return await IssueDeleteRequest<VineTimelineData>("/posts/timelines/reposts", new StringContent("[\"" + myRepostId + "\"]"));
            }
        }

        private static Task<VineBaseServerResponse<T>> IssuePostRequest<T>(string url, HttpContent content, string contentType = null, HttpContent loggingContent = null)
        {
            // A null body is replaced by an empty ByteArrayContent, so IssuePostOrPutRequest
            // always receives content for POST. PUT gets no such substitution.
            return IssuePostOrPutRequest<T>("POST", url, content ?? new ByteArrayContent(new byte[0]), contentType, loggingContent);
        }

        private static Task<VineBaseServerResponse<T>> IssuePostRequest<T>(string url, HttpContent content, bool requiresSession)
        {
            // Forwards only url and content, so contentType and loggingContent fall back to their
            // null defaults.
            return IssuePostRequest<T>(url, content);
        }

        private static Task<VineBaseServerResponse<T>> IssuePutRequest<T>(string url, HttpContent content, string contentType = null, HttpContent loggingContent = null)
        {
            return IssuePostOrPutRequest<T>("PUT", url, content, contentType, loggingContent);
        }

        /// <summary>
        /// A DELETE with a body goes the POST/PUT way; without one it is the retried Delete.
        /// </summary>
        private static Task<VineBaseServerResponse<T>> IssueDeleteRequest<T>(string url, HttpContent content, bool requiresSession = true)
        {
            // For a DELETE with a body, the content type and logging content are both passed as
            // null.
            return content == null ? Delete<T>(url) : IssuePostOrPutRequest<T>("DELETE", url, content, null, null);
        }

        private static Task<VineBaseServerResponse<T>> IssueJSONDeleteRequest<T>(string url)
        {
            // Always goes straight to Delete with the path as given, sending no body.
            return Delete<T>(url);
        }

        /// <summary>
        /// GETs an API path (see ApiUrl); the parameters that the path does not take go into the
        /// query.
        /// </summary>
        private static Task<VineBaseServerResponse<T>> GetFromVineServer<T>(string url, object parameters)
        {
            // Reflection over the parameter object's public properties keeps only those whose
            // {Name} placeholder is absent from the path. For example, /users/{userId}/likes with
            // new { userId = "7", page = 2 } leaves page=2 for the query, while ApiUrl fills in
            // userId. Values are formatted with the invariant culture and escaped.
            var query = parameters.GetType().GetProperties().Where(p => !url.Contains("{" + p.Name + "}"))
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(parameters), CultureInfo.InvariantCulture)));
            // The "?" and joined pairs are appended only when at least one property remains,
            // giving e.g. BASE_URL + /users/7/likes?page=2. The flags sent are false and true, the
            // positions IssueTimelineRequest fills with true and its refresh flag.
            return IssueGetRequest<T>(new Uri(ApiUrl(url, parameters) + (query.Any() ? "?" + String.Join("&", query) : "")), false, true);
        }

        private static Task<VineBaseServerResponse<T>> VineApiPostRequestSendsAndReceivesJson<T>(string url, object body)
        {
            // The same object both fills the path placeholders and is serialized whole as the
            // UTF-8 JSON body, so any property used in the path also appears in the body.
            return IssuePostRequest<T>(ApiUrl(url, body), new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Each {name} of an API path takes the parameter of that name; one without a parameter is
        /// dropped with its slash.
        /// </summary>
        private static string ApiUrl(string path, object parameters)
        {
            // Each property replaces every occurrence of its placeholder. A null property value
            // converts to an empty string, leaving an empty path segment.
            foreach (var property in parameters.GetType().GetProperties())
                path = path.Replace("{" + property.Name + "}", Uri.EscapeDataString(Convert.ToString(property.GetValue(parameters), CultureInfo.InvariantCulture)));
            // Any placeholder still unfilled is removed together with a leading slash if present.
            // For example, /posts/{postId}/comments/{commentId} with only postId = 5 becomes
            // /posts/5/comments before BASE_URL is prefixed.
            return BASE_URL + Regex.Replace(path, @"/?\{\w+\}", "");
        }

        public static async Task<VineBaseServerResponse<VineResponseData>> ReportVine(string postId)
        {
            return await IssuePostRequest<VineResponseData>("/posts/report/" + postId, null, "", null);
        }

        public static async Task<VineBaseServerResponse<ObservableCollection<VineUser>>> GetTwitterFriends()
        {
            // This URI is absolute and on another host, unlike the relative paths above, and is
            // sent with both flags false.
            return await IssueGetRequest<ObservableCollection<VineUser>>(new Uri(@"https://api.twitter.com/1.1/friends/ids.json", UriKind.Absolute), false, false);
        }

        public static async Task<VineBaseServerResponse<VineTimelineData>> GetUserLikes(string userId, int pageNumber, bool forceRefresh = false)
        {
            // The timeline readers below differ only in the URL they build, and each hands it to
            // IssueTimelineRequest with the caller's refresh flag.
            String url = "https://api.vineapp.com/timelines/users/" + userId + "/likes?page=" + pageNumber;
            return await IssueTimelineRequest<VineTimelineData>(new Uri(url, UriKind.Absolute), forceRefresh);
        }

        public static Task<VineBaseServerResponse<T>> IssueTimelineRequest<T>(Uri url, bool refresh)
        {
            // Passing true as the second argument is what separates timeline reads from the plain
            // gets that pass false.
            return IssueGetRequest<T>(url, true, refresh);
        }

        public static async Task<VineBaseServerResponse<T>> GetUserTimeline<T>(string userId, int pageNumber, bool forceRefresh = false)
        {
            String url = "https://api.vineapp.com/timelines/users/" + userId + "?page=" + pageNumber;
            return await IssueTimelineRequest<T>(new Uri(url, UriKind.Absolute), forceRefresh);
        }

        public static async Task<VineBaseServerResponse<T>> GetUserTimeline<T>(string userId, int pageNumber, int maxsize, bool forceRefresh = false)
        {
            // A maxsize of zero adds no size parameter. Any other value, e.g. page 2 with size 20,
            // yields ?page=2&size=20.
            if (maxsize == 0)
            {
                return await GetUserTimeline<T>(userId, pageNumber, forceRefresh);
            }
            else
            {
                String url = "https://api.vineapp.com/timelines/users/" + userId + "?page=" + pageNumber + "&size=" + maxsize;
                return await IssueTimelineRequest<T>(new Uri(url, UriKind.Absolute), forceRefresh);
            }
        }

        public static async Task<VineBaseServerResponse<T>> GetChannelTimeline<T>(string channel, bool doPopular, int pageNumber, bool forceRefresh = false)
        {
            // doPopular selects the popular segment, otherwise latest.
            String url = "https://api.vineapp.com/timelines/channels/" + channel + "/" + (doPopular ? "popular" : "latest") + "?page=" + pageNumber;
            return await IssueTimelineRequest<T>(new Uri(url, UriKind.Absolute), forceRefresh);
        }

        public static async Task<VineBaseServerResponse<T>> GetTimelineForTag<T>(string tag, int pageNumber, bool forceRefresh = false)
        {
            String url = "https://api.vineapp.com/timelines/tags/" + tag + "?page=" + pageNumber;
            return await IssueTimelineRequest<T>(new Uri(url, UriKind.Absolute), forceRefresh);
        }

        public static async Task<VineBaseServerResponse<T>> GetGraph<T>(int maxSize, int pageNumber, bool forceRefresh = false)
        {
            String url = "https://api.vineapp.com/timelines/graph?page=" + pageNumber;
            //If this is the first call for the main timeline, we must also refresh the 0th page
            var doRefresh = forceRefresh || (pageNumber == 1 && MainTimelineUpdated);
            // MainTimelineUpdated is read but not cleared in this method, so every page-1 call
            // requests a refresh while the flag stays true.
            return await IssueTimelineRequest<T>(new Uri(url, UriKind.Absolute), doRefresh);
        }

        public static void ResetCachedGraph()
        {
            // Only sets the flag, and the next GetGraph call for page 1 picks it up.
            MainTimelineUpdated = true;
        }

        public static async Task<VineBaseServerResponse<VineTimelineData>> GetPopular(int pageNumber, bool forceRefresh = true)
        {
            String url = "https://api.vineapp.com/timelines/popular?page=" + pageNumber;

            // Popular and trending default forceRefresh to true, while the user, channel and tag
            // timelines default to false.
            return await IssueTimelineRequest<VineTimelineData>(new Uri(url, UriKind.Absolute), forceRefresh);
        }

        public static async Task<VineBaseServerResponse<VineTimelineData>> GetTrending(int pageNumber, bool forceRefresh = true)
        {
            String url = "https://api.vineapp.com/timelines/trending?page=" + pageNumber;

            return await IssueTimelineRequest<VineTimelineData>(new Uri(url, UriKind.Absolute), forceRefresh);
        }

        public static async Task<VineBaseServerResponse<VineAuthData>> UnblockUser(string myUserId, string blockedUserId)
        {
            // This and the two deletes below pass a relative path with no body, which always
            // reaches Delete.
            return await IssueJSONDeleteRequest<VineAuthData>("/users/" + myUserId + "/blocked/" + blockedUserId);
        }

        public static async Task<VineBaseServerResponse<VineAuthData>> DeletePost(string postId)
        {
            return await IssueJSONDeleteRequest<VineAuthData>("/posts/" + postId);
        }

        public static async Task<VineBaseServerResponse<VineAuthData>> DeleteComment(string postId, string CommentId)
        {
            return await IssueJSONDeleteRequest<VineAuthData>("/posts/" + postId + "/comments/" + CommentId);
        }

        public static async Task<VineBaseServerResponse<VineUserComments>> GetComments(string postId, int pageNumber, bool forceRefresh = true)
        {
            String url = "https://api.vineapp.com/posts/" + postId + "/comments?page=" + pageNumber;
            // Comments, likes and profiles call IssueGetRequest directly with the timeline flag
            // false.
            return await IssueGetRequest<VineUserComments>(new Uri(url, UriKind.Absolute), false,forceRefresh);
        }

        public static async Task<VineBaseServerResponse<VineTimelineLikes>> GetMyLikes(bool forceRefresh = false)
        {
            // Uses the "me" path segment in place of a user id and takes no page number.
            return await IssueTimelineRequest<VineTimelineLikes>(new Uri(@"https://api.vineapp.com/timelines/users/me/likes", UriKind.Absolute),forceRefresh);
        }

        public static async Task<VineBaseServerResponse<VineResponseData>> GetLikes(string postId, bool forceRefresh = false)
        {
            String url = @"https://api.vineapp.com/timelines/posts/" + postId + "/likes";
            return await IssueGetRequest<VineResponseData>(new Uri(url, UriKind.Absolute), false, forceRefresh);
        }

        public static async Task<VineBaseServerResponse<T>> GetProfile<T>(string userId, bool forceRefresh = false)
        {
            String url = @"https://api.vineapp.com/users/profiles/" + userId;
            // The result type is left to the caller through T.
            return await IssueGetRequest<T>(new Uri(url, UriKind.Absolute), false, forceRefresh);
        }
    }
}
