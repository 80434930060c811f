/*
 * Json.NET wrapper holding the VineTagData records of a tag response.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace valritec.Models
{
    public class VineUserTags
    {
        [JsonProperty("records")]
        public ObservableCollection<VineTagData> UserTags { get; set; }
    }
}
