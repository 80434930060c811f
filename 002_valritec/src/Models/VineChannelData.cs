/*
 * One page of channels from JSON with paging metadata: count, next and previous page numbers,
 * anchor and size. Every metadata field is nullable, so a field missing from the reply stays null
 * rather than becoming 0.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineChannelData
    {
        [JsonProperty("count")]
        public int? Count
        {
            get;
            set;
        }

        [JsonProperty("nextPage")]
        public int? NextPage
        {
            get;
            set;
        }

        [JsonProperty("previousPage")]
        public int? PreviousPage
        {
            get;
            set;
        }

        [JsonProperty("anchor")]
        public long? Anchor
        {
            get;
            set;
        }

        [JsonProperty("size")]
        public int? Size
        {
            get;
            set;
        }

        [JsonProperty("records")]
        public ObservableCollection<VineChannel> Records
        {
            get;
            set;
        }
    }
}
