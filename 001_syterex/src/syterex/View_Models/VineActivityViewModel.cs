/*
 * Exposes two bindable flags for an activity view, where a network failure forces HasActivities to
 * read true regardless of its stored value.
 */
using GalaSoft.MvvmLight;
using syterex.Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;

namespace syterex.View_Models
{
    public class VineActivityViewModel : ViewModelBase
    {
        private bool _hasActivities;
        private bool _networkFailed;

        public VineActivityViewModel()
        {

        }

        public bool HasActivities
        {
            get
            {
                // Returns true whenever the network has failed, whatever _hasActivities holds; the
                // stored value shows again once NetworkFailed is false.
                if(_networkFailed)
                {
                    return true;
                }

                return _hasActivities;
            }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _hasActivities = value;
                RaisePropertyChanged("HasActivities");
            }
        }

        public bool NetworkFailed
        {
            get
            {
                return _networkFailed;
            }
            set
            {
                _networkFailed = value;
                RaisePropertyChanged("NetworkFailed");
                // HasActivities reads this flag.
                RaisePropertyChanged("HasActivities");
            }
        }
    }
}
