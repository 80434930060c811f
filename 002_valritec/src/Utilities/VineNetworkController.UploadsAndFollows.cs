/*
 * Static async calls that upload a video or thumbnail, publish a post, and manage follows and
 * follow requests. Each call builds a URL from BASE_URL plus path constants and hands it to the
 * shared IssuePostRequest, IssuePutRequest, Delete or UploadMedia helpers. The path-only overload
 * of Post expects both media URLs to exist already. The stream overload uploads the thumbnail
 * itself before posting. The follow-request calls use the signed-in user's id from
 * VineAuthData.UserId.
 */
using GalaSoft.MvvmLight;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using valritec.Models;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        public async static Task<string> UploadMedia(string videoFilename, CancellationToken? cancellationToken = null)
        {
            // The fixed name "1.3.4.mp4" is passed next to videoFilename, and the helper's string
            // result is returned unchanged.
            return await UploadMediaFromFile(UPLOAD_VIDEO_URL, VALUE_VIDEO_MP4, videoFilename, "1.3.4.mp4", cancellationToken);
        }

        public async static Task<string> UploadThumbnail(string thumbnailFilename, CancellationToken? cancellationToken = null)
        {
            // Same as UploadMedia, but sends to UPLOAD_THUMBS_URL as VALUE_IMG_JPEG with the fixed
            // name "1.3.4.mp4.jpg".
            return await UploadMediaFromFile(UPLOAD_THUMBS_URL, VALUE_IMG_JPEG, thumbnailFilename, "1.3.4.mp4.jpg", cancellationToken);
        }

        /// <summary>
        /// Returns null only when serialization yields null; otherwise it returns whatever
        /// IssuePostRequest returns.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineMediaResponse>> Post(string videoUrl, string thumbnailUrl, string description = "", int channelId = -1, bool postToTwitter = false, bool postToFacebook = false)
        {
            var createRequest = new VineUploadRequest();
            // Slashes go into the body escaped as "\/"; that is done after serializing, below.
            createRequest.VideoUrl = videoUrl;
            // thumbnailUrl must not be null, since ToString is called on it.
            createRequest.ThumbnailUrl = thumbnailUrl.ToString();
            // With the default channelId of -1, this field becomes the string "-1".
            createRequest.ChannelId = string.Format("{0}", channelId);
            createRequest.Description = description;

            // The share flags are set only when true; otherwise the request keeps its own
            // defaults.
            if (postToTwitter)
            {
                createRequest.PostToTwitter = postToTwitter;
            }

            if (postToFacebook)
            {
                createRequest.PostToFacebook = postToFacebook;
            }

            // Serialization runs on a pool thread through StartNew, and the result is awaited.
            var userPostData = await Task.Factory.StartNew(() => JsonConvert.SerializeObject(createRequest));

            if (userPostData != null)
            {
                // Json.NET leaves slashes as they are, so "a/b" serializes as "a/b" and becomes
                // "a\/b" here; a slash only stands inside a JSON string, so the body stays valid.
                userPostData = userPostData.Replace("/", @"\/");
                var encoding = new UTF8Encoding();
                // The body is raw bytes, so the JSON content type is passed explicitly.
                return await IssuePostRequest<VineMediaResponse>(BASE_URL + POST_URL, new ByteArrayContent(encoding.GetBytes(userPostData)), "application/json; charset=utf-8");
            }

            return null;
        }

        public async static Task<VineBaseServerResponse<VineMediaResponse>> Post(Stream thumbnail, string videoUrl, string description = "", int channelId = -1)
        {
            // A null description becomes "" so that the request is never built with null.
            if (description == null)
            {
                description = "";
            }

            // Returns null, and nothing is posted, if the thumbnail upload gives null or videoUrl
            // is null.
            var thumbnailUrl = await UploadMediaFromStream(UPLOAD_THUMBS_URL, "1.3.4.mp4.jpg", thumbnail, VALUE_IMG_JPEG, null);

            if (thumbnailUrl != null && videoUrl != null)
            {
                // The cache is reset before the post is sent, so it is cleared even if the post
                // then fails.
                ResetCachedGraph();

                var createRequest = new VineUploadRequest();
                createRequest.VideoUrl = videoUrl;
                createRequest.ThumbnailUrl = thumbnailUrl;
                createRequest.ChannelId = string.Format("{0}", channelId);
                createRequest.Description = description;

                var userPostData = await Task.Factory.StartNew(() => JsonConvert.SerializeObject(createRequest));

                if (userPostData != null)
                {
                    // The same slash escaping as in the other overload.
                    userPostData = userPostData.Replace("/", @"\/");
                    var encoding = new UTF8Encoding();
                    return await IssuePostRequest<VineMediaResponse>(BASE_URL + POST_URL, new ByteArrayContent(encoding.GetBytes(userPostData)), "application/json; charset=utf-8");
                }
            }

            return null;
        }

        public async static Task<VineBaseServerResponse<VineAuthData>> FollowUser(string userId)
        {
            var postList = new List<KeyValuePair<string, string>>();
            // The body carries the signed-in user's id, while the target goes only in the path;
            // for example, userId "42" posts to BASE_URL+USERS_URL+"/42"+FOLLOWERS_URL.
            postList.Add(new KeyValuePair<string, string>(KEY_USERID, VineAuthData.UserId));
            var postData = new FormUrlEncodedContent(postList);

            return await IssuePostRequest<VineAuthData>(BASE_URL + USERS_URL + @"/" + userId + FOLLOWERS_URL, postData);
        }

        public async static Task<VineBaseServerResponse<VineAuthData>> UnfollowUser(string userId)
        {
            // Sends DELETE to the same path that FollowUser posts to.
            return await Delete<VineAuthData>(BASE_URL + USERS_URL + @"/" + userId + FOLLOWERS_URL);
        }

        public async static Task<VineBaseServerResponse<VineAuthData>> ApproveFollowRequest(string userId)
        {
            var postData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());

            // The flag is set before the PUT, so it stays true even if the request fails.
            ActivityTimelineUpdated = true;

            // The path names the current user as the owner and userId as the request being
            // approved.
            return await IssuePutRequest<VineAuthData>(BASE_URL + USERS_URL + @"/" + VineAuthData.UserId + FOLLOWER_REQUESTS_URL + @"/" + userId, postData);
        }

        public async static Task<VineBaseServerResponse<VineAuthData>> DeclineFollowRequest(string userId)
        {
            // Sends DELETE to the same path that ApproveFollowRequest sends its PUT to.
            return await Delete<VineAuthData>(BASE_URL + USERS_URL + @"/" + VineAuthData.UserId + FOLLOWER_REQUESTS_URL + @"/" + userId);
        }
    }
}
