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

        #endregion
    }
}
