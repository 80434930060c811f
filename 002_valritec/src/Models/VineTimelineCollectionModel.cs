/*
 * Base view model holding a count read from JSON and producing a localized "N people" label from
 * it.
 */
using GalaSoft.MvvmLight;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineTimelineCollectionModel : ViewModelBase
    {
        protected int? _count;

        [JsonProperty("count")]
        public int? Count
        { 
            get { return _count; }
            set { _count = value; }
        }

        public virtual string FormattedCount
        {
            get
            {
                // A count of 1 gives no label; 1200 gives the formatted number, a space, then
                // AppResources.People. Null goes to the formatter unchanged.
                if (_count == 1)
                    return "";
                return StringUtilities.FormatNumberForDisplay((long?)_count) + " " + AppResources.People;
            }
        }
    }
}
