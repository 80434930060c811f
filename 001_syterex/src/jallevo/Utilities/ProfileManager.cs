using System;
using System.Threading.Tasks;
using valritec.Models;
using valritec.Utilities;

namespace jallevo.Utilities
{
    /// <summary>
    /// Single shared instance that caches whether the signed-in user has posted.
    /// </summary>
    class ProfileManager
    {
        private static readonly ProfileManager _instance = new ProfileManager();
        public static ProfileManager Instance { get { return _instance; } }

        /// <summary>
        /// Null means not yet known. It stays null after a failed profile request, so the next call
        /// retries.
        /// </summary>
        private bool? _hasPosted = null;

        public void UserLoggedOut()
        {
            // Cleared so the next account's post count is fetched fresh.
            _hasPosted = null;
        }

        /// <summary>
        /// Fetches the profile on every call. A failed or empty response reads as not connected.
        /// </summary>
        public async Task<bool> IsTwitterConnected()
        {
            var response = await VineNetworkController.GetMyProfile(true);
            return (response != null && response.Success == true && response.Data != null) ? response.Data.TwitterConnected : false;
        }

        public async Task<bool> IsFacebookConnected()
        {
            var response = await VineNetworkController.GetMyProfile(false);
            return (response != null && response.Success == true && response.Data != null) ? response.Data.FacebookConnected : false;
        }

        public async Task DetermineIfUserHasPosted()
        {
            if (_hasPosted.HasValue)
                return;
            var response = await VineNetworkController.GetMyProfile(false);

            if (response != null && response.Success == true && response.Data != null)
                _hasPosted = response.Data.PostCount > 0;
        }

        public bool HasPosted()
        {
            // Reports false until DetermineIfUserHasPosted has succeeded.
            return _hasPosted.HasValue ? _hasPosted.Value : false;
        }
    }
}
