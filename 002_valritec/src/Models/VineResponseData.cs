/*
 * Carries the repost id and post id from a JSON reply; missing values read as 0.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineResponseData
    {
        [JsonProperty("repostId")]
        public long RepostId
        {
            get;
            set;
        }

        [JsonProperty("postId")]
        public long PostId
        {
            get;
            set;
        }
    }
}
