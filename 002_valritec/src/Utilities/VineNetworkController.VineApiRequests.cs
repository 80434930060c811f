using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using valritec.Models;

using System.Linq;
using System.Threading;
using Microsoft.Phone.UserData;
using valritec;
using System.IO;
using Windows.Storage;
using System.IO.IsolatedStorage;

namespace valritec.Utilities
{
    // The VineNetworkController contains static class methods for interacting
    // with the Vine API.
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        // ================= ACCOUNT STUFF =================

        // Call the API to get the current account user's profile.
        // Users are required to login and must have a valid authToken for
        // this method to function correctly. If the current profile already 
        // exists, we'll return that without re-fetching it.
        // Optionally you can specify forceRefresh to be *true* to *ALWAYS* get
        // a fresh copy of the user's profile info.
        public static async Task<VineBaseServerResponse<VineProfileData>> GetMyProfile(bool forceRefresh = false)
        {
            // A cached profile answers without a network call and is reported as a success; only
            // forceRefresh set to true bypasses it.
            if (VineImplicitCache.profileData != null && forceRefresh == false)
                return new VineBaseServerResponse<VineProfileData> { Success = true, Data = VineImplicitCache.profileData };

            var parameters = new
            {
                userId = VineImplicitCache.userId
            };

            var templatedUrl = String.Format(VineApi.PROFILE_DETAILS, VineImplicitCache.userId);
            var dataResponse = await GetFromVineServer<VineProfileData>(templatedUrl, parameters);
            // Only a successful fetch replaces the cache, so a failed refresh leaves the earlier
            // profile in place while still returning the failed response to the caller.
            if (dataResponse.Success == true)
                VineImplicitCache.profileData = dataResponse.Data;

            return dataResponse;
        }

        // Gets the users who liked a given post
        public static async Task<VineBaseServerResponse<VineUserListData>> GetPostLikers(string postId, int pageNumber, bool forceRefresh = true)
        {
            // Likers are requested ten per page; pageNumber selects which page.
            string url = VineApi.LIKERS;
            var parameters = new
            {
                id = postId,
                page = pageNumber,
                size = 10
            };

            var likersResponse = await VineNetworkController.GetFromVineServer<VineUserListData>(url, parameters);
            return likersResponse;
        }

        // Gets the users who reviner'ed (retweet/repost) a given post
        public static async Task<VineBaseServerResponse<VineUserListData>> GetPostReviners(string postId, int pageNumber, bool forceRefresh = true)
        {
            // Reviners use the same paging as likers: ten per page.
            string url = VineApi.REVINERS;
            var parameters = new
            {
                id = postId,
                page = pageNumber,
                size = 10
            };

            var revinersResponse = await VineNetworkController.GetFromVineServer<VineUserListData>(url, parameters);
            return revinersResponse;
        }

        // Get the users that follow a given userId
        public static async Task<VineBaseServerResponse<VineUserListData>> GetFollowers(string userId, int pageNumber, bool forceRefresh = true)
        {
            // Followers are requested twenty per page, twice the size used for likers and
            // reviners.
            string url = VineApi.FOLLOWERS;
            var parameters = new
            {
                userId = userId,
                page = pageNumber,
                size = 20
            };

            var followerResponse = await VineNetworkController.GetFromVineServer<VineUserListData>(url, parameters);
            return followerResponse;
        }

        // Gets the users that userId follows
        public static async Task<VineBaseServerResponse<VineUserListData>> GetFollowing(string userId, int pageNumber, bool forceRefresh = true)
        {
            // Following lists use the same twenty-per-page size as followers.
            string url = VineApi.USER_FOLLOWING;
            var parameters = new
            {
                userId = userId,
                page = pageNumber,
                size = 20
            };

            var followingResponse = await VineNetworkController.GetFromVineServer<VineUserListData>(url, parameters);
            return followingResponse;
        }

        // Search Vine People
        public static async Task<VineBaseServerResponse<VineUserSearchResultList>> GetPeopleSearch(string searchTerm)
        {
            string url = VineApi.SEARCH_PEOPLE;
            // The current user's id is sent with the query alongside the search term.
            var parameters = new
            {
                query = searchTerm,
                userId = VineImplicitCache.userId
            };

            var peopleResponse = await GetFromVineServer<VineUserSearchResultList>(url, parameters);
            return peopleResponse;
        }

        // Get all of the posts with a given tag
        public static async Task<VineBaseServerResponse<VineAuthData>> GetTag(string tag, bool forceRefresh = false)
        {
            var parameters = new
            {
                userId = VineImplicitCache.userId
            };

            // The tag goes into the URL path, and the current user's id goes into the parameters.
            var templatedUrl = String.Format(VineApi.TAG, tag);
            var tagResponse = await VineNetworkController.GetFromVineServer<VineAuthData>(templatedUrl, parameters);
            return tagResponse;
        }

