using System;
using System.Threading.Tasks;
using valritec.Models;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        #region Public Methods

        /// <summary>
        /// Retrieves the list of channels
        /// </summary>
        public async Task<VineBaseServerResponse<VineChannelData>> GetChannels(bool forceRefresh = false)
        {
            // Only this call passes true as the second argument. The last argument is the caller's
            // forceRefresh, defaulting to false.
            return await IssueGetRequest<VineChannelData>(new Uri(BASE_URL + CHANNEL_LIST_URL), true, forceRefresh);
        }

        /// <summary>
        /// Calls the API's forgot password endpoint, which triggers a password reset email
        /// to be sent to the specified email address.
        /// </summary>
        public async Task<VineBaseServerResponse<VineAuthData>> ForgotPassword(string emailAddress)
        {
            // The address is appended to the path unencoded, so callers must pass text that is
            // already valid in a URI. A null address leaves only the bare endpoint path.
            return await IssueGetRequest<VineAuthData>(new Uri(BASE_URL + FORGOT_PASSWORD_URL + emailAddress), false, true);
        }

        /// <summary>
        /// Calls the API's forgot password endpoint for the specified email address
        /// without forcing a refresh.
        /// </summary>
        public async Task<VineBaseServerResponse<VineAuthData>> RequestPasswordReset(string email)
        {
            // Same request as ForgotPassword except that the last argument is false instead of
            // true. Keep the two in step if the endpoint or result type changes.
            return await IssueGetRequest<VineAuthData>(new Uri(BASE_URL + FORGOT_PASSWORD_URL + email), false, false);
        }

        /// <summary>
        /// Loads a single post
        /// </summary>
        public async Task<VineBaseServerResponse<VineTimelineData>> GetPost(string postId, bool forceRefresh)
        {
            return await IssueGetRequest<VineTimelineData>(new Uri(BASE_URL + GET_SINGLE_POST + postId), false, forceRefresh);
        }

        /// <summary>
        /// Retrieves a list of notifications for a user
        /// </summary>
        public async Task<VineBaseServerResponse<VineAuthData>> GetNotifications(string userId)
        {
            // Unlike the USERS_URL calls below, no "/" is inserted here, so USER_TIMELINE_URL must
            // end with its own separator.
            return await IssueGetRequest<VineAuthData>(new Uri(BASE_URL + USER_TIMELINE_URL + userId + NOTIFICATIONS_URL), false, true);
        }

        /// <summary>
        /// Lookup a user's blocked list
        /// </summary>
        public async Task<VineBaseServerResponse<VineAuthData>> GetBlockedUsers(string userId, bool forceRefresh)
        {
            // USERS_URL is joined to the id with an explicit "/", so it must not end with one.
            // Otherwise the path gets a double slash.
            return await IssueGetRequest<VineAuthData>(new Uri(BASE_URL + USERS_URL + "/" + userId + BLOCKED_URL), false, forceRefresh);
        }

        /// <summary>
        /// Retrieves a list of follow requests
        /// </summary>
        public async Task<VineBaseServerResponse<VineActivityData>> GetFollowRequests(string userId)
        {
            return await IssueGetRequest<VineActivityData>(new Uri(BASE_URL + USERS_URL + "/" + userId + FOLLOW_REQUESTS_URL), false, true);
        }

        /// <summary>
        /// Performs a search on users
        /// </summary>
        public async Task<VineBaseServerResponse<VineAuthData>> SearchUsers(string username)
        {
            // The search text goes into the URI as-is and is never encoded here.
            return await IssueGetRequest<VineAuthData>(new Uri(BASE_URL + USER_SEARCH_URL + username), false, true);
        }

        /// <summary>
        /// Performs a search on tags
        /// </summary>
        public async Task<VineBaseServerResponse<VineUserTags>> SearchTags(string tag)
        {
            return await IssueGetRequest<VineUserTags>(new Uri(BASE_URL + TAGS_SEARCH_URL + tag), false, true);
        }
        #endregion
    }
}
