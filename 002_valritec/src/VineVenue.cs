/*
 * Maps a category image URL to a local venue icon path by searching the URL for known keywords.
 * The constructor fills a keyword-to-path dictionary, and Match strips a fixed-length prefix from
 * the URL, then returns the icon of the first keyword found in the rest.
 */
using System;
using System.Collections.Generic;

namespace valritec
{
    public class VineVenue
    {
        /// <summary>
        /// Keys are lowercase keywords; several share one image, such as vine and verse, or event
        /// and entertainment.
        /// </summary>
        private Dictionary<string, string> iconMap = new Dictionary<string, string>();
        public VineVenue()
        {
            
            iconMap.Add("vine", "/Assets/Graphic Images/ic_feed_venue_vine.png");
            iconMap.Add("verse", "/Assets/Graphic Images/ic_feed_venue_vine.png");
            iconMap.Add("twitter","/Assets/Graphic Images/ic_feed_venue_twitter.png");
            iconMap.Add("square", "/Assets/Graphic Images/ic_feed_venue_squarespace.png");
            iconMap.Add("jetsetter","/Assets/Graphic Images/ic_feed_venue_jetsetter.png");
            iconMap.Add("gilt", "/Assets/Graphic Images/ic_feed_venue_gilt.png");
            iconMap.Add("facebook","/Assets/Graphic Images/ic_feed_venue_facebook.png");
            iconMap.Add("ebay","/Assets/Graphic Images/ic_feed_venue_ebay.png");
            iconMap.Add("human", "/Assets/Graphic Images/ic_feed_venue_bighuman.png");
            iconMap.Add("entertainment","/Assets/Graphic Images/ic_feed_venue_entertainment.png");
            iconMap.Add("education","/Assets/Graphic Images/ic_feed_venue_university.png");
            iconMap.Add("event","/Assets/Graphic Images/ic_feed_venue_entertainment.png");
            iconMap.Add("food", "/Assets/Graphic Images/ic_feed_venue_restaurant.png");
            iconMap.Add("home", "/Assets/Graphic Images/ic_feed_venue_residential.png");
            iconMap.Add("nightlife","/Assets/Graphic Images/ic_feed_venue_nightlife.png");
            iconMap.Add("parks","/Assets/Graphic Images/ic_feed_venue_nature.png");
            iconMap.Add("travel", "/Assets/Graphic Images/ic_feed_venue_travel.png");
            iconMap.Add("shops","/Assets/Graphic Images/ic_feed_venue_shop.png");
            iconMap.Add("tech","/Assets/Graphic Images/ic_feed_venue_office.png");
        }
        public string Match(string categoryImageUrl)
        {
            // Stays empty when no keyword matches, so callers get "" rather than null for a
            // non-empty URL.
            string strIcon="";
            //need to get the substring of the category image url
            if (categoryImageUrl == null || categoryImageUrl.Length == 0) { return categoryImageUrl; }
            // Drops the first 21 characters, so a non-empty URL shorter than 21 characters throws
            // ArgumentOutOfRangeException.
            string catImage = categoryImageUrl.Remove(0, 21);
            // When several keywords occur, the first one met in enumeration order wins.
            foreach(KeyValuePair<string, string> entry in iconMap)
            {
                // IndexOf(string) is case-sensitive, so "Food" in the URL does not match the key
                // "food".
                if (catImage.IndexOf(entry.Key) != -1)
                {
                    strIcon= entry.Value;
                    break; 
                }
            }
            return strIcon; 
        }
    }
}
