using System;
using System.Windows.Navigation;

namespace syterex.Utilities
{
    /// <summary>
    /// Pending data and the pending action live in static fields shared by every NavigationService,
    /// so only one of each can wait at a time. A second Navigate before the target page reads it
    /// overwrites the first.
    /// </summary>
    public static class NavigationExtension
    {
        private static object _navigationData;
        /// <summary>
        /// The action slot is separate from the data slot; reading one never clears the other.
        /// </summary>
        private static Action _action;

        /// <summary>
        /// Stores the data required for the next page and performs the navigation.
        /// </summary>
        /// <param name="service">The navigation service instance to use.</param>
        /// <param name="page">The page URI to navigate to.</param>
        /// <param name="obj">The data required by the next page we're navigating to.</param>
        public static void Navigate(this NavigationService service, string page, object obj)
        {
            _navigationData = obj;
            service.Navigate(new Uri(page, UriKind.Relative));
        }

        /// <summary>
        /// Gets the navigation data then wipes it clean to prevent other pages from using it.
        /// </summary>
        /// <param name="service">The navigation service instance being used.</param>
        /// <returns>The data used for the requested page.</returns>
        public static object GetNavigationData(this NavigationService service)
        {
            // Read once: a second call returns null until Navigate stores a new value.
            var data = _navigationData;
            _navigationData = null;
            return data;
        }


        /// <summary>
        /// Stores the action required for the next page and performs the navigation.
        /// </summary>
        /// <param name="service">The navigation service instance to use.</param>
        /// <param name="page">The page URI to navigate to.</param>
        /// <param name="action">The action required by the next page we're navigating to.</param>
        public static void Navigate(this NavigationService service, string page, Action action)
        {
            _action = action;
            service.Navigate(new Uri(page, UriKind.Relative));
        }

        /// <summary>
        /// Gets the action then wipes it clean to prevent other pages from using it.
        /// </summary>
        /// <param name="service">The navigation service instance being used.</param>
        /// <returns>The action used for the requested page.</returns>
        public static Action GetNavigationAction(this NavigationService service)
        {
            // Same read-once rule as GetNavigationData, applied to the action slot.
            var action = _action;
            _action = null;
            return action;
        }
    }
}
