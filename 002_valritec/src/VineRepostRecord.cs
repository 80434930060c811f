/*
 * Describes who reposted an item and builds the matching localized caption from the reposter's id
 * and name.
 */
using System;
using valritec.Models;
using jallevo.Resources;
using Newtonsoft.Json;

namespace valritec
{
    public class VineRepostRecord
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("userId")]
        public Int64? UserId { get; set; }

        public string RepostDescription
        {
            get
            {
                // An id of 0 gives an empty caption.
                if (UserId == 0 && UserId!=null)
                    return "";

                // A null UserId formats as an empty string. With id 42 and VineAuthData.UserId
                // "42" the result is RevinedByMe; otherwise it is RevinedBy, a space and Username.
                if (UserId.ToString().Equals(VineAuthData.UserId))
                    return AppResources.RevinedByMe;

                return AppResources.RevinedBy + " " + Username;
            }
        }
    }
}
