/*
 * Holds the "records" array of a timeline JSON payload as TileTimelineRecord items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace valritec.Models
{
    public class TileTimelineData
    {
        [JsonProperty("records")]
        public IEnumerable<TileTimelineRecord> Records
        {
            get;
            set;
        }
    }
}
