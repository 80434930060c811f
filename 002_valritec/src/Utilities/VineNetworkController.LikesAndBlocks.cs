/*
 * Sends user, block, report, like and revine actions to the server as form-encoded POST requests
 * through IssuePostRequest, each URL built by joining constant fragments with ids.
 * AuthenticateUser sends credentials in the form body, while blocking, reporting and liking send
 * an empty body and carry their ids only in the URL path. LikePost and Revine are toggles: each
 * resets the cached graph, sends the opposite of the current state, and then returns the post as
 * read back from GetPost.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using valritec.Models;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using jallevo;
using Windows.Storage;
using System.Windows;
using System.Threading.Tasks;
namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        #region funcs
        public async static Task<VineBaseServerResponse<VineAuthData>> AuthenticateUser(
            string username,
            string twitterId,
            string twitterOauthToken,
            string twitterOauthSecret
            )
        {
            // Real body for the users endpoint; the authenticate field is always the literal
            // string "true".
            List<KeyValuePair<string, string>> postParameters = new List<KeyValuePair<string, string>>();
            postParameters.Add(new KeyValuePair<string, string>(KEY_USERNAME, username));
            postParameters.Add(new KeyValuePair<string, string>(KEY_TWITTERID, twitterId));
            postParameters.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHTOKEN, twitterOauthToken));
            postParameters.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHSECRET, twitterOauthSecret));
            postParameters.Add(new KeyValuePair<string, string>(KEY_AUTHENTICATE, "true"));
            FormUrlEncodedContent postContent = new FormUrlEncodedContent(postParameters);

            // Mirrors the real fields but puts "*REDACTED*" in place of the OAuth token and
            // secret, and goes to IssuePostRequest as the fourth argument beside the real content,
            // so any field added above should be added here too.
            List<KeyValuePair<string, string>> debugPostParameters = new List<KeyValuePair<string, string>>();
            debugPostParameters.Add(new KeyValuePair<string, string>(KEY_USERNAME, username));
            debugPostParameters.Add(new KeyValuePair<string, string>(KEY_TWITTERID, twitterId));
            debugPostParameters.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHTOKEN,"*REDACTED*"));
            debugPostParameters.Add(new KeyValuePair<string, string>(KEY_TWITTEROAUTHSECRET,"*REDACTED*"));
            debugPostParameters.Add(new KeyValuePair<string, string>(KEY_AUTHENTICATE, "true"));
            FormUrlEncodedContent debugPostContent = new FormUrlEncodedContent(debugPostParameters);
            return await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL, postContent, null, debugPostContent);
        }
        public async static Task<VineBaseServerResponse<VineAuthData>> BlockUser(string myUserId, string personToBlockUserId)
        {
            // The URL is joined as myUserId, then BLOCKED_URL, then personToBlockUserId, with no
            // separator added between the last two here.
            FormUrlEncodedContent postContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());
            return await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + myUserId + BLOCKED_URL + personToBlockUserId, postContent, null, null);
        }
        public async static Task<VineBaseServerResponse<VineAuthData>> ReportUser(string personToReportId)
        {
            // Only the reported user's id goes into the path, ahead of COMPLAINTS_URL.
            FormUrlEncodedContent postContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());
            return await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + "/" + personToReportId + COMPLAINTS_URL, postContent, null, null);
        }
        public async static Task<VineBaseServerResponse<VineTimelineData>> LikePost(string postId, bool currentlyLiked)
        {
            // The cached graph is reset before the toggle request is sent.
            ResetCachedGraph();
            // The flag gives the state before the call: true sends Unlike and false sends Like, so
            // each call flips the like.
            if (currentlyLiked)
            {
                await Unlike(postId);
            }
            else
            {
                await Like(postId);
            }
            // The toggle's own response is discarded, and the caller gets the post as read back by
            // GetPost(postId, true).
            return await GetPost(postId, true);
        }
        public async static Task<VineBaseServerResponse<VineTimelineData>> Revine(string postId, bool isRevined, string myRepostId)
        {
            ResetCachedGraph();
            if (isRevined)
            {
                // Undoing a revine needs both the original post id and the caller's repost id.
                await Unvine(postId, myRepostId);
            }
            else
            {
                // This call has one argument, so it binds to the single-argument Revine overload
                // rather than recursing into this method.
                await Revine(postId);
            }
            return await GetPost(postId, true);
        }

        public async static Task<VineBaseServerResponse<VineResponseData>> Like(string postId)
        {

            FormUrlEncodedContent postContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());
            // The post id sits between POSTS_URL and LIKES_URL.
            return await IssuePostRequest<VineResponseData>(BASE_URL + POSTS_URL + postId + LIKES_URL, postContent, null, null);
        }
        #endregion
    }
}