        // Gets the number of notifications this user has
        public static async Task<VineBaseServerResponse<VineAuthData>> GetNoticationsCount(string userId)
        {
            var parameters = new
            {
                userId = userId,
                showLocal = "true"
            };

            // The user id is sent twice: once in the URL path and once as a parameter. showLocal
            // is passed here as the string "true".
            var templatedUrl = String.Format(VineApi.NOTIFICATION_COUNT, userId);
            var notificationsResponse = await VineNetworkController.GetFromVineServer<VineAuthData>(templatedUrl, parameters);
            return notificationsResponse;
        }

        // Gets the notifications this particular user has
        public static async Task<VineBaseServerResponse<VineAuthData>> GetNotications(string userId)
        {
            var parameters = new
            {
                showLocal = true
            };

            // Here showLocal is passed as a boolean, and the user id appears only in the URL path.
            var templatedUrl = String.Format(VineApi.NOTIFICATIONS, userId);
            var notificationsResponse = await VineNetworkController.GetFromVineServer<VineAuthData>(templatedUrl, parameters);
            return notificationsResponse;
        } 

        // Gets the list of pending (needs approval) follow requests for a given user
        public static async Task<VineBaseServerResponse<VineActivityData>> GetFollowRequests(string userId)
        {
            // masked and showUrlEntities are sent as booleans with the user id.
            var parameters = new
            {
                userId = userId,
                masked = true,
                showUrlEntities = true
            };

            var response = await VineNetworkController.GetFromVineServer<VineActivityData>(VineApi.FOLLOW_REQUESTS, parameters);
            return response;
        }

        // get a single vine post
        public static async Task<VineBaseServerResponse<VineTimelineData>> GetPost(string postId, bool forceRefresh = false)
        {
            // showUrlEntities is always requested with a single post.
            var parameters = new
            {
                userId = VineImplicitCache.userId,
                showUrlEntities = true
            };

            var templatedUrl = String.Format(VineApi.POST, postId);
            var postResponse = await GetFromVineServer<VineTimelineData>(templatedUrl, parameters);
            return postResponse;
        }

        // gets the channel list
        public static async Task<VineBaseServerResponse<VineChannelData>> GetChannelList(bool forceRefresh = false)
        {
            var parameters = new
            {
                userId = VineImplicitCache.userId
            };

            var channelResponse = await GetFromVineServer<VineChannelData>(VineApi.CHANNEL_LIST, parameters);
            return channelResponse;
        }

        // Sends vine an email reminder
        public static async Task<VineBaseServerResponse<VineAuthData>> ForgotPassword(string emailAddress)
        {
            var parameters = new
            {
                email = emailAddress
            };

            // ForgotPassword and ResetPassword call the same FORGOT endpoint with the same email
            // field.
            var forgotResponse = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<VineAuthData>(VineApi.FORGOT, parameters);
            return forgotResponse;
        }

        // Gets the list of users this user has blocked
        public static async Task<VineBaseServerResponse<VineAuthData>> GetBlockedUsersForUserId(string userId, bool forceRefresh = false)
        {
            var parameters = new
            {
                userId = userId
            };

            var blockedUserResponse = await VineNetworkController.GetFromVineServer<VineAuthData>(VineApi.BLOCKED_USERS, parameters);
            return blockedUserResponse;
        }

        // Search Users by username
        public static async Task<VineBaseServerResponse<VineAuthData>> SearchUsersByUsername(string username)
        {
            var parameters = new
            {
                username = username
            };

            var usernameSearchResult = await VineNetworkController.GetFromVineServer<VineAuthData>(VineApi.SEARCH_USERNAME, parameters);
            return usernameSearchResult;
        }

        // Search Tags
        public static async Task<VineBaseServerResponse<VineUserTags>> SearchTags(string tag)
        {
            var parameters = new
            {
                query = tag
            };

            var tagSearchResult = await VineNetworkController.GetFromVineServer<VineUserTags>(VineApi.SEARCH_TAGS, parameters);
            return tagSearchResult;

        }

        // Reset the password
        public static async Task<VineBaseServerResponse<VineAuthData>> ResetPassword(string email)
        {
            var parameters = new
            {
                email = email
            };

            // This sends the same request as ForgotPassword.
            var resetResult = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<VineAuthData>(VineApi.FORGOT, parameters);
            return resetResult;
        }

