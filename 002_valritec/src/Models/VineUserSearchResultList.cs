/*
 * Search response model: Json.NET fills the result count and the matching users as VineUserData
 * records; no paging field is kept.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using valritec.Utilities;

namespace valritec.Models
{
    public class VineUserSearchResultList
    {
        #region Append Comments property that isn't tracked in caching
        [JsonProperty("count")]
        public int? Count { get; set; }

        [JsonProperty("records")]
        public ObservableCollection<VineUserData> UserSearchResultRecords { get; set; }
        #endregion
    }
}
