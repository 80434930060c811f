/*
 * Json.NET models for a post's likes: each like holds a username and an id, and the list comes
 * from "records", next to the Count inherited from the shared collection model.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using valritec.Utilities;

namespace valritec.Models
{
    public class VineTimelineLike
    {
        [JsonProperty("username")]
        public string UserName { get; set; }
        [JsonProperty("likeid")]
        public long LikeId { get; set; }
    }

    public class VineTimelineLikes : VineTimelineCollectionModel
    {
        [JsonProperty("records")]
        public ObservableCollection<VineTimelineLike> Like { get; set; }
    }

}
