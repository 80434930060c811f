/*
 * One timeline entry read from JSON: thumbnail link, creation time, description text and posting
 * username.
 */
using Newtonsoft.Json;
using System;

namespace valritec.Models
{
    public class TileTimelineRecord
    {
        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Newtonsoft.Json parses this into a DateTime; a missing "created" field leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("created")]
        public DateTime Created
        {
            get;
            set;
        }

        [JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

        [JsonProperty("username")]
        public string Username
        {
            get;
            set;
        }
    }
}
