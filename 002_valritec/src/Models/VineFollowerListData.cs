/*
 * A page of follower users from JSON, with a total count and a next-page value; both stay null
 * when absent.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineFollowerListData
    {
        [JsonProperty("count")]
        public int? Count
        {
            get;
            set;
        }

        [JsonProperty("records")]
        public ObservableCollection<VineUserData> FollowerRecords
        {
            get;
            set;
        }

        [JsonProperty("nextPage")]
        public long? NextPage
        {
            get;
            set;
        }
    }
}
