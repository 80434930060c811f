/*
 * Wraps a VineProfileData payload as bindable properties for a profile page, reading and writing
 * through to that payload and raising a change for each property it sets. The payload stores flags
 * such as Following or Private as integers, which this class presents as booleans and writes back
 * as 1 or 0. Derived values such as FollowState, HiddenFromCurrentUser, IsCurrentUser,
 * ShowDescription and ShowLocation are computed on every read from the wrapped properties and
 * VineAuthData. Bindings to them refresh when ProfileData is replaced. Server default avatars are
 * swapped for a bundled image when the constructor flag asks for it.
 */
using GalaSoft.MvvmLight;
using valritec.Models;

using System;
using System.Linq;
using valritec.Utilities;
using System.Net.NetworkInformation;

namespace syterex.View_Models
{
    public class VineProfilePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Whether to use the default avatar image if there's no provided avatar automatically
        /// </summary>
        private bool _useDefaultAvatarIfNone = true;

        /// <summary>
        /// Samples network availability once here; after that the value changes only when a caller
        /// assigns IsNetworkAvailable.
        /// </summary>
        public VineProfilePageViewModel(bool useDefaultAvatarIfNone)
        {
            _useDefaultAvatarIfNone = useDefaultAvatarIfNone;
            IsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
        }

