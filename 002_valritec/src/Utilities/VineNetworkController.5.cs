using System;
using System.Collections.Generic;
using valritec.Models;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using jallevo;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        #region Normal requests
        /// <summary>
        /// Files a complaint about a post
        /// </summary>
        public static async Task<VineBaseServerResponse<VineResponseData>> PostComplaint(string postId)
        {
            // No data for this one
            FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<String, String>>());

            // The complaint is sent as a POST with an empty form body, since the post id in the
            // path is all the server receives.
            VineBaseServerResponse<VineResponseData> response = await IssuePostRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + COMPLAINTS_URL, content, null, null);

            return response;
        }

        /// <summary>
        /// Get recommendations to follow based on Twitter
        /// </summary>
        public static async Task<VineBaseServerResponse<ObservableCollection<VineUser>>> PutFollowTwitterRecommendations()
        {

            FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<String, String>>());

            // The current user's id comes from VineAuthData, so this call only makes sense after
            // sign-in has set it.
            VineBaseServerResponse<ObservableCollection<VineUser>> response = await IssuePutRequest<ObservableCollection<VineUser>>(BASE_URL + USERS_URL + "/" + VineAuthData.UserId + FOLLOWING_URL + SUGGESTED_URL + TWITTER_URL, content, null, null);

            return response;
        }
        #endregion

        #region Timeline requests
        /// <summary>
        /// Likes on a user's profile
        /// </summary>
        public static async Task<VineBaseServerResponse<VineTimelineData>> GetUserLikes(string userId, int pageNumber, bool forceRefresh = false)
        {

            if (String.IsNullOrEmpty(userId))
            {
                // An empty or null id yields null rather than a response object, so callers must
                // check for null as well as for server errors.
                return null;
            }

            // The likes feed goes through the user-timeline route with LIKES_URL appended to the
            // id, so it shares that route's paging and page size.
            return await GetUserTimeline<VineTimelineData>(userId + LIKES_URL, pageNumber, forceRefresh);
        }

        /// <summary>
        /// Post series on a user's profile
        /// </summary>
        public static async Task<VineBaseServerResponse<T>> GetUserTimeline<T>(string userId, int pageNumber, bool forceRefresh = false)
        {
            // Page size is fixed at VineConstants.GLOBAL_SIZE; use the overload taking maxsize
            // when a caller needs a different count.
            VineBaseServerResponse<T> res = await IssueTimelineRequest<T>(new Uri(BASE_URL + USER_TIMELINE_URL + userId + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString()), forceRefresh);

            return res;
        }

        /// <summary>
        /// Post series on a user's profile
        /// </summary>
        public static async Task<VineBaseServerResponse<T>> GetUserTimeline<T>(string userId, int pageNumber, int maxsize, bool forceRefresh = false)
        {
            // Same route as the other overload, but the caller picks the page size, e.g. page 2
            // with maxsize 10 sends page=2&size=10 via PARAM_PAGE and PARAM_SIZE.
            VineBaseServerResponse<T> res = await IssueTimelineRequest<T>(new Uri(BASE_URL + USER_TIMELINE_URL + userId + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + maxsize.ToString()), forceRefresh);

            return res;
        }

        /// <summary>
        /// Gets a channel's timeline data
        /// </summary>
        public static async Task<VineBaseServerResponse<T>> GetChannelTimeline<T>(string channel, bool doPopular, int pageNumber, bool forceRefresh = false)
        {
            VineBaseServerResponse<T> res;

            // True asks for the channel's "/popular" list and false for "/recent"; both use the
            // same paging parameters.
            if (doPopular)
            {
                res = await IssueTimelineRequest<T>(new Uri(BASE_URL + CHANNELS_URL + channel + "/popular?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString()), forceRefresh);
            }
            else
            {
                res = await IssueTimelineRequest<T>(new Uri(BASE_URL + CHANNELS_URL + channel + "/recent?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString()), forceRefresh);
            }

            return res;
        }

        /// <summary>
        /// Posts under a hashtag
        /// </summary>
        public static async Task<VineBaseServerResponse<T>> GetTagsTimeline<T>(string tag, int pageNumber, bool forceRefresh = false)
        {
            // The tag is concatenated into the path without escaping, so it must already be
            // URL-safe.
            VineBaseServerResponse<T> res = await IssueTimelineRequest<T>(new Uri(BASE_URL + TAGS_URL + tag + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString()), forceRefresh);

            return res;
        }

        /// <summary>
        /// Timeline of the signed-in user's graph
        /// </summary>
        public static async Task<VineBaseServerResponse<T>> GetGraph<T>(int maxSize, int pageNumber, bool forceRefresh = false)
        {
            // Unlike the other timelines, the page size comes first in the parameter list, so
            // check argument order at call sites.
            VineBaseServerResponse<T> res = await IssueTimelineRequest<T>(new Uri(BASE_URL + GRAPH_URL + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + maxSize.ToString()), forceRefresh);

            return res;
        }


        /// <summary>
        /// Popular posts
        /// </summary>
        public static async Task<VineBaseServerResponse<VineTimelineData>> GetPopular(int pageNumber, bool forceRefresh = false)
        {
            // Popular posts always use the global page size and return VineTimelineData, not a
            // caller-chosen type.
            VineBaseServerResponse<VineTimelineData> res = await IssueTimelineRequest<VineTimelineData>(new Uri(BASE_URL + POPULAR_URL + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString()), forceRefresh);

            return res;
        }
        #endregion
    }
}
