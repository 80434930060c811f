/*
 * Models one comment from JSON and derives what its view needs: a relative age, a profile link for
 * the commenter and whether the signed-in user wrote it. The age uses a time captured when the
 * object is constructed, and ownership compares against VineAuthData.UserId, which LoadAuthData
 * must have filled.
 */
using System;
using System.Collections.ObjectModel;
using valritec.Utilities;
using jallevo;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;

namespace valritec.Models
{
    public class VineTimelineComment : IVineAvatar, IVineRecordWithEntities
    {
        // For friendly date
        DateTime _now = DateTime.Now.ToUniversalTime();

        [JsonProperty("commentid")]
        public string CommentId
        {
            get;
            set;
        }

        [JsonProperty("comment")]
        public string Comment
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

        private string _avatarUrl;

        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get
            {
                return this._avatarUrl;
            }
            set
            {
                // Same substitution as VineProfileData: a link ending in default.png becomes the
                // local placeholder path.
                if (value != null && value.EndsWith("default.png"))
                {
                    this._avatarUrl = "\\Assets\\Graphic Images\\avatar_default.png";
                    return;
                }
                this._avatarUrl = value;
            }
        }

        [JsonProperty("userId")]
        public long? UserId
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

        public string CommenterTargetUrl
        {
            get
            {
                // A null UserId leaves an empty value after the equals sign.
                return VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + UserId;
            }
        }

        public string GetVineTime
        {
            get
            {
                // Age is measured from construction time, not from this read; an object built at
                // 12:00 UTC with Created 11:55 gives five minutes however late it is shown.
                return DateTimeUtilities.FriendlyTime(_now.Subtract(Created));
            }
        }

        public bool IsMyComment
        {
            get
            {
                // False for a missing id or when VineAuthData.UserId is null, since the decimal
                // string never equals null.
                if (UserId != null)
                    return UserId.Value.ToString() == VineAuthData.UserId;
                return false;
            }
        }

        [JsonProperty("entities")]
        public ObservableCollection<VineEntity> Entities
        {
            get;
            set;
        }
    }
}
