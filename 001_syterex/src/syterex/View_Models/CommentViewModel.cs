/*
 * View model holding one bindable comment string, which starts empty rather than null.
 */
using GalaSoft.MvvmLight;

namespace syterex.View_Models
{
    class CommentViewModel : ViewModelBase
    {
        private string _comment = "";
        public string CommentText
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                // Raised on every assignment, even when the new value equals the old one.
                RaisePropertyChanged("CommentText");
            }
        }

        public CommentViewModel()
        {

        }
    }
}
