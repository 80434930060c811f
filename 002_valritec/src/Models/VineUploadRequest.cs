/*
 * Request body for uploading a post, serialized by Json.NET with the channel, description,
 * thumbnail and video URLs, optional sharing flags and the entities array.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineUploadRequest
    {
        #region These are modified when we load or append data to the Timeline

        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl { get; set; }

        [JsonProperty("videoUrl")]
        public string VideoUrl { get; set; }

        /// <summary>
        /// Nullable, so a request can carry null here as well as true or false.
        /// </summary>
        [JsonProperty("postToTwitter")]
        public bool? PostToTwitter { get; set; }

        [JsonProperty("postToFacebook")]
        public bool? PostToFacebook { get; set; }

        [JsonProperty("entities")]
        public string[] Entities { get; set; }

        #endregion

        #region Just the default constructor, but nothing to see here,
        /// <summary>
        /// Entities starts as an empty array so serialization writes [] rather than null when no
        /// entities are added.
        /// </summary>
        public VineUploadRequest()
        {
            this.Entities = new string[]{};
        }
        #endregion
    }
}