        // Post a comment on a post
        public static async Task<VineBaseServerResponse<VineUserComments>> PostComment(string comment, string postId)
        {
            // Note - as part of this operation we're also going to see of the
            // text has any blocked content in it and scrub that if found.
            if (ProfanityUtilities.IsBadWord(comment) == true)
                comment = ProfanityUtilities.FilterBadWords(comment);

            // The post id is sent in the pendingPostId field, after any filtering of the comment
            // text above.
            var parameters = new
            {
                pendingPostId = postId,
                comment = comment
            };

            var addCommentResult = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<VineUserComments>(VineApi.ADD_COMMENT, parameters);
            return addCommentResult;

        }

        // Gets the user's contacts for friend searching
        private static List<VineContactRecord> ConvertContactsForVine(IEnumerable<Contact> contacts)
        {
            var contactList = new List<VineContactRecord>();
            foreach(var contact in contacts)
            {
                // A contact with phone numbers yields one record per number, for example two
                // numbers give two records with the same name. A contact with a name but no
                // numbers yields one name-only record. A contact without a display name is left
                // out entirely.
                if (contact.PhoneNumbers != null && contact.PhoneNumbers.Count() > 0 && contact.DisplayName != null)
                {
                    foreach (var number in contact.PhoneNumbers)
                        contactList.Add(new VineContactRecord { name = contact.DisplayName, phoneNumber = number.PhoneNumber });
                }
                else if (contact.DisplayName != null)
                {
                    contactList.Add(new VineContactRecord { name = contact.DisplayName });
                }
            }

            return contactList;
        }

        // Takes a list of Contacts and serializes them to a JSON string.
        private static string GetContactsAsJsonString(IEnumerable<Contact> contacts)
        {
            var contactList = ConvertContactsForVine(contacts);
            string jsonContacts = JsonConvert.SerializeObject(contactList);

            return jsonContacts;
        }

        // Get all of the current user's contacts and return them in a way that
        // Vine API understands.
        private static Task<string> GetUserContactsAsJson()
        {
            Contacts contacts = new Contacts();
            
            var tcs = new TaskCompletionSource<string>();
            contacts.SearchCompleted += (object sender, ContactsSearchEventArgs e) => 
            { 
                // TrySetResult is used so that a second SearchCompleted event does not throw on a
                // task that is already completed.
                tcs.TrySetResult(GetContactsAsJsonString(e.Results)); 
            };

            // The handler is attached before the search starts, so a completion raised right away
            // is not missed. An empty search string with the DisplayName filter asks for every
            // contact on the phone.
            contacts.SearchAsync(String.Empty, FilterKind.DisplayName, null);
            return tcs.Task;
        }

        // Returns the email contacts from vine
        public static async Task<VineBaseServerResponse<ObservableCollection<VineUser>>> GetUserContacts()
        {
            // The segment is appended with no separator, so CONTACT_LOOKUP has to end where
            // "email/list" can follow directly.
            var requestUrl = String.Format("{0}{1}", VineApi.CONTACT_LOOKUP, "email/list");
            // The contacts field carries the contact list as a JSON string, not as a nested
            // object. The request body therefore holds serialized JSON inside serialized JSON.
            var contactsJson = new VineContactsForVine { contacts = await GetUserContactsAsJson() };

            var response = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<ObservableCollection<VineUser>>(requestUrl, contactsJson);
            return response;
        }

        // update user profile
        public static async Task<VineBaseServerResponse<VineAuthData>> UpdateProfile(
            string name, string description, string location, string email, string phoneNumber, string avatarUrl, bool isPrivate, bool hasExplicitContent)
        {
            // The avatar URL argument is not part of this request; avatars are changed through
            // UpdateAvatar.
            var requestUrl = VineApi.USER_PROFILE;
            var postData = new
            {
                username = name,
                description = description,
                location = location,
                email = email,
                phoneNumber = phoneNumber,
                isPrivate = isPrivate.ToString().ToLower(),
                explicitContent = hasExplicitContent ? "1": "0"
            };


            var response = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<VineAuthData>(requestUrl, postData);
            return response;
        }

        // Updates the Facebook Credentials for this user
        public static async Task<VineBaseServerResponse<object>> UpdateFacebookCredentials(string facebookId, string facebookOauthToken)
        {
            // Facebook and Twitter credentials share one endpoint and differ only in the fields
            // sent.
            var requestUrl = VineApi.UPDATE_CREDENTIALS;
            var postData = new
            {
                facebookId = facebookId,
                facebookAccessToken = facebookOauthToken
            };

            var response = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<object>(requestUrl, postData);
            return response;
        }

