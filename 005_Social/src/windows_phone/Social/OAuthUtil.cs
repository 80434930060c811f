/*
 * Helpers for the OAuth code: parsing an ampersand-separated name=value response into a
 * dictionary, and reading, writing and clearing values kept in the phone's isolated-storage
 * application settings. The platform overloads put the platform's enum name before the key, so
 * each network keeps its own value under the same key, for example Twitter plus "Key" becoming
 * "TwitterKey". Every write and removal is saved at once.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Linq;
using Newtonsoft.Json;
using Hammock.Authentication.OAuth;
using Hammock;
using Hammock.Web;
using System.Web;
using System.Net.Http;

namespace windows_phone.Social
{
    public class OAuthUtil
    {
        
        /// <summary>
        /// Splits on '&amp;' and drops pieces without '='; each key loses any '?', and only the
        /// text between the first and second '=' is kept and URL-decoded as the value. For example
        /// "?a=x%20y&amp;b" gives {a: "x y"}. A repeated key makes Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string, string> GetQueryParameters(string response)
        { 
            var parameters = new Dictionary<string, string>();
            var name_values = response.Split('&');
            foreach (string name_value in name_values)
            {
                if (name_value.Contains("=")) 
                {
                    var pair = name_value.Split('=');
                    if (pair[0].Contains("?")){ pair[0] = pair[0].Replace("?", ""); }
                    parameters.Add(pair[0], System.Web.HttpUtility.UrlDecode(pair[1]));
                }
            }
            return parameters;
        }
        
        /// <summary>
        /// Gets the value from the application settings.
        /// </summary>
        public static T GetIsolatedStorageSettingsKeyValue<T>(string key)
        {
            // Returns default(T) when the key is absent; a stored value of another type makes the
            // cast throw.
            return (IsolatedStorageSettings.ApplicationSettings.Contains(key)) ? (T)IsolatedStorageSettings.ApplicationSettings[key] : default(T); 
        }

        /// <summary>
        /// Gets the value from the application settings. This method is overloaded to keep keys unique when supporting multiple platforms.
        /// </summary>
        public static T GetIsolatedStorageSettingsKeyValue<T>(SocialMediaPlatform platform, string key)
        {
            // The key is the enum name followed by key, so it matches only values stored under
            // that combined string.
            return (IsolatedStorageSettings.ApplicationSettings.Contains(platform + key)) ? (T)IsolatedStorageSettings.ApplicationSettings[platform + key] : default(T);
        }

        /// <summary>
        /// Clears the key value.
        /// </summary>
        /// <param name="key">Key.</param>
        public static void ClearIsolatedStorageSettingsKeyValue(SocialMediaPlatform platform, string key)
        {
            // A missing key is a no-op and triggers no save.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(platform + key))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(platform + key);
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// Sets the value into the application settings.
        /// </summary>
        public static void SetIsolatedStorageSettingsKeyValue<T>(string key, T value)
        { 
            // Adds or overwrites, then saves. There is no platform overload, so a value meant for
            // the platform getters must be stored under the already-prefixed key.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key)) {
                IsolatedStorageSettings.ApplicationSettings[key] = value; }
            else { IsolatedStorageSettings.ApplicationSettings.Add(key, value); }

            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }      
}
