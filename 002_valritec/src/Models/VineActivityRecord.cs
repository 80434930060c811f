/*
 * Models one activity entry as read from JSON and builds, from its ids, the relative page URIs
 * that open the actor's profile or the post. A follow request is recognised only by its
 * notification type id.
 */
using System;
using jallevo;
using Newtonsoft.Json;

namespace valritec.Models
{
    /// <summary>
    /// One activity entry: who did what to which post; follow requests carry no post.
    /// </summary>
    public class VineActivityRecord : IVineAvatar, IVineThumbnail
    {
        [JsonProperty("notificationTypeId")]
        public int NotificationTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an entry without a user id keeps null, and UserProfileUrl then ends with an
        /// empty value after the key.
        /// </summary>
        [JsonProperty("userId")]
        public long? UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Not nullable, so an entry without a post id, such as a follow request, reads 0 and
        /// ViewPostUrl ends with 0.
        /// </summary>
        [JsonProperty("postId")]
        public long PostId
        {
            get;
            set;
        }

        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get;
            set;
        }

        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl
        {
            get;
            set;
        }

        [JsonProperty("created")]
        public DateTime Created
        {
            get;
            set;
        }

        [JsonProperty("body")]
        public string Body
        {
            get;
            set;
        }

        public bool IsFollowRequest
        {
            get { return NotificationTypeId == VineConstants.NotificationTypes.FOLLOW_REQUEST; }
        }

        public string UserProfileUrl
        {
            get { return VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + UserId; }
        }

        public string ViewPostUrl
        {
            get { return VineConstants.URL_VIEW_POST_PAGE + "?" + VineConstants.KEY_POST_ID + "=" + PostId; }
        }
    }
}
