/*
 * Holds one page of a timeline response as filled by Json.NET: the total count, the paging values,
 * the anchor, the size and the post records.
 */
using Microsoft.Phone.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace valritec.Models
{
    public class VineTimelineData
    {
        /// <summary>
        /// True whenever Records is null, as when "records" was missing or null in the JSON; an
        /// empty but present list does not count as failure.
        /// </summary>
        public bool NetworkFailed
        {
            get
            {
                return this.Records == null;
            }
        }

        [JsonProperty("count")]
        public int? Count { get; set; }

        [JsonProperty("nextPage")]
        public int? NextPage { get; set; }

        [JsonProperty("previousPage")]
        public int? PreviousPage { get; set; }

        [JsonProperty("anchor")]
        public long? Anchor { get; set; }

        [JsonProperty("size")]
        public int? Size { get; set; }

        [JsonProperty("records")]
        public ObservableCollection<VineTimelineRecord> Records { get; set; }

        public bool Filtered { get; set; }
    }
}
