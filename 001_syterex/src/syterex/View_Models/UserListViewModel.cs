/*
 * Exposes a busy flag and title text for binding; each setter stores the value and raises
 * PropertyChanged even when the value is unchanged.
 */
using GalaSoft.MvvmLight;

namespace syterex.View_Models
{
    internal class UserListViewModel : ViewModelBase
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
        /// Starts empty rather than null; the notification uses the property name TitleText, not
        /// this field's name.
        /// </summary>
        private string _title = "";
        public string TitleText
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged("TitleText");
            }
        }
    }
}
