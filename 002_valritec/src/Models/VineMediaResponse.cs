/*
 * Reads an upload reply: the "X-Upload-Key" field, whose name cannot be a C# identifier, plus the
 * post id and avatar link.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineMediaResponse
    {
        [JsonProperty("X-Upload-Key")]
        public string XUploadKey
        {
            get;
            set;
        }

        [JsonProperty("postId")]
        public string PostId
        {
            get;
            set;
        }

        [JsonProperty("avatarUrl")]
        public string AvatarUrl
        {
            get;
            set;
        }
    }
}
