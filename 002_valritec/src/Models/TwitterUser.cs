/*
 * Receives only the "name" field of a Twitter user object from JSON.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class TwitterUser
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }
    }
}
