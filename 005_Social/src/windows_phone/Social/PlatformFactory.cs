using System.Windows.Controls;

namespace windows_phone.Social
{
    /// <summary>
    /// Creates the platform for a network and keeps the one whose sign-in popup was opened last,
    /// so a page's Back key can close it.
    /// </summary>
    public static class PlatformFactory
    {
        internal static Platform CurrentPlatform;

        public static Platform CreatePlatform(SocialMediaPlatform platform, Grid layoutRoot, string consumerKey, string consumerKeySecret)
        {
            if (platform == SocialMediaPlatform.Twitter)
                return new PlatformTwitter(platform, layoutRoot, consumerKey, consumerKeySecret);
            return new PlatformFb(platform, layoutRoot, consumerKey, consumerKeySecret);
        }

        public static bool IsCurrentPopupOpen()
        {
            return CurrentPlatform != null && CurrentPlatform._popupLogin.IsOpen;
        }

        public static void DismissCurrentPopup()
        {
            if (CurrentPlatform != null)
                CurrentPlatform.DismissLogin();
        }
    }
}
