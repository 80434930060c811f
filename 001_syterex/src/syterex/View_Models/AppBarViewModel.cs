/*
 * Holds app bar state for data binding: whether icon labels show, whether the bar is expanded, a
 * mute flag, and the current user's id and name. Each setter stores the value and then raises
 * PropertyChanged under the property's own name, with no equality check, so assigning an unchanged
 * value still notifies bound views.
 */
using syterex.Utilities;
using GalaSoft.MvvmLight;

namespace syterex.View_Models
{
    public class AppBarViewModel : ViewModelBase
    {
        private bool _showIconLabels;

        private bool _appBarExpanded;

        public bool ShowIconLabels
        {
            get
            {
                return _showIconLabels;
            }
            set
            {
                _showIconLabels = value;
                base.RaisePropertyChanged("ShowIconLabels");
            }
        }

        public bool AppBarExpanded
        {
            get
            {
                return _appBarExpanded;
            }
            set
            {
                _appBarExpanded = value;
                base.RaisePropertyChanged("AppBarExpanded");
            }
        }

        /// <summary>
        /// Static, so every instance shares one flag, read from XLMediaPlayer.IsMuted once when the
        /// type is initialized; the setter only changes this field and notifies the instance it was
        /// called on.
        /// </summary>
        private static bool _isMuted = XLMediaPlayer.IsMuted;
        public bool IsMuted
        {
            get
            {
                return _isMuted;
            }
            set
            {
                _isMuted = value;
                base.RaisePropertyChanged("IsMuted");
            }
        }

        private string _currentUserId = "";
        public string CurrentUserId
        {
            get
            {
                return _currentUserId;
            }
            set
            {
                _currentUserId = value;
                base.RaisePropertyChanged("CurrentUserId");
            }
        }

        private string _currentUsername = "";
        public string CurrentUsername
        {
            get
            {
                return _currentUsername;
            }
            set
            {
                _currentUsername = value;
                base.RaisePropertyChanged("CurrentUsername");
            }
        }
    }
}
