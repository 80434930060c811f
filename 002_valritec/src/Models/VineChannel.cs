/*
 * Describes an explore channel from JSON and derives display values from it: an absolute icon URL
 * built on VINE_BASE_URL and brushes parsed from the font and background color strings through
 * ColorUtilities.
 */
using valritec.Utilities;
using jallevo;
using Newtonsoft.Json;
using System.Windows.Media;

namespace valritec.Models
{
    public class VineChannel
    {
        [JsonProperty("channel")]
        public string Channel
        {
            get;
            set;
        }

        [JsonProperty("channelId")]
        public int ChannelId
        {
            get;
            set;
        }

        [JsonProperty("retinaIconUrl")]
        public string ExploreIconUrl
        {
            get;
            set;
        }

        [JsonProperty("fontColor")]
        public string FontColor
        {
            get;
            set;
        }

        [JsonProperty("backgroundColor")]
        public string BackgroundColor
        {
            get;
            set;
        }

        public string ChannelUrl
        {
            get
            {
                // ExploreIconUrl comes from "retinaIconUrl" and is appended as a path; a null
                // value yields just the base URL, since concatenation treats null as empty.
                return VineConstants.VINE_BASE_URL + ExploreIconUrl;
            }
        }

        public Brush FontBrush
        {
            // Each read builds a new SolidColorBrush, so two reads return distinct instances.
            get { return new SolidColorBrush(ColorUtilities.ConvertStringToColor(FontColor)); }
        }

        public Brush BackgroundBrush
        {
            get { return new SolidColorBrush(ColorUtilities.ConvertStringToColor(BackgroundColor)); }
        }
    }
}