        private bool _isNetworkAvailable;
        /// <summary>
        /// We need to keep track of network status within the bindings
        /// </summary>
        public bool IsNetworkAvailable
        {
            get
            {
                return _isNetworkAvailable;
            }
            // Raises a change on every assignment, even when the value is unchanged, as most
            // setters in this class do.
            set
            {
                _isNetworkAvailable = value;
                this.RaisePropertyChanged("IsNetworkAvailable");
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Starts as an empty payload so the wrapped getters can read it before any server data has
        /// been assigned.
        /// </summary>
        private VineProfileData _profileData = new VineProfileData();
        /// <summary>
        /// Encapsulates an entire profile data payload from the server and adds some extra useful functionality
        /// </summary>
        public VineProfileData ProfileData 
        {
            get
            {
                return _profileData;
            }

            // Replacing the payload raises a change for each wrapped and derived property so every
            // binding refreshes.
            set
            {
                this._profileData = value;
                // ProfileData itself, IsBusy, IsNetworkAvailable and the two sensitive-content
                // properties are not among the names raised here, so bindings to them are not
                // refreshed by a new payload.
                RaisePropertyChanged("Username");
                RaisePropertyChanged("UserId");
                RaisePropertyChanged("AvatarUrl");
                RaisePropertyChanged("Phone");
                RaisePropertyChanged("Description");
                RaisePropertyChanged("Location");
                RaisePropertyChanged("Email");
                RaisePropertyChanged("FollowerCount");
                RaisePropertyChanged("FollowingCount");
                RaisePropertyChanged("PostCount");
                RaisePropertyChanged("LikeCount");
                RaisePropertyChanged("Verified");
                RaisePropertyChanged("Blocking");
                RaisePropertyChanged("Following");
                RaisePropertyChanged("ExplicitContent");
                RaisePropertyChanged("Private");
                RaisePropertyChanged("FollowApprovalPending");
                RaisePropertyChanged("FollowState");
                RaisePropertyChanged("FollowRequested");
                RaisePropertyChanged("IsCurrentUser");
                RaisePropertyChanged("HiddenFromCurrentUser");
                RaisePropertyChanged("ShowDescription");
                RaisePropertyChanged("ShowLocation");
            }
        }

        /// <summary>
        /// Like every wrapper setter here, this writes into the current payload object, so
        /// replacing ProfileData afterwards discards the write.
        /// </summary>
        public string Username
        {
            get
            {
                return ProfileData.Username;
            }

            set
            {
                this.ProfileData.Username = value;
                RaisePropertyChanged("Username");
            }
        }

        public string AvatarUrl
        {
            get
            {
                // The fallback applies when the payload or its URL is missing or empty, or when
                // the URL ends in "default.png". With _useDefaultAvatarIfNone false, the getter
                // falls through and returns the stored URL as is, which may be null or empty.
                if ((ProfileData == null || String.IsNullOrEmpty(ProfileData.AvatarUrl))
                    || (ProfileData != null && !String.IsNullOrEmpty(ProfileData.AvatarUrl) && ProfileData.AvatarUrl.EndsWith("default.png")))
                {
                    if (_useDefaultAvatarIfNone)
                        return "\\Assets\\Graphic Images\\avatar_default.png";
                }

                return ProfileData.AvatarUrl;
            }

            set
            {
                // Any value ending in "default.png" is stored as the bundled asset path, so the
                // stored value and the getter agree; other values are stored as given.
                if (value.EndsWith("default.png"))
                    this.ProfileData.AvatarUrl = "\\Assets\\Graphic Images\\avatar_default.png";
                else
                    this.ProfileData.AvatarUrl = value;

                RaisePropertyChanged("AvatarUrl");
            }
        }

        public string Phone
        {
            get
            {
                // Null is returned as an empty string, so bindings never receive null for this
                // field.
                return ProfileData.Phone ?? "";
            }

            set
            {
                this.ProfileData.Phone = value;
                RaisePropertyChanged("Phone");
            }
        }

        public string Description
        {
            get
            {
                return ProfileData.Description ?? "";
            }

            set
            {
                this.ProfileData.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string Location
        {
            get
            {
                return ProfileData.Location ?? "";
            }

            set
            {
                this.ProfileData.Location = value;
                RaisePropertyChanged("Location");
            }
        }

        public string Email
        {
            get
            {
                // Unlike Phone, Description and Location, this returns the stored value unchanged,
                // including null.
                return ProfileData.Email;
            }

            set
            {
                this.ProfileData.Email = value;
                RaisePropertyChanged("Email");
            }
        }

        public string FollowerCount
        {
            get
            {
                // Reads the payload's display string, not the numeric count that the setter
                // writes.
                return ProfileData.FollowerCountDisplay ?? "";
            }

            set
            {
                // Only whole numbers parse. For example, "12" stores 12, while "1.2K", null or a
                // number beyond int range throws and is swallowed, leaving the count unchanged.
                // The change is raised either way.
                try
                {
                    ProfileData.FollowerCount = int.Parse(value);
                }
                catch { }

                RaisePropertyChanged("FollowerCount");
            }
        }

        public string FollowingCount
        {
            get
            {
                return ProfileData.FollowingCountDisplay ?? "";
            }

            set
            {
                // Same parsing rule as FollowerCount: text that isn't a whole number in int range
                // leaves the stored count unchanged.
                try
                {
                    ProfileData.FollowingCount = int.Parse(value);
                }
                catch { }

                RaisePropertyChanged("FollowingCount");
            }
        }

        public bool FollowRequested
        {
            get
            {
                // Only the value 1 reads as true; 0, 2 or any other number reads as false. The
                // setter, like those of the other flags, writes back only 1 or 0.
                return ProfileData.FollowRequested == 1;
            }

            set
            {
                ProfileData.FollowRequested = value ? 1 : 0;

                RaisePropertyChanged("FollowRequested");
            }
        }

        public bool FollowApprovalPending
        {
            get
            {
                return ProfileData.FollowApprovalPending == 1;
            }

            set
            {
                ProfileData.FollowApprovalPending = value ? 1 : 0;

                RaisePropertyChanged("FollowApprovalPending");
            }
        }

        public bool Blocking
        {
            get
            {
                return ProfileData.Blocking == 1;
            }

            set
            {
                ProfileData.Blocking = value ? 1 : 0;

                RaisePropertyChanged("Blocking");
            }
        }

        public bool ExplicitContent
        {
            get
            {
                return ProfileData.ExplicitContent == 1;
            }

            set
            {
                ProfileData.ExplicitContent = value ? 1 : 0;

                RaisePropertyChanged("ExplicitContent");
            }
        }

        public bool Private
        {
            get
            {
                return ProfileData.Private == 1;
            }

            set
            {
                ProfileData.Private = value ? 1 : 0;

                RaisePropertyChanged("Private");
            }
        }

        private bool _hideSensitiveContentSwitchEnabled = true;
        public bool HideSensitiveContentSwitchEnabled
        {
            get { return _hideSensitiveContentSwitchEnabled; }
            set
            {
                // The equality check stops repeated assignments of the same value from raising
                // changes, unlike the other setters in this class.
                if (value != _hideSensitiveContentSwitchEnabled)
                {
                    _hideSensitiveContentSwitchEnabled = value;

                    this.RaisePropertyChanged("HideSensitiveContentSwitchEnabled");
                    this.RaisePropertyChanged("ShouldHideSensitiveContent");
                }
            }
        }

        /// <summary>
        /// For profile management and display
        /// </summary>
        public bool ShouldHideSensitiveContent
        {
            get
            {
                // True when the stored setting asks to hide content, or when the phone runs in the
                // alternate application profile mode. In that mode the result stays true whatever
                // the setting holds.
                return Settings.HideSensitiveContent || Windows.Phone.ApplicationModel.ApplicationProfile.Modes == Windows.Phone.ApplicationModel.ApplicationProfileModes.Alternate;
            }

            set
            {
                // Writes Settings.HideSensitiveContent rather than the payload, so the value is
                // not tied to this profile.
                Settings.HideSensitiveContent = value;
                RaisePropertyChanged("ShouldHideSensitiveContent");
            }
        }

        public bool HiddenFromCurrentUser
        {
            get
            {
                // Only private profiles viewed by someone else are hidden. With UserId 42, a
                // signed-in id of "42" gives false and "7" gives true; a profile that isn't
                // private always gives false.
                if (this.Private)
                {
                    if (VineAuthData.UserId != this.UserId.ToString())
                        return true;
                }

                return false;
            }
        }

        public bool Following
        {
            get
            {
                return ProfileData.Following == 1;
            }

            set
            {
                ProfileData.Following = value ? 1 : 0;

                RaisePropertyChanged("Following");
            }
        }

        public FollowStateEnum FollowState
        {
            get
            {
                // When Following is set, FollowRequested decides between FollowRequested and
                // Following. Without Following the result is NotFollowing even if FollowRequested
                // is set; for example, Following 0 with FollowRequested 1 reads as NotFollowing.
                if (this.Following)
                {
                    if (!this.FollowRequested)
                        return FollowStateEnum.Following;
                    else
                        return FollowStateEnum.FollowRequested;
                }
                else
                    return FollowStateEnum.NotFollowing;
            }

            // Writes both flags, each raising its own change, then raises FollowState itself;
            // values outside the enum leave both flags unchanged.
            set
            {
                switch (value)
                {
                    case FollowStateEnum.NotFollowing:
                        this.Following = false;
                        this.FollowRequested = false;
                        break;

                    case FollowStateEnum.FollowRequested:
                        // A pending request is stored with both flags set, the pair that the
                        // getter maps back to FollowRequested.
                        this.Following = true;
                        this.FollowRequested = true;
                        break;

                    case FollowStateEnum.Following:
                        this.Following = true;
                        this.FollowRequested = false;
                        break;
                }
                RaisePropertyChanged("FollowState");
            }
        }

        /// <summary>
        /// Values are fixed explicitly at 0, 1 and 2, and the FollowState setter's switch handles
        /// only these three.
        /// </summary>
        public enum FollowStateEnum
        {
            NotFollowing = 0,
            FollowRequested = 1,
            Following = 2
        }

        public bool Verified
        {
            get
            {
                return ProfileData.Verified == 1;
            }

            set
            {
                ProfileData.Verified = value ? 1 : 0;

                RaisePropertyChanged("Verified");
            }
        }

        public long UserId
        {
            get
            {
                return ProfileData.UserId;
            }

            set
            {
                ProfileData.UserId = value;
                RaisePropertyChanged("UserId");
            }
        }

        public bool IsCurrentUser
        {
            get
            {
                // Compares the id's decimal string with the signed-in id; a null signed-in id
                // yields false, since string.Equals(null) returns false.
                return this.UserId.ToString().Equals(VineAuthData.UserId);
            }
        }

        public int LikeCount
        {
            get
            {
                return ProfileData.LikeCount;
            }

            set
            {
                ProfileData.LikeCount = value;
                RaisePropertyChanged("LikeCount");
            }
        }

        public int PostCount
        {
            get
            {
                return ProfileData.PostCount;
            }

            set
            {
                ProfileData.PostCount = value;
                RaisePropertyChanged("PostCount");
            }
        }

        public bool ShowDescription
        {
            get
            {
                // Description never returns null, so this is false for both missing and empty
                // text.
                return !string.IsNullOrEmpty(Description);
            }
        }

        public bool ShowLocation
        {
            get
            {
                // Location coalesces null to an empty string, so a missing location and an empty
                // one both give false.
                return !string.IsNullOrEmpty(Location);
            }
        }
    }
}
