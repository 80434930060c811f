using Newtonsoft.Json;

namespace valritec.Models
{
    /// <summary>
    /// A mention, tag or post reference inside a text; Range holds the start and end code points.
    /// </summary>
    public class VineEntity
    {
        [JsonProperty("type")]
        public EntityType Type
        {
            get;
            set;
        }

        [JsonProperty("id")]
        public long? Id
        {
            get;
            set;
        }

        [JsonProperty("title")]
        public string Title
        {
            get;
            set;
        }

        [JsonProperty("range")]
        public int[] Range
        {
            get;
            set;
        }
    }
}
