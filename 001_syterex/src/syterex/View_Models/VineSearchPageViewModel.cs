/*
 * Exposes a busy flag and separate user and tag error messages for binding; each setter assigns
 * and then raises PropertyChanged under the property's own name, with no check for an unchanged
 * value.
 */
using GalaSoft.MvvmLight;

namespace syterex.View_Models
{
    public class VineSearchPageViewModel : ViewModelBase
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Both error messages start null, so bound views see null until a message is assigned.
        /// </summary>
        private string _userErrorMessage;
        public string UserErrorMessage
        {
            get
            {
                return _userErrorMessage;
            }
            set
            {
                _userErrorMessage = value;
                RaisePropertyChanged("UserErrorMessage");
            }
        }

        private string _tagErrorMessage;
        public string TagErrorMessage
        {
            get
            {
                return _tagErrorMessage;
            }
            set
            {
                _tagErrorMessage = value;
                RaisePropertyChanged("TagErrorMessage");
            }
        }
    }
}
