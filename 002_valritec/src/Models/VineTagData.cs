/*
 * A hashtag from JSON with derived display text and a navigation URL to that tag's timeline page.
 */
using GalaSoft.MvvmLight;
using jallevo;
using jallevo.Resources;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineTagData
    {
        [JsonProperty("tagId")]
        public long TagId
        {
            get;
            set;
        }

        [JsonProperty("tag")]
        public string Tag
        {
            get;
            set;
        }

        public string DisplayTag
        {
            get { return "#" + Tag; }
        }

        public string TagTargetUrl
        {
            get
            {
                // Tag is appended as is; for tag "cats" the result is URL_TAGS_TIMELINE_PAGE, "?",
                // KEY_TAG, "=" and then "cats".
                return VineConstants.URL_TAGS_TIMELINE_PAGE + "?" + VineConstants.KEY_TAG + "=" + Tag;
            }
        }
    }
}
