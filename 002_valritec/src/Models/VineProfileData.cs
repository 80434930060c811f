/*
 * Holds a user profile read from JSON and adds formatted follower and following counts for
 * display. Relationship and account flags such as following, blocking and private arrive as
 * nullable integers, while like and post counts are plain ints that default to 0 when absent.
 * Avatar links ending in default.png are swapped for a bundled local image.
 */
using System;
using valritec.Utilities;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineProfileData
    {
        /// <summary>
        /// Backing field for AvatarUrl, holding either the server link or the local placeholder
        /// path.
        /// </summary>
        private string _avatarUrl;

        [JsonProperty("followerCount")]
        public int? FollowerCount
        {
            get;
            set;
        }

        public string FollowerCountDisplay
        {
            // The int? converts to long? and keeps null, so a missing count passes null to
            // FormatNumberForDisplay.
            get { return StringUtilities.FormatNumberForDisplay((long?)FollowerCount); }
        }

        [JsonProperty("followingCount")]
        public int? FollowingCount
        {
            get;
            set;
        }

        public string FollowingCountDisplay
        {
            get { return StringUtilities.FormatNumberForDisplay((long?)FollowingCount); }
        }

        [JsonProperty("followRequested")]
        public int? FollowRequested
        {
            get;
            set;
        }

        [JsonProperty("followApprovalPending")]
        public int? FollowApprovalPending
        {
            get;
            set;
        }

        [JsonProperty("following")]
        public int? Following
        {
            get;
            set;
        }

        [JsonProperty("blocking")]
        public int? Blocking
        {
            get;
            set;
        }

        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get
            {
                return this._avatarUrl;
            }
            set
            {
                // Example: a link ending in "avatar_default.png" also ends in "default.png" and is
                // replaced by the local asset path; null is stored as is.
                if (value != null && value.EndsWith("default.png"))
                {
                    this._avatarUrl = "\\Assets\\Graphic Images\\avatar_default.png";
                    return;
                }
                this._avatarUrl = value;
            }
        }

        /// <summary>
        /// Not nullable: an explicit JSON null here makes Newtonsoft.Json throw during
        /// deserialization, while a missing field leaves 0.
        /// </summary>
        [JsonProperty("userId")]
        public long UserId
        {
            get;
            set;
        }

        [JsonProperty("username")]
        public string Username
        {
            get;
            set;
        }

        [JsonProperty("email")]
        public string Email
        {
            get;
            set;
        }

        [JsonProperty("phoneNumber")]
        public string Phone
        {
            get;
            set;
        }

        [JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

        [JsonProperty("location")]
        public string Location
        {
            get;
            set;
        }

        [JsonProperty("verified")]
        public int? Verified
        {
            get;
            set;
        }

        [JsonProperty("explicitContent")]
        public int? ExplicitContent
        {
            get;
            set;
        }

        [JsonProperty("private")]
        public int? Private
        {
            get;
            set;
        }

        /// <summary>
        /// Same rule as UserId: absent gives 0, an explicit null fails deserialization.
        /// </summary>
        [JsonProperty("likeCount")]
        public int LikeCount
        {
            get;
            set;
        }

        [JsonProperty("postCount")]
        public int PostCount
        {
            get;
            set;
        }

        /// <summary>
        /// Absent fields read as false.
        /// </summary>
        [JsonProperty("twitterConnected")]
        public bool TwitterConnected
        {
            get;
            set;
        }

        [JsonProperty("facebookConnected")]
        public bool FacebookConnected
        {
            get;
            set;
        }
    }
}
