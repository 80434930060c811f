/*
 * Maps a video server reply's "message" and "video" JSON fields onto the Message and Video
 * properties.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VideoServerResponse
    {
        private string _message;

        public string _video;

        [JsonProperty("message")]
        public string Message
        {
            get;
            set;
        }

        [JsonProperty("video")]
        public string Video
        {
            get;
            set;
        }
    }
}
