using jallevo.Resources;

namespace jallevo
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// One instance is created when the class is first used and shared by every caller.
        /// </summary>
        private static AppResources _localizedResources = new AppResources();

        /// <summary>
        /// Read-only property: callers always get the same shared instance.
        /// </summary>
        public static AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
