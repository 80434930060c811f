using valritec.Models;

namespace valritec.Utilities
{
    /// <summary>
    /// What the requests take from the session without being given it: the signed-in user and
    /// that user's profile once fetched.
    /// </summary>
    public static class VineImplicitCache
    {
        private static VineProfileData _profileData;
        private static string _profileUserId;

        public static string userId
        {
            get { return VineAuthData.UserId; }
        }

        /// <summary>
        /// The profile belongs to the user it was fetched for, so it reads null once another user
        /// signs in.
        /// </summary>
        public static VineProfileData profileData
        {
            get { return _profileUserId == userId ? _profileData : null; }
            set
            {
                _profileData = value;
                _profileUserId = userId;
            }
        }
    }
}
