/*
 * Holds the state bound by a main page with four pivot screens and a user profile. PivotIndex is
 * the one source for which screen is selected: the four ScreenSelected flags are computed from it,
 * and its setter raises notifications for all of them. Description and Location each keep a
 * matching Empty flag in step on every set. The remaining properties store a value and raise
 * PropertyChanged under their own name.
 */
using GalaSoft.MvvmLight;
using System;

namespace syterex.View_Models {
    public class VineMainPageViewModel : ViewModelBase {

        #region Automatic Properties
        
        /// <summary>
        /// Expected range is 0 to 3 for home, activity, explore and profile; any other value leaves
        /// all four Selected flags false.
        /// </summary>
        private int _pivotIndex;

        private string _username = "";

        /// <summary>
        /// Profile image path used until AvatarUrl is set.
        /// </summary>
        private string _avatarUrl = "/Assets/Graphic Images/avatar_default.png";

        private string _description = "";

        private string _location = "";

        private string _followers = "";

        private string _following = "";

        private bool _like;

        /// <summary>
        /// Starts false even though Description starts as ""; it only becomes true once Description
        /// is set to an empty string.
        /// </summary>
        private bool _emptyDescription;

        private bool _emptyLocation;

        private bool _newActivitiesExist;
        private bool _appBarOpen;
        #endregion

        #region Simple Properties

        public int PivotIndex {
            get { return _pivotIndex; }
            set {
                _pivotIndex = value;
                RaisePropertyChanged("PivotIndex");
                // The four Selected properties have no backing field, so these notifications are
                // how bound views learn that they changed.
                RaisePropertyChanged("HomeScreenSelected");
                RaisePropertyChanged("ActivityScreenSelected");
                RaisePropertyChanged("ExploreScreenSelected");
                RaisePropertyChanged("ProfileScreenSelected");
            }
        }

        public bool HomeScreenSelected {
            get { return PivotIndex == 0; }
        }

        public bool ActivityScreenSelected {
            get { return PivotIndex == 1; }
        }

        public bool ExploreScreenSelected {
            get { return PivotIndex == 2; }
        }

        public bool ProfileScreenSelected {
            get { return PivotIndex == 3; }
        }

        public string Username {
            get { return _username; }
            set {
                _username = value;
                RaisePropertyChanged("Username");
            }
        }

        public string AvatarUrl {
            get { return _avatarUrl; }
            set {
                _avatarUrl = value;
                RaisePropertyChanged("AvatarUrl");
            }
        }

        public string Description {
            get { return _description; }
            set {
                _description = value;
                RaisePropertyChanged("Description");
                // Exact comparison with "": setting "Bio" gives false, "" gives true and " " gives
                // false. A null value throws here, after the field and the Description
                // notification are already done.
                EmptyDescription = _description.Equals("");
            }
        }

        public string Location {
            get { return _location; }
            set {
                _location = value;
                RaisePropertyChanged("Location");
                // Same rule as Description: only an exactly empty string sets EmptyLocation true.
                EmptyLocation = _location.Equals("");
            }
        }

        public string Followers {
            get { return _followers; }
            set {
                _followers = value;
                RaisePropertyChanged("Followers");
            }
        }

        public string Following {
            get { return _following; }
            set {
                _following = value;
                RaisePropertyChanged("Following");
            }
        }

        public bool Like {
            get { return _like; }
            set {
                _like = value;
                RaisePropertyChanged("Like");
            }
        }

        public bool EmptyDescription {
            get { return _emptyDescription; }
            set {
                _emptyDescription = value;
                RaisePropertyChanged("EmptyDescription");
            }
        }

        public bool EmptyLocation {
            get { return _emptyLocation; }
            set {
                _emptyLocation = value;
                RaisePropertyChanged("EmptyLocation");
            }
        }

        public bool NewActivitiesExist {
            get { return _newActivitiesExist; }
            set {
                _newActivitiesExist = value;
                RaisePropertyChanged("NewActivitiesExist");
            }
        }

        public bool AppBarOpen {
            get { return _appBarOpen; }
            set {
                _appBarOpen = value;
                RaisePropertyChanged("AppBarOpen");
            }
        }
        #endregion

    }
}
