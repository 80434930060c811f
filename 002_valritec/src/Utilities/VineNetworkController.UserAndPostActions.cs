/*
 * Adds user and post actions to the network controller. Each method builds a URL from the base and
 * path constants plus the given ids, then sends it through IssuePostRequest or Delete and returns
 * the typed server response. POSTs that carry nothing use an empty form. Repost and unrepost call
 * ResetCachedGraph before their request goes out.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using valritec.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Windows.Storage;
using Windows.Storage.Streams;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        /// <summary>
        /// POSTs an empty form to the user's explicit path and reads the reply as VineAuthData;
        /// UnExplicitUser sends a DELETE to the same URL.
        /// </summary>
        public async Task<VineBaseServerResponse<VineAuthData>> ExplicitlyWarnUser (string userId) {

            FormUrlEncodedContent theForm = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());

            // User URLs insert "/" between USERS_URL and the id, while the post URLs below append
            // postId straight after POSTS_URL.
            return await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + userId + EXPLICIT_URL, theForm);
        }

        public async Task<VineBaseServerResponse<VineAuthData>> UnExplicitUser (string userId) {

            return await Delete<VineAuthData>(BASE_URL + USERS_URL + "/" + userId + EXPLICIT_URL);
        }

        public async Task<VineBaseServerResponse<VineResponseData>> RepostPost (string postId) {

            FormUrlEncodedContent repostForm = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());

            // The reset runs before the request is sent, so it happens whether or not the repost
            // succeeds.
            ResetCachedGraph();

            return await IssuePostRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + REPOST_URL, repostForm);
        }

        public async Task<VineBaseServerResponse<VineResponseData>> UnrepostPost(string postId, string repostID)
        {
            ResetCachedGraph();

            // repostID names the repost entry to remove and is appended after REPOST_URL with its
            // own "/".
            return await Delete<VineResponseData>(BASE_URL + POSTS_URL + postId + REPOST_URL + "/" + repostID);
        }

        public async Task<VineBaseServerResponse<VineResponseData>> UnlikePost(string postId)
        {

            return await Delete<VineResponseData>(BASE_URL + POSTS_URL + postId + LIKES_URL);
        }

        public async Task<VineBaseServerResponse<object>> PostToTwitter (string postId, string message){

            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            // The message is added as given under KEY_MESSAGE, with no empty or whitespace check,
            // unlike the Facebook variant.
            values.Add(new KeyValuePair<string, string>(KEY_MESSAGE, message));

            FormUrlEncodedContent shareForm = new FormUrlEncodedContent(values);

            return await IssuePostRequest<object>(BASE_URL + POSTS_URL + postId + SHARE_URL + TWITTER_URL, shareForm);
        }

        public async Task<VineBaseServerResponse<object>> PostToFacebook(string postId, string message)
        {
            // There are three cases. Null or "" sends an empty StringContent body. Whitespace such
            // as "  " sends an empty form with no message key. Any other text is sent under
            // KEY_MESSAGE.
            if (!String.IsNullOrEmpty(message))
            {

                List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();

                // Only whitespace-only messages are filtered here, since null and "" already went
                // to the else branch.
                if (!String.IsNullOrWhiteSpace(message))
                {
                    values.Add(new KeyValuePair<string, string>(KEY_MESSAGE, message));
                }

                FormUrlEncodedContent shareForm = new FormUrlEncodedContent(values);

                return await IssuePostRequest<object>(BASE_URL + POSTS_URL + postId + SHARE_URL + FACEBOOK_URL, shareForm);
            }
            else
            {
                return await IssuePostRequest<object>(BASE_URL + POSTS_URL + postId + SHARE_URL + FACEBOOK_URL, new StringContent(""));
            }
        }

    }
}
