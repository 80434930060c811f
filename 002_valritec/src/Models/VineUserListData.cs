/*
 * One page of a user list from Json.NET: the total count, the VineUser records, and nextPage for
 * requesting more; each is null when absent or null in the JSON.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using valritec.Utilities;

namespace valritec.Models
{
    public class VineUserListData
    {
        #region Append Comments property that isn't tracked in caching
        [JsonProperty("count")]
        public int? Count { get; set; }

        [JsonProperty("records")]
        public ObservableCollection<VineUser> UserRecords { get; set; }

        [JsonProperty("nextPage")]
        public long? NextPage { get; set; }
        #endregion
    }
}
