/*
 * Holds one page of a user's comments from Json.NET: the records list, whose setter notifies
 * bindings, and the nextPage value used to request the following page.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using valritec.Utilities;

namespace valritec.Models
{
    public class VineUserComments : ViewModelBase
    {
        ObservableCollection<VineTimelineComment> _comments;

        [JsonProperty("records")]
        public ObservableCollection<VineTimelineComment> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                this.RaisePropertyChanged("Comments");
            }
        }

        [JsonProperty("nextPage")]
        public long? NextPage { get; set; }
    }
}
