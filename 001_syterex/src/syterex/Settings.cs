/*
 * Holds static application settings, some persisted in isolated storage application settings and
 * some kept only in memory. The mute flag, the hide-sensitive-content flag and the per-user
 * first-run set are loaded lazily on first read and then served from their backing fields. The
 * mute and first-run writers update the cache, write the dictionary entry and call Save, and they
 * swallow any save failure. Hide-sensitive-content changes only the cache until
 * SaveHideSensitiveContent is called, and HideSensitiveContentChanged tells whether a save is
 * pending. Bandwidth, sync, audio storage and microphone buffer values are never persisted, so
 * they return to their defaults on each launch.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using valritec.Models;
using jallevo;

namespace syterex
{
    class Settings
    {
        #region Mute
        /// <summary>
        /// Null until MUTE_STATE is first read; after that the stored value is not read again.
        /// </summary>
        private static bool? _muteState = null;
        public static bool MUTE_STATE
        {
            get
            {
                if (!_muteState.HasValue)
                {
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(VineConstants.KEY_SETTINGSDATA_MUTE))
                    {
                        // The cast throws InvalidCastException if the stored value is not a bool.
                        _muteState = (bool)IsolatedStorageSettings.ApplicationSettings[VineConstants.KEY_SETTINGSDATA_MUTE];
                    }
                    else
                    {
                        _muteState = false; // default to audio on
                    }
                }

                return _muteState.Value;
            }
        }
        #endregion

        #region First Run
        /// <summary>
        /// Set of user ids that have finished the first run, shared by every account on the device.
        /// </summary>
        private static HashSet<String> _firstRun = null;
        public static bool IsFirstRun
        {
            get
            {
                // The load happens only when the key exists; otherwise the field stays null and
                // the load is retried on the next read. The as cast gives null if the stored
                // object is not a HashSet<String>.
                if (_firstRun == null && IsolatedStorageSettings.ApplicationSettings.Contains(VineConstants.KEY_SETTINGSDATA_FIRST_RUN))
                    _firstRun = IsolatedStorageSettings.ApplicationSettings[VineConstants.KEY_SETTINGSDATA_FIRST_RUN] as HashSet<String>;

                // For example, after DoneFirstRun for user A, user A gets false while user B still
                // gets true.
                return _firstRun == null || !_firstRun.Contains(VineAuthData.UserId);
            }
        }

        internal static void DoneFirstRun()
        {
            if (_firstRun == null)
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(VineConstants.KEY_SETTINGSDATA_FIRST_RUN))
                    _firstRun = IsolatedStorageSettings.ApplicationSettings[VineConstants.KEY_SETTINGSDATA_FIRST_RUN] as HashSet<String>;

                else
                    _firstRun = new HashSet<String>();
            }

            // HashSet.Add ignores duplicates, so calling this twice for the same user does no
            // harm.
            _firstRun.Add(VineAuthData.UserId);

            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(VineConstants.KEY_SETTINGSDATA_FIRST_RUN))
                settings[VineConstants.KEY_SETTINGSDATA_FIRST_RUN] = _firstRun;

            else
                settings.Add(VineConstants.KEY_SETTINGSDATA_FIRST_RUN, _firstRun);

            // If the save fails, the in-memory set still holds the user, so IsFirstRun stays false
            // for the rest of the session.
            try
            {
                settings.Save();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Reading MUTE_STATE first loads the stored value before it is negated; for example,
        /// stored false becomes true. If the save fails, the cache flips back, while the dictionary
        /// entry keeps the new value.
        /// </summary>
        internal static void ToggleMuteState()
        {
            // save to persisted data
            _muteState = !MUTE_STATE;
            var settings = IsolatedStorageSettings.ApplicationSettings;
            // _muteState has a value here, so it is boxed as a plain bool that the cast in
            // MUTE_STATE can read back.
            if (settings.Contains(VineConstants.KEY_SETTINGSDATA_MUTE))
                settings[VineConstants.KEY_SETTINGSDATA_MUTE] = _muteState;

            else
                settings.Add(VineConstants.KEY_SETTINGSDATA_MUTE, _muteState);

            try
            {
                settings.Save();
            }
            catch { _muteState = !_muteState; }
        }

        #region Video Quality
        public enum Bandwidth
        {
            Low,
            High
        }

        /// <summary>
        /// This is a public mutable field and is not persisted, so it is High at every launch.
        /// </summary>
        public static Bandwidth BANDWIDTH = Bandwidth.High;
        #endregion

        #region Sensitive Content
        private static bool? _hideSensitiveContent = null;
        public static bool HideSensitiveContent
        {
            get
            {
                // Same lazy load as the mute flag: the first read fills the cache from storage, or
                // with false if nothing is stored.
                if (!_hideSensitiveContent.HasValue)
                {
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(VineConstants.KEY_HIDESENSITIVEDATA))
                    {
                        _hideSensitiveContent = (bool)IsolatedStorageSettings.ApplicationSettings[VineConstants.KEY_HIDESENSITIVEDATA];
                    }
                    else
                    {
                        _hideSensitiveContent = false; // default to showing sensitive content
                    }
                }

                return _hideSensitiveContent.Value;
            }
            // Writes only the cache; nothing reaches storage until SaveHideSensitiveContent is
            // called.
            set { _hideSensitiveContent = value; }
        }

        internal static void ToggleHideSensitiveContentState()
        {
            HideSensitiveContent = !HideSensitiveContent;
        }

        internal static bool HideSensitiveContentChanged()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            // Returns true when nothing is stored, even if the cache holds the default false.
            // Otherwise it compares the two values; for example, stored false with cached true
            // gives true.
            return !settings.Contains(VineConstants.KEY_HIDESENSITIVEDATA)
                || ((bool)settings[VineConstants.KEY_HIDESENSITIVEDATA] != HideSensitiveContent);
        }

        internal static void SaveHideSensitiveContent()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(VineConstants.KEY_HIDESENSITIVEDATA))
                settings[VineConstants.KEY_HIDESENSITIVEDATA] = HideSensitiveContent;
            else
                settings.Add(VineConstants.KEY_HIDESENSITIVEDATA, HideSensitiveContent);

            try
            {
                settings.Save();
            }
            catch
            {
                // On a failed save the cache is inverted, while the dictionary entry keeps the
                // value just assigned.
                _hideSensitiveContent = !HideSensitiveContent;
            }
        }
        #endregion
        #region Settings For Audio/Video Sync

        /// <summary>
        /// Kept in memory only; it starts as TimestampBasedOnPreviousVideo at each launch.
        /// </summary>
        private static AVSyncTimestamp _sync = AVSyncTimestamp.TimestampBasedOnPreviousVideo;

        public static AVSyncTimestamp Sync
        {
            get { return _sync; }
            set { _sync = value; }
        }


        private static bool _useMemoryStreamForAudio = true;

        /// <summary>
        /// On some phones, creating a single large memory stream to store the audio Frames gives 
        /// an Out Of Memory exception. Set this to false to use files on the file system instead. 
        /// Using the file system is slower since data has to be written to disk. Using the file 
        /// system can result in the audio getting out of sync.
        /// </summary>
        public static bool UseMemoryStreamForAudio
        {
            get { return _useMemoryStreamForAudio; }
            set { _useMemoryStreamForAudio = value; }
        }


        /// <summary>
        /// Kept in memory only; it starts at 1000 at each launch, and the setter accepts any int.
        /// </summary>
        private static int _microphoneBufferDuration = 1000;

        public static int MicrophoneBufferDuration
        {
            get { return _microphoneBufferDuration; }
            set { _microphoneBufferDuration = value; }
        }


        #endregion
    }
}
