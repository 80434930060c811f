/*
 * Models a page of activity records from JSON plus a caller-filled CombinedRecords list that
 * drives the display flags. NetworkFailed is inferred from a missing records array. HasActivities
 * and NewestDatetime both read CombinedRecords, which has no JSON mapping, so it must be assigned
 * before either is read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineActivityData
    {
        public bool NetworkFailed
        {
            get
            {
                // True whenever ActivityRecords is null, for example when the JSON had no
                // "records" field or the object was never deserialized.
                return (ActivityRecords == null);
            }
        }

        [JsonProperty("count")]
        public int? Count
        {
            get;
            set;
        }

        [JsonProperty("size")]
        public int? Size
        {
            get;
            set;
        }

        [JsonProperty("records")]
        public ObservableCollection<VineActivityRecord> ActivityRecords
        {
            get;
            set;
        }

        public ObservableCollection<VineActivityRecord> CombinedRecords
        {
            get;
            set;
        }

        public bool HasActivities
        {
            get
            {
                // A failed load counts as having activities; otherwise a null CombinedRecords
                // throws NullReferenceException here.
                if (NetworkFailed)
                    return true;
                return CombinedRecords.Count > 0;
            }
        }

        /// <summary>
        /// The latest Created of CombinedRecords, whose follow requests come first; an empty list
        /// yields the fixed fallback date.
        /// </summary>
        public DateTime NewestDatetime
        {
            get
            {
                var newestDateTime = new DateTime(2013, 8, 28, 8, 30, 0);
                // Example: records created at 09:00 and 10:30 give 10:30; an empty list keeps the
                // fixed fallback value.
                if (CombinedRecords.Count > 0)
                    newestDateTime = CombinedRecords.Max(r => r.Created);
                return newestDateTime;
            }
        }

        public bool HasFollowRequests
        {
            get;
            set;
        }
    }
}
