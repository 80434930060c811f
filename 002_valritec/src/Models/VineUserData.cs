/*
 * Models a user's profile data as filled by Json.NET and bound through MvvmLight notifications.
 * The int flags following, verified, private and followRequested are wrapped by bool properties,
 * and the Following and FollowRequested setters both raise change events for the follow-state
 * properties that read them. IsOtherUser compares UserId as text with the signed-in id in
 * VineAuthData, and CanFollow combines that with the following flag to decide whether a follow
 * action applies.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using valritec.Utilities;

namespace valritec.Models
{
    public class VineUserData : ViewModelBase
    {
        #region These are modified when we load or append data to the Timeline
        private string _avatarUrl;
        /// <summary>
        /// Defaults to 0, so a profile without a "following" field reads as not followed.
        /// </summary>
        private int _following = 0;
        private int? _followRequested;

        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get
            {
                return _avatarUrl;
            }
            set
            {
                // Swaps the server's default avatar for the bundled one.
                if(value != null && value.EndsWith("default.png"))
                {
                    _avatarUrl = "\\Assets\\Graphic Images\\avatar_default.png";
                }
                else
                {
                    _avatarUrl = value;
                }
            }
        }
        [JsonProperty("userId")]
        public long UserId { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("verified")]
        public int Verified { get; set; }

        /// <summary>
        /// Only the value 1 counts as following; the setter also notifies Following itself so
        /// direct bindings to the raw flag update.
        /// </summary>
        [JsonProperty("following")]
        public int Following
        {
            get
            {
                return _following;
            }
            set
            {
                _following = value;
                this.RaisePropertyChanged("Following");
                this.RaisePropertyChanged("IsFollowing");
                this.RaisePropertyChanged("IsFollowingState");
                this.RaisePropertyChanged("CanFollow");
            }
        }
        [JsonProperty("private")]
        public int? Private { get; set; }
        /// <summary>
        /// Only a Private of exactly 1 counts as private, and null reads as public. The setter
        /// writes 1 or 0 without raising any change notification.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                return (this.Private ?? 0) == 1;
            }
            set
            {
                this.Private = value ? 1 : 0;
            }
        }
        #endregion

        /// <summary>
        /// This setter notifies the request and follow-state properties, so assigning the raw value
        /// is enough to keep those bindings current.
        /// </summary>
        [JsonProperty("followRequested")]
        public int? FollowRequested
        {
            get
            {
                return _followRequested;
            }
            set
            {
                _followRequested = value;
                this.RaisePropertyChanged("FollowRequested");
                this.RaisePropertyChanged("IsFollowingRequested");
                this.RaisePropertyChanged("IsFollowingState");
            }
        }

        #region Append Comments property that isn't tracked in caching
        public bool IsVerified
        {
            get
            {
                if (this.Verified != 1)
                {
                    return false;
                }
                return true;
            }
        }
        public bool IsFollowing
        {
            get
            {
                if(this.Following != 1)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// True when followed with no pending request: Following 1 with FollowRequested 1 gives
        /// false, while a null FollowRequested counts as 0 and gives true.
        /// </summary>
        public bool IsFollowingState
        {
            get
            {
                return this.Following == 1 && (this.FollowRequested ?? 0) != 1;
            }
        }
        /// <summary>
        /// Read-only here; change FollowRequested to flip it. Null reads as false.
        /// </summary>
        public bool IsFollowingRequested
        {
            get
            {
                return (this.FollowRequested ?? 0) == 1;
            }
        }
        public bool CanFollow
        {
            get
            {
                // The follow button shows only for someone else who is not already followed.
                return IsOtherUser && IsFollowing == false;
            }
        }
        /// <summary>
        /// Compares the numeric id as text, e.g. 42 becomes "42"; a null signed-in id makes Equals
        /// false, so the profile counts as another user.
        /// </summary>
        public bool IsOtherUser
        {
            get
            {
                return !this.UserId.ToString().Equals(VineAuthData.UserId);
            }
        }
        #endregion
    }
}
