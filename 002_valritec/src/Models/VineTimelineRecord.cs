/*
 * Models one timeline post that Json.NET fills and views bind to through MvvmLight change
 * notification. Raw server fields (ints used as flags, nullable ids, and nested likes, revines and
 * comments collections) sit beside derived bool and string properties for the view. The setters of
 * fields that feed derived values raise PropertyChanged for those dependents, so bindings refresh
 * when, for example, Likes is replaced. Display text comes from AppResources and
 * FormatNumberForDisplay, and the relative timestamp is measured against the moment the record was
 * constructed.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace valritec.Models
{
    public class VineTimelineRecord : ViewModelBase, IVineThumbnail, IVineAvatar, IVineVenueCategoryIcon, IVineRecordWithEntities
    {
        #region These are modified when we load or append data to the Timeline

        /// <summary>
        /// Starts at 0 so LikesVine reads false until the server sends a value.
        /// </summary>
        private int? _liked = 0;
        private string _venueName = string.Empty;
        private string _venueCategoryIconUrl = string.Empty;
        private string _avatarUrl;
        private string _description = string.Empty;
        /// <summary>
        /// Captured once when the record is constructed; GetTimestamp measures age from this
        /// instant, so the shown age does not advance while the object lives.
        /// </summary>
        private DateTime _now = DateTime.UtcNow;
        private long? _myRepostId;
        private VineTimelineLikes _likes;
        private VineTimelineRevines _revines;
            
        [JsonProperty("repost")]
        public VineRepostRecord Repost { get; set; }

        /// <summary>
        /// Server flag that LikesVine treats as liked only when it is 1; notifying LikesVine here
        /// is what refreshes that binding.
        /// </summary>
        [JsonProperty("liked")]
        public int? Liked
        {
            get
            {
                return this._liked;
            }
            set
            {
                this._liked = value;
                this.RaisePropertyChanged("Liked");
                this.RaisePropertyChanged("LikesVine");
            }
        }

        /// <summary>
        /// Only a Liked value of exactly 1 gives true; null, 0 or any other number gives false. The
        /// setter stores nothing and only re-raises the notification, so assigning true or false
        /// leaves the result unchanged; change Liked instead.
        /// </summary>
        public bool LikesVine
        {
            get
            {
                if (Liked.HasValue)
                {
                    return this.Liked.Value == 1;
                }

                return false;
            }
            set
            {
                this.RaisePropertyChanged("LikesVine");
            }
        }

        /// <summary>
        /// A positive MyRepostId counts as revined; null, 0 or a negative id reads as false.
        /// </summary>
        public bool IsRevined
        {
            get
            {
                if (this.MyRepostId.HasValue)
                {
                    return this.MyRepostId.Value > 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Compares the signed-in id string with UserId rendered as text, e.g. UserId 42 becomes
        /// "42"; a null UserId renders as an empty string, and a null signed-in id gives false.
        /// </summary>
        public bool IsMyPost
        {
            get
            {
                if (VineAuthData.UserId != null)
                {
                    return VineAuthData.UserId.Equals(this.UserId.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Revining is offered only for another user's public post.
        /// </summary>
        public bool CanRevine
        {
            get
            {
                return !IsMyPost && !IsPrivate;
            }
        }

        /// <summary>
        /// Any positive ExplicitContent counts as explicit; the setter writes back 1 or 0, so a
        /// server value such as 2 becomes 1 once assigned.
        /// </summary>
        public bool IsExplicitContent
        {
            get
            {
                if (this.ExplicitContent.HasValue)
                {
                    return this.ExplicitContent.Value > 0;
                }

                return false;
            }
            set
            {
                this.ExplicitContent = value ? 1 : 0;
                this.RaisePropertyChanged("IsExplicitContent");
            }
        }
        #endregion

        #region Append Comments property that isn't tracked in caching

        [JsonProperty("foursquareVenueId")]
        public string FoursquareVenueId { get; set; }
        [JsonProperty("userId")]
        public long? UserId { get; set; }
        [JsonProperty("private")]
        public int? Private { get; set; }
        /// <summary>
        /// Null is treated as 0, and any non-zero value, not only 1, counts as private.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                return (Private ?? 0) != 0;
            }
        }
        [JsonProperty("postToFacebook")]
        public int? PostToFacebook { get; set; }
        [JsonProperty("explicitContent")]
        public int? ExplicitContent { get; set; }
        [JsonProperty("verified")]
        public int? Verified { get; set; }
        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl { get; set; }
        /// <summary>
        /// The test is by suffix only, so a URL ending in x_default.png is swapped too; null is
        /// stored as null.
        /// </summary>
        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get
            {
                return _avatarUrl;
            }
            set
            {
                // Any server avatar ending in "default.png" is replaced by the bundled image.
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
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("videoLowURL")]
        public string VideoLowURL { get; set; }
        [JsonProperty("videoURL")]
        public string VideoURL { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        /// <summary>
        /// Reads come back upper-cased; null or empty gives string.Empty, which HasVenue tests.
        /// </summary>
        [JsonProperty("venueName")]
        public string VenueName
        {
            get
            {
                if (!string.IsNullOrEmpty(_venueName))
                {
                    return _venueName.ToUpper();
                }
                return string.Empty;
            }
            set
            {
                _venueName = value;
            }
        }
        /// <summary>
        /// Each read creates a new VineVenue and returns its Match result for the raw server URL;
        /// the raw value itself is only held in the backing field.
        /// </summary>
        [JsonProperty("venueCategoryIconUrl")]
        public string VenueCategoryIconUrl
        {
            get
            {
                VineVenue venue = new VineVenue();
                return venue.Match(_venueCategoryIconUrl);
            }
            set
            {
                _venueCategoryIconUrl = value;
            }
        }
        [JsonProperty("description")]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        [JsonProperty("postFlags")]
        public int? PostFlags { get; set; }
        [JsonProperty("postId")]
        public long? PostId { get; set; }

        [JsonProperty("entities")]
        public ObservableCollection<VineEntity> Entities { get; set; }

        /// <summary>
        /// Builds the user-list page URL with PostId under KEY_ID and the likers type under
        /// KEY_TYPE; a null PostId leaves the id value empty.
        /// </summary>
        public string PostLikersUrl
        {
            get
            {
                return VineConstants.URL_USER_LIST_PAGE + "?" + VineConstants.KEY_ID + "=" + PostId + "&" + VineConstants.KEY_TYPE + "=" + VineConstants.KEY_POSTLIKERS;
            }
        }

        /// <summary>
        /// Same query shape as PostLikersUrl, with the reviners type instead.
        /// </summary>
        public string PostRevinersUrl
        {
            get
            {
                return VineConstants.URL_USER_LIST_PAGE + "?" + VineConstants.KEY_ID + "=" + PostId + "&" + VineConstants.KEY_TYPE + "=" + VineConstants.KEY_POSTREVINERS;
            }
        }

        [JsonProperty("postToTwitter")]
        public int? PostToTwitter { get; set; }
        [JsonProperty("created")]
        public DateTime Created { get; set; }
        [JsonProperty("shareUrl")]
        public string ShareUrl { get; set; }
        [JsonProperty("myRepostId")]
        public long? MyRepostId
        {
            get
            {
                return this._myRepostId;
            }
            set
            {
                this._myRepostId = value;
                this.RaisePropertyChanged("IsRevined");
            }
        }
        [JsonProperty("promoted")]
        public int? Promoted { get; set; }

        /// <summary>
        /// Replacing the likes object refreshes every binding derived from it. Comments is a plain
        /// auto-property that raises nothing, so the two likes-and-comments flags refresh only
        /// through this setter.
        /// </summary>
        [JsonProperty("likes")]
        public VineTimelineLikes Likes
        {
            get
            {
                return this._likes;
            }
            set
            {
                this._likes = value;
                this.RaisePropertyChanged("LikesDisplay");
                this.RaisePropertyChanged("LikesCountDisplay");
                this.RaisePropertyChanged("HasLikes");
                this.RaisePropertyChanged("HasLikesOrComments");
                this.RaisePropertyChanged("HasLikesAndComments");
                this.RaisePropertyChanged("LikeSuffix");
                this.RaisePropertyChanged("LikesVine");
            }
        }

        /// <summary>
        /// Reads Count on both Comments and Likes, so both must be non-null whenever a binding
        /// evaluates this; the same holds for HasLikes, HasRevines and the count displays below.
        /// </summary>
        public bool HasLikesAndComments
        {
            get
            {
                return (this.Comments.Count > 0 && this.Likes.Count > 0);
            }
        }

        public bool HasLikesOrComments
        {
            get
            {
                return (this.Comments.Count > 0 || this.Likes.Count > 0);
            }
        }

        public bool HasRevines
        {
            get
            {
                return this.Revines.Count > 0;
            }
        }

        public bool HasLikes
        {
            get
            {
                return this.Likes.Count > 0;
            }
        }

        public bool HasVenue
        {
            get
            {
                return !string.IsNullOrEmpty(this.VenueName);
            }
        }

        [JsonProperty("reposts")]
        public VineTimelineRevines Revines
        {
            get
            {
                return this._revines;
            }
            set
            {
                this._revines = value;
                this.RaisePropertyChanged("IsRevined");
                this.RaisePropertyChanged("HasRevines");
                this.RaisePropertyChanged("Revines");
            }
        }

        [JsonProperty("comments")]
        public VineTimelineComments Comments { get; set; }
        
        #endregion

        #region Calculated and Formatted Values Section

        /// <summary>
        /// Profile page URL carrying UserId under KEY_USER_ID; a null UserId concatenates as an
        /// empty value.
        /// </summary>
        public string PosterTargetUrl
        {
            get
            {
                return VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + this.UserId;
            }
        }

        /// <summary>
        /// Picks the largest non-zero unit of the span between Created and _now: 1 day 3 hours
        /// gives the day text with 1, 2 hours 40 minutes the hours text with 2, 45 seconds the
        /// seconds text with 45. Days is checked first because Hours and Minutes are only
        /// components of the span, not totals.
        /// </summary>
        public string GetTimestamp
        {
            get
            {
                string tmp = string.Empty;

                TimeSpan fromPostTime = _now.Subtract(Created);
                // A negative seconds component, as when Created lies a few seconds after _now,
                // selects the just-now text.
                if (fromPostTime.Seconds < 0)
                {
                    tmp = AppResources.TimeJustNow;
                }
                else if (fromPostTime.Days >= 1)
                {
                    tmp = string.Format(AppResources.DayTimestamp, fromPostTime.Days);
                }
                else if (fromPostTime.Hours >= 1)
                {
                    tmp = string.Format(AppResources.HoursTimestamp, fromPostTime.Hours);
                }
                else if (fromPostTime.Minutes >= 1)
                {
                    tmp = string.Format(AppResources.MinutesTimestamp, fromPostTime.Minutes);
                }
                else
                {
                    tmp = string.Format(AppResources.SecondsTimestamp, fromPostTime.Seconds);
                }
                return tmp;
            }
        }

        /// <summary>
        /// True only when a repost exists and its description is non-empty.
        /// </summary>
        public bool HasRepost
        {
            get
            {
                if (this.Repost == null)
                {
                    return false;
                }
                return (this.Repost.RepostDescription != null && this.Repost.RepostDescription.Length > 0);
            }
        }

        /// <summary>
        /// Zero likes gives empty text; exactly one gives the first liker's username, or empty if
        /// no like records came with the count; more gives the formatted count and the People text,
        /// e.g. 12 gives "12 " followed by People.
        /// </summary>
        public string LikesDisplay
        {
            get
            {
                if (this.Likes.Count == 0)
                {
                    return "";
                }

                if (this.Likes.Count == 1)
                {
                    if(this.Likes.Like != null && this.Likes.Like.Count > 0)
                    return this.Likes.Like.First().UserName;
                    return "";
                }
                else
                {
                    return ((long?)this.Likes.Count).FormatNumberForDisplay() + " " + AppResources.People;
                }
            }
        }

        /// <summary>
        /// Singular or plural like text by count: 1 uses the Like resource, 2 or more the formatted
        /// count with Likes.
        /// </summary>
        public string LikesCountDisplay
        {
            get
            {
                if (this.Likes.Count == 0)
                {
                    return "";
                }

                if (this.Likes.Count == 1)
                {
                    return "1" + " " + AppResources.Like;
                }
                else
                {
                    return ((long?)this.Likes.Count).FormatNumberForDisplay() + " " + AppResources.Likes;
                }
            }
        }

        /// <summary>
        /// Same singular and plural split as LikesCountDisplay, using the Comment and Comments
        /// resources and the comments collection's Count.
        /// </summary>
        public string CommentsCountDisplay
        {
            get
            {
                if (this.Comments.Count == 0)
                {
                    return "";
                }

                if (this.Comments.Count == 1)
                {
                    return "1" + " " + AppResources.Comment;
                }
                else
                {
                    return ((long?)this.Comments.Count).FormatNumberForDisplay() + " " + AppResources.Comments;
                }
            }
        }

        /// <summary>
        /// One like pairs with LikesThis and more with LikeThis, matching the single-name or count
        /// form that LikesDisplay produces; zero gives empty.
        /// </summary>
        public string LikeSuffix
        {
            get
            {
                if (this.Likes.Count < 1)
                {
                    return "";
                }
                else if (this.Likes.Count == 1)
                {
                    return AppResources.LikesThis;
                }
                else
                {
                    return AppResources.LikeThis;
                }
            }
        }
        #endregion Calculated and Formatted Values Section


    }
}