        // Update Twitter Credentials for this user
        public static async Task<VineBaseServerResponse<object>> UpdateTwitterCredentials(string twitterId, string twitterOauthToken, string twitterOauthSecret)
        {
            // The token and the secret are both sent as they are, next to the Twitter id.
            var requestUrl = VineApi.UPDATE_CREDENTIALS;
            var postData = new
            {
                twitterId = twitterId,
                twitterAccessToken = twitterOauthToken,
                twitterAccessSecret = twitterOauthSecret
            };

            var response = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<object>(requestUrl, postData);
            return response;
        }

        // Uploads an avatar for this user from the previously captured image.
        public static async Task<VineBaseServerResponse<VineMediaResponse>> UpdateAvatar(System.IO.Stream result)
        {
            // The upload has to finish first, because the URL it returns is what the avatar
            // request sends. A failed upload sends nothing and gives null.
            string avatarUrl = await VineNetworkControllerBase.UploadMediaFromStream("avatars", "avatar.jpg", result);
            if (avatarUrl == null)
                return null;

            // The avatar endpoint is templated with the cached current user id, not with an id
            // passed by the caller.
            string requestUrl = String.Format(VineApi.POST_AVATAR, VineImplicitCache.userId);
            var postData = new VineMediaResponse { AvatarUrl = avatarUrl };

            var response = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<VineMediaResponse>(requestUrl, postData);
            return response;
        }

        // Uploads the video submitted by the user _for_ VINE processing.
        public static async Task<string> UploadVideo(string videoFilename, System.Threading.CancellationToken? cancellationToken = null)
        {
            // Only the extension of the local file is kept. For example, "clip.mp4" is uploaded as
            // "upload.mp4", and a name with no extension is uploaded as "upload".
            string fileName = String.Format("upload{0}", Path.GetExtension(videoFilename));
            return await VineNetworkController.UploadMediaFromFile(UPLOAD_VIDEO_URL, "application/octet-stream", videoFilename, fileName, cancellationToken);
        }


        // Once we've uploaded a video and a set of thumbnails we'll need to
        // submit the resulting data to Vine so that they can create the post.
        public static async Task<VineBaseServerResponse<VineMediaResponse>> SubmitVine(
            string videoUrl,
            string thumbnailUrl,
            string description,
            int channelId,
            bool postToTwitter,
            bool postToFacebook)
        {
            // The same POST constant that is templated with an id for reading a single post is
            // used here, without an id, for creating one.
            var requestUrl = VineApi.POST;
            // videoPartUrl is sent as an explicit null and entities as an empty array, so both
            // fields are always present in the body.
            var postData = new
            {
                videoUrl = videoUrl,
                thumbnailUrl = thumbnailUrl,
                videoPartUrl = (string)null,
                description = description,
                channelId = channelId,
                entities = new object[0],
                shareToTwitter = postToTwitter,
                shareToFacebook = postToFacebook
            };

            // The sharing flags are sent as booleans, unlike the string flags used when updating
            // the profile.
            var response = await VineNetworkController.VineApiPostRequestSendsAndReceivesJson<VineMediaResponse>(requestUrl, postData);
            return response;
        }

        // Given a thumbnail from the camera (as a stream) we'll upload
        // the thumbnail and then submit that to the Vine server.
        public static async Task<VineBaseServerResponse<VineMediaResponse>> UploadThumbnailAndSubmit(
            System.IO.Stream thumbnail, string videoUrl, string description, int channelId)
        {
            // Upload the file so that Vine will have it's URL...
            string fileUrl = await VineNetworkControllerBase.UploadMediaFromStream("thumbnails", "thumbnail.jpg", thumbnail);

            // Submit to Vine w/ that thumbnail
            var result = await VineNetworkController.SubmitVine(videoUrl, fileUrl, description, channelId, false, false);
            // The thumbnail path always submits with Twitter and Facebook sharing turned off.
            return result;      // pass the result of submittal back to the user.
        }

        // Upload the media from a file.
        private static Task<string> UploadMediaFromFile(string urlSegment, string contentType, string origFilename, string uploadFilename, System.Threading.CancellationToken? cancellationToken = null)
        {
            // Files are read from the application's isolated storage, so origFilename must be a
            // path inside that store.
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // get the original file, since we can't directly stream from
                // the photochooser manager...
                Stream sourceFile = myIsolatedStorage.OpenFile(origFilename, FileMode.Open, FileAccess.Read);
                // The opened stream is handed to the upload and is not disposed in this method.
                return VineNetworkControllerBase.UploadMediaFromStream(urlSegment, uploadFilename, sourceFile, contentType, cancellationToken);
            }
        }
    }
}
