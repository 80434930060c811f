/*
 * Json.NET models for a post's revines: the revine records carry no fields of their own, and the
 * displayed count text is built from the inherited _count.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using valritec.Utilities;
using jallevo.Resources;

namespace valritec.Models
{
    public class VineTimelineRevine
    {
    }

    public class VineTimelineRevines : VineTimelineCollectionModel
    {
        [JsonProperty("records")]
        public ObservableCollection<VineTimelineRevine> Records { get; set; }

        /// <summary>
        /// Zero gives empty text, one the singular Revine text, and anything else the plural with a
        /// trailing space; e.g. 3 gives the formatted 3, a space, the plural text and a space. A
        /// null _count fails both equality tests and takes the plural branch.
        /// </summary>
        public override string FormattedCount
        {
            get
            {
                if (this._count == 0)
                {
                    return "";
                }

                if (this._count == 1)
                {
                    return ((long?)this._count).FormatNumberForDisplay() + " " + AppResources.Revine;
                }
                else
                {
                    return ((long?)this._count).FormatNumberForDisplay() + " " + AppResources.Revines + " ";
                }
            }
        }
    }
}
