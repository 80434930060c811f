/*
 * Exposes whether the network controller has recorded exceptions as a bindable flag, re-read by
 * bindings whenever the property is set.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using valritec;


namespace valritec.Utilities
{
    public class VineNetworkViewModel : ViewModelBase
    {
        public bool NetworkErrorAvailable
        {
            get
            {
                return VineNetworkControllerBase.HasExceptions();
            }
            set
            {
                // The assigned value is ignored.
                this.RaisePropertyChanged("NetworkErrorAvailable");
            }
        }

        
    }
}
