/*
 * Models one user entry of a user list, filled by Json.NET and bound through MvvmLight
 * notifications. Raw int flags from the server (following, verified, followRequested) are wrapped
 * by bool properties for the view, and the Following setter refreshes the follow-state properties
 * derived from it. Whether the entry is someone other than the signed-in user is decided by
 * comparing UserId as text with the id held in VineAuthData.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using valritec.Utilities;

namespace valritec.Models
{
    public class VineUser : ViewModelBase, IVineAvatar
    {
        #region These are modified when we load or append data to the Timeline
        [JsonProperty("user")]
        public VineUserData UserData { get; set; }

        /// <summary>
        /// Turns 0 into 1 and any other value into 0, going through the Following setter so every
        /// dependent binding refreshes.
        /// </summary>
        public void ToggleFollowing()
        {
            int toggle;
            if (this.Following == 0)
            {
                toggle = 1;
            }
            else
            {
                toggle = 0;
            }
            this.Following = toggle;
        }

        private string _avatarUrl;

        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get
            {
                return _avatarUrl;
            }
            set
            {
                // Same default-avatar swap as the timeline record.
                if (value != null && value.EndsWith("default.png"))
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

        private int _following;
        /// <summary>
        /// Only the value 1 counts as following in the derived properties; e.g. 2 reads as not
        /// following.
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
                this.RaisePropertyChanged("IsFollowing");
                this.RaisePropertyChanged("IsFollowingState");
                this.RaisePropertyChanged("IsFollowingRequested");
                this.RaisePropertyChanged("CanFollow");
            }
        }

        /// <summary>
        /// A plain auto-property: setting it directly raises nothing, so the IsFollowingRequested
        /// setter is the way to change it and keep bindings current.
        /// </summary>
        [JsonProperty("followRequested")]
        public int? FollowRequested { get; set; }
        #endregion

        #region Append Comments property that isn't tracked in caching
        /// <summary>
        /// Only exactly 1 counts as verified.
        /// </summary>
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
                if (this.Following != 1)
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
        /// Only a FollowRequested of 1 counts as requested; null reads as false.
        /// </summary>
        public bool IsFollowingRequested
        {
            get
            {
                return (this.FollowRequested ?? 0) == 1;
            }
            set
            {
                this.FollowRequested = (value) ? 1 : 0;
                this.RaisePropertyChanged("IsFollowingRequested");
                // IsFollowingState also reads FollowRequested.
                this.RaisePropertyChanged("IsFollowingState");
            }
        }
        public bool CanFollow
        {
            get
            {
                // Someone else, not yet followed.
                return IsOtherUser && IsFollowing == false;
            }
        }
        /// <summary>
        /// Compares the numeric id as text; when VineAuthData.UserId is null, Equals returns false,
        /// so every entry counts as another user.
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
