using System;
using System.Linq;
using System.Threading.Tasks;
using valritec.Models;
using jallevo;

namespace valritec.Utilities
{
    /// <summary>
    /// Handles network requests for the Vine
    /// </summary>
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        #region Timeline

        /// <summary>
        /// Returns the page of trending posts from Vine
        /// </summary>
        /// <param name="pageNumber">The page number of trending posts to return. Starts at 0.</param>
        /// <param name="forceRefresh">Indicates whether to force tht request to the server. default = false</param>
        /// <returns>The timeline posts</returns>
        public static async Task<VineBaseServerResponse<VineTimelineData>> TrendingTimeline(int pageNumber, bool forceRefresh = false)
        {
            // Pages start at 0 and every page asks for the same global size, so page n covers
            // items n times that size onward.
            string trendingUrl = BASE_URL + TRENDING_URL + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString();
            var response = await IssueTimelineRequest<VineTimelineData>(new Uri(trendingUrl), forceRefresh);
            return response;
        }

        #endregion

        #region Likes

        /// <summary>
        /// Returns the users likes from the specified user
        /// </summary>
        /// <returns></returns>
        public static async Task<VineBaseServerResponse<VineTimelineLikes>> GetUserLikes(bool forceRefresh)
        {
            // The id comes from the stored auth data, so this returns only the signed-in user's
            // likes and needs a session first.
            var myLikesUrl = BASE_URL + USER_TIMELINE_URL + VineAuthData.UserId + LIKES_URL;

            // The second argument is false here and true only for the activity request; the other
            // feeds share that setting.
            var results = await IssueGetRequest<VineTimelineLikes>(new Uri(myLikesUrl), false, forceRefresh);
            return results;
        }

        /// <summary>
        /// Returns the users that like a post
        /// </summary>
        /// <returns></returns>
        public static async Task<VineBaseServerResponse<VineResponseData>> GetPostLikes(bool forceRefresh, string postId)
        {
            var myLikesUrl = BASE_URL + POSTS_URL + postId + LIKES_URL;

            var results = await IssueGetRequest<VineResponseData>(new Uri(myLikesUrl), false, forceRefresh);
            return results;
        }

        #endregion

        #region Comments

        /// <summary>
        /// Returns the comments for a specific post
        /// </summary>
        /// <param name="forceRefresh">Whether to force a refresh</param>
        /// <returns>The comments</returns>
        public static async Task<VineBaseServerResponse<VineUserComments>> GetUserComments(bool forceRefresh, string postId, int pageNumber = 0)
        {
            // Page 0 sends no paging query, so the first page uses the server default size; later
            // pages add page and size, e.g. page 2 appends "?page=2&size=" with the global size,
            // given those parameter names.
            var commentsUrl = BASE_URL + POSTS_URL + postId + COMMENTS_URL + (pageNumber > 0 ? "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString() : string.Empty);

            var results = await IssueGetRequest<VineUserComments>(new Uri(commentsUrl), false, forceRefresh);
            return results;
        }

        #endregion

        #region Activity

        /// <summary>
        /// Returns the activity for a specific user
        /// </summary>
        /// <param name="userId">The user id</param>
        /// <param name="forceRefresh">Whether to force a refresh</param>
        /// <returns>The activity</returns>
        public static async Task<VineBaseServerResponse<VineActivityData>> GetActivity(string userId, bool forceRefresh = false, int pageNumber = 1)
        {
            // Empty or whitespace ids are rejected as well as null, since they would build a
            // malformed notifications URL.
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentNullException("userId");
            }

            // A pending change from RemoveRePost sets this flag; the next activity fetch goes to
            // the server once and clears it, so only one request bypasses the cache per change.
            if (ActivityTimelineUpdated)
            {
                forceRefresh = true;
                ActivityTimelineUpdated = false;
            }

            var activityUrl = BASE_URL + USERS_URL + "/" + userId + NOTIFICATIONS_URL + (pageNumber > 1 ? "?" + PARAM_PAGE + "=" + pageNumber : "");
            var results = await IssueGetRequest<VineActivityData>(new Uri(activityUrl), true, forceRefresh);
            return results;
        }

        #endregion

        #region Authorization

        /// <summary>
        /// Logout of current session
        /// </summary>
        /// <returns>The result of the request</returns>
        public async static Task<VineBaseServerResponse<VineAuthData>> Logout()
        {
            // The cache is cleared before the delete request, so cached data from this session is
            // gone even when the logout call fails.
            ClearCache();
            var results = await Delete<VineAuthData>(BASE_URL + AUTH_EMAIL_URL);
            return results;
        }

        #endregion

        #region Block

        /// <summary>
        /// Block a user
        /// </summary>
        /// <param name="myUserId">The current users id</param>
        /// <param name="blockedUserId">The user id that is being blocked</param>
        public static async Task<VineBaseServerResponse<VineAuthData>> Block(string myUserId, string blockedUserId)
        {
            // Blocking is sent as a POST to the blocked-users path of the current user, with the
            // blocked id appended directly to that path.
            var result = await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + myUserId + BLOCKED_URL + blockedUserId, null);

            return result;
        }
        #endregion

        #region Likes & Reposts

        /// <summary>
        /// Removes a repost from a post
        /// </summary>
        /// <param name="postId">The post id that you want to remove repost for</param>
        /// <param name="repostId">The id of the current user's repost of that post</param>
        /// <returns>The result of the request</returns>
        public static async Task<VineBaseServerResponse<VineAuthData>> RemoveRePost(string postId, string repostId)
        {
            // Cached data is reset and the activity flag set before the delete is awaited, so even
            // if the request fails the next reads go to the server rather than showing the removed
            // repost.
            ResetCachedGraph();
            ActivityTimelineUpdated = true;
            var results = await Delete<VineAuthData>(BASE_URL + POSTS_URL + postId + REPOST_URL + "/" + repostId);
            return results;
        }

        #endregion

        #region Comments

        /// <summary>
        /// Removes a comment to a post
        /// </summary>
        /// <param name="postId">The post id of the post you want to remove the comment for</param>
        /// <param name="CommentId">The comment id</param>
        /// <returns>The result of the request</returns>
        public static async Task<VineBaseServerResponse<VineAuthData>> RemoveComment(string postId, string CommentId)
        {
            // The comment id is placed after a slash under the post's comments path.
            var result = await Delete<VineAuthData>(BASE_URL + POSTS_URL + postId + COMMENTS_URL + "/" + CommentId);

            return result;
        }

        #endregion
    }
}
