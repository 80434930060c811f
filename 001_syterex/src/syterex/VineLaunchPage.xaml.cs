using System;

using Microsoft.Phone.Controls;

using jallevo;
using valritec.Models;
using System.Windows;
using jallevo.Utilities;
using jallevo.Resources;
using windows_phone.Social;
using valritec.Utilities;

namespace syterex
{
    public partial class VineLaunchPage : PhoneApplicationPage
    {
        private bool _localizationAdjusted = false;

        public VineLaunchPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every arrival, including a back navigation from a later page, so the order is
        /// fixed: clear the back stack, localize, mark the user logged out, restore the stored
        /// Twitter tokens, then either leave for the main feed or show the splash.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // This app's launch page should not be part of the back navigation stack on any subsequent pages
            while (NavigationService.CanGoBack)
                NavigationService.RemoveBackEntry();

            // Runs on the first visit only; swapping the runs again on a later visit would restore
            // the original word order.
            if (!_localizationAdjusted)
            {
                PerformLocalizationAdjustments();
                _localizationAdjusted = true;
            }

            // update the profile manager that the user is no longer logged in
            ProfileManager.Instance.UserLoggedOut();

            // firstly, try restoring the twitter auth data if it exists; if it doesn't, we're kinda screwed because we would normally have stored in at the VineSignupTwitterPage1
            // but if they had logged into vine before, we won't necessarily need it server-side
            if (OAuthUtil.GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_TWITTERAUTHDATA_ACCESSTOKEN) != null)
            {
                // The secret is read without its own null check, so it may be null when only the
                // token was stored.
                VineTwitterAuthData.AccessToken = OAuthUtil.GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_TWITTERAUTHDATA_ACCESSTOKEN);
                VineTwitterAuthData.AccessTokenSecret = OAuthUtil.GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_TWITTERAUTHDATA_ACCESSTOKENSECRET);
            }

            // if there's data already existing, go directly to the main page
            if (OAuthUtil.GetIsolatedStorageSettingsKeyValue<string>(VineConstants.KEY_VINEAUTHDATA_KEY) != null)
                NavigationService.Navigate(new Uri(VineConstants.URL_VINE_MAIN_PAGE, UriKind.Relative));
            else
            {
                // otherwise display the layout and the video splash screen (forging strong memories)
                LayoutRoot.Visibility = Visibility.Visible;

                // The source is set only once, so coming back to the page reuses the loaded video
                // instead of reloading it.
                if (VideoSplash.Source == null)
                    VideoSplash.Source = new Uri(VineConstants.VINE_SPLASH_SCREEN_VIDEO, UriKind.RelativeOrAbsolute);
            }

            // Called last, after the page has already started navigating away when a stored
            // session exists.
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// The German localization at the very least requires some specific adjustments to be made that don't fit the general workflow
        /// The runtime restrictions on FontSize are especially tedious.
        /// </summary>
        private void PerformLocalizationAdjustments()
        {
            // An empty or "0" value means this language keeps the default layout; any other value
            // must parse as an int, or int.Parse throws while the page is being navigated to.
            if (!String.IsNullOrEmpty(AppResources.Z_LAUNCH_PAGE_TWITTER_TEXT_OFFSET) && AppResources.Z_LAUNCH_PAGE_TWITTER_TEXT_OFFSET != "0")
                this.TwitterLoginTextBlock.Margin = new Thickness(int.Parse(AppResources.Z_LAUNCH_PAGE_TWITTER_TEXT_OFFSET), 0, 0, 0);

            if (!String.IsNullOrEmpty(AppResources.Z_LAUNCH_PAGE_EMAIL_SIGNIN_TEXT_OFFSET) && AppResources.Z_LAUNCH_PAGE_EMAIL_SIGNIN_TEXT_OFFSET != "0")
                this.EmailLoginTextBlock.Margin = new Thickness(int.Parse(AppResources.Z_LAUNCH_PAGE_EMAIL_SIGNIN_TEXT_OFFSET), 0, 0, 0);

            // Any value other than empty or "0" flips the two runs of both buttons, e.g. "Sign in
            // with" / "Twitter" becomes "Twitter" / "Sign in with" for languages that put the noun
            // first.
            if (!String.IsNullOrEmpty(AppResources.Z_LAUNCH_PAGE_REVERSE_WORD_ORDER) && AppResources.Z_LAUNCH_PAGE_REVERSE_WORD_ORDER != "0")
            {
                LocalizationUtilities.SwapStrings(this.TwitterLoginFirstString, this.TwitterLoginSecondString);
                LocalizationUtilities.SwapStrings(this.EmailSignupFirstString, this.EmailSignupSecondString);
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Stops the splash so it does not keep playing while another page is shown.
            this.VideoSplash.Stop();

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// The XAML has no loop setting, so looping comes from this MediaEnded handler rewinding to
        /// zero and playing again.
        /// </summary>
        private void Restart_Media(object sender, RoutedEventArgs e)
        {
            // Restart the Position to zero. Then call Play
            this.VideoSplash.Position = TimeSpan.Zero;
            this.VideoSplash.Play();
        }

        /// <summary>
        /// Signing in and first signing up with Twitter use the same login page; the query flag
        /// marks the Twitter path.
        /// </summary>
        private void Tap_SigninWithTwitter(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // We don't know here whether they've logged into Vine in the past, so we'll just go through the motions makes us happy.
            // Vine don't seem to care.
            this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_LOGIN_PAGE + "?" + VineConstants.QS_ISTWITTERLOGIN, UriKind.Relative));
        }

        private void Tap_SignupWithEmail(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_SIGNUP_PAGE1, UriKind.Relative));
        }
    }
}
