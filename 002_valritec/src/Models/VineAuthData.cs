/*
 * Keeps the signed-in user's key, username and user id in static properties backed by
 * IsolatedStorageSettings.ApplicationSettings. Key writes through to storage on each change and
 * lazily reads it back, while Username and UserId move between memory and storage only when
 * LoadAuthData or SaveAuthData is called. ResetAuthData removes all three stored entries with one
 * save.
 */
using System;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;
using jallevo;

namespace valritec.Models
{
    public class VineAuthData
    {
        [JsonProperty("username")]
        public static string Username
        {
            get;
            set;
        }

        [JsonProperty("userId")]
        public static string UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Cache for Key; null means not yet read, so the next get reloads from storage.
        /// </summary>
        private static string _key;

        [JsonProperty("key")]
        public static string Key
        {
            get
            {
                if (_key == null)
                    _key = GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_VINEAUTHDATA_KEY);
                return _key;
            }
            set
            {
                // Comparing against the getter loads the stored value first, so assigning the
                // value already stored skips a save.
                if(value!=Key)
                {
                    // Null deletes the stored entry rather than storing a null value; both
                    // branches save immediately, then the cache is updated.
                    if (value == null)
                        RemoveIsolatedStorageSettingsKey(VineConstants.KEY_VINEAUTHDATA_KEY, true);
                    else
                        SetIsolatedStorageSettingsKeyValue(VineConstants.KEY_VINEAUTHDATA_KEY, value, true);

                    _key = value;
                }
            }
        }

        private static T GetIsolatedStorageSettingsKeyValue<T>(string key)
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(key))
                return (T)settings[key];

            return default(T);
        }

        private static void SetIsolatedStorageSettingsKeyValue<T>(string key, T value, bool save)
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(key))
                settings[key] = value;
            else
                settings.Add(key, value);

            if(save)
            {
                // Any exception from Save is caught, so callers get no signal if the write does
                // not reach storage.
                try { settings.Save(); } catch{ }
            }
        }

        private static void RemoveIsolatedStorageSettingsKey(string key, bool save)
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(key))
                settings.Remove(key);

            if (save)
            {
                try { settings.Save(); }
                catch { }
            }
        }

        public static void ResetAuthData()
        {
            // Clearing the cache makes the next Key get reread storage, which by then has no entry
            // and yields null.
            _key = null;

            var settings = IsolatedStorageSettings.ApplicationSettings;
            // Saving is deferred to the single Save below; the Username and UserId properties keep
            // their in-memory values.
            RemoveIsolatedStorageSettingsKey(VineConstants.KEY_VINEAUTHDATA_KEY, false);
            RemoveIsolatedStorageSettingsKey(VineConstants.KEY_VINEAUTHDATA_USERNAME, false);
            RemoveIsolatedStorageSettingsKey(VineConstants.KEY_VINEAUTHDATA_USERID, false);

            try { settings.Save(); }
            catch { }
        }

        /// <summary>
        /// Must run before code that compares against UserId, such as the comment ownership and
        /// repost checks, or those compare against null.
        /// </summary>
        public static void LoadAuthData()
        {
            Username = GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_VINEAUTHDATA_USERNAME);
            UserId = GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_VINEAUTHDATA_USERID);
        }

        public static void SaveAuthData()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;

            // Writes the current values, nulls included, without saving each; Key's getter may
            // first load it from storage.
            SetIsolatedStorageSettingsKeyValue(VineConstants.KEY_VINEAUTHDATA_KEY, Key, false);
            SetIsolatedStorageSettingsKeyValue(VineConstants.KEY_VINEAUTHDATA_USERNAME, Username, false);
            SetIsolatedStorageSettingsKeyValue(VineConstants.KEY_VINEAUTHDATA_USERID, UserId, false);

            try { settings.Save(); }
            catch { }
        }
    }
}
