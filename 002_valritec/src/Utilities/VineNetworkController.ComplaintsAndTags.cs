/*
 * Builds request URLs for post complaints, Twitter-based follow suggestions and hashtag timelines
 * by joining base and path constants, then hands each to a shared request helper that returns a
 * typed server response. Each method is static and simply awaits that helper and returns its
 * result.
 */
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

            // The post id is inserted as given between the posts and complaints path constants,
            // and the empty form body is still sent as the request content.
            VineBaseServerResponse<VineResponseData> response = await IssuePostRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + COMPLAINTS_URL, content, null, null);

            return response;
        }

        /// <summary>
        /// Get recommendations to follow based on Twitter
        /// </summary>
        public static async Task<VineBaseServerResponse<ObservableCollection<VineUser>>> PutFollowTwitterRecommendations()
        {

            FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<String, String>>());

            // Reads the current user id from VineAuthData, so this depends on signed-in state; a
            // "/" is added explicitly before that id.
            VineBaseServerResponse<ObservableCollection<VineUser>> response = await IssuePutRequest<ObservableCollection<VineUser>>(BASE_URL + USERS_URL + "/" + VineAuthData.UserId + FOLLOWING_URL + SUGGESTED_URL + TWITTER_URL, content, null, null);

            return response;
        }
        #endregion

        #region Timeline requests

        /// <summary>
        /// Posts under a hashtag
        /// </summary>
        public static async Task<VineBaseServerResponse<T>> GetTagsTimeline<T>(string tag, int pageNumber, bool forceRefresh = false)
        {
            // The tag goes into the path as given; page size is always VineConstants.GLOBAL_SIZE,
            // so pageNumber 2 yields "?" + PARAM_PAGE + "=2&" + PARAM_SIZE + "=" + that size.
            VineBaseServerResponse<T> res = await IssueTimelineRequest<T>(new Uri(BASE_URL + TAGS_URL + tag + "?" + PARAM_PAGE + "=" + pageNumber.ToString() + "&" + PARAM_SIZE + "=" + VineConstants.GLOBAL_SIZE.ToString()), forceRefresh);

            return res;
        }


        #endregion
    }
}
