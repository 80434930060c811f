using Newtonsoft.Json;

namespace valritec.Models
{
    /// <summary>
    /// One entry of a social-network "errors" list.
    /// </summary>
    public class TwitterError
    {
        [JsonProperty("code")]
        public int Code
        {
            get;
            set;
        }
    }
}
