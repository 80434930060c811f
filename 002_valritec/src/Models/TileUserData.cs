/*
 * Carries a user's avatar link and username, filled from the matching JSON fields by
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class TileUserData
    {
        [JsonProperty("avatarUrl")]
        public string AvatarUrl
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
