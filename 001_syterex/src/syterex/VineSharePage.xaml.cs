using jallevo;
using jallevo.Resources;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using valritec.Models;
using syterex.Utilities;
using valritec.Utilities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using windows_phone.Social;

namespace syterex
{
    /// <summary>
	/// A vine share page
	/// </summary>
    public partial class VineSharePage : PhoneApplicationPage
    {
        private int _tweetLength;

        private VineTimelineRecord vine;

		/// <summary>
		/// The platform
		/// </summary>
        public SocialMediaPlatform Platform { get; set; }

		/// <summary>
		/// The referrer URL
		/// </summary>
        public string ReferrerUrl { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VineSharePage"/> class.
        /// </summary>
        public VineSharePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Is someone navigated to VineSharePage
        /// </summary>
        /// <param name="e">It contains the social media platform query string</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Navigation data is read only while vine is unset, so returning to a page instance
            // keeps the record it already has.
            if (vine == null) {
                vine = NavigationService.GetNavigationData() as VineTimelineRecord;
            }

            // Without a platform key or a record there is nothing to share, so the page goes
            // straight back.
            if (!NavigationContext.QueryString.Keys.Contains(VineConstants.KEY_PLATFORM) || vine == null)
			{
				// Navigate back if the navigating p doesn't specify the Social media platform
				NavigationService.GoBack();
			}
			else
			{
				// Enum.Parse throws if the query value is not a SocialMediaPlatform name.
				Platform = (SocialMediaPlatform)Enum.Parse (typeof(SocialMediaPlatform), NavigationContext.QueryString [VineConstants.KEY_PLATFORM]);

				switch(Platform)
				{
					case SocialMediaPlatform.Twitter:
	                Title.Text = AppResources.ShareOnTwitter;
						
					break;

	                case SocialMediaPlatform.Facebook:
	                Title.Text = AppResources.ShareOnFacebook;

					break;
				}

	            Description.Text = vine.Description;
	            // ThumbnailUrl must be an absolute URI, otherwise the Uri constructor throws.
	            Thumbnail.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(vine.ThumbnailUrl, UriKind.Absolute));

	            // Assumes the back stack is not empty; First throws on an empty stack.
	            ReferrerUrl = NavigationService.BackStack.First().Source.ToString();

	            // Space left for the user's text after the share URL and one separating space, e.g. a
	            // 23-character URL leaves 140 - 24 = 116. Set before the counter is first computed.
	            _tweetLength = 140 - (vine.ShareUrl.Length + 1); // Add one space
	            ToggleShareButton();

				Description.Focus ();

	            if (Platform == SocialMediaPlatform.Twitter)
	            {
	                tbCharactersLeft.Visibility = Visibility.Visible;
	            }
			}

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.Share;
            
			base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Share text has been changed, enable/disable share button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Description_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Deferred with BeginInvoke so the count is taken after the text box has finished
            // updating its Text.
            Dispatcher.BeginInvoke(() =>
            {
                ToggleShareButton();
            });
        }

        /// <summary>
        /// Toggle share button and update the characters left counter
        /// </summary>
        private void ToggleShareButton()
        {
           

            // Only Twitter has a length limit; for other platforms the share button is left
            // untouched here.
            if (Platform == SocialMediaPlatform.Twitter)
            {
                tbCharactersLeft.Text = (_tweetLength - Description.Text.Length).ToString();
                // The counter goes red once it drops below zero, i.e. the text is longer than the
                // space left.
                tbCharactersLeft.Foreground = new SolidColorBrush(ColorUtilities.ConvertStringToColor(int.Parse(tbCharactersLeft.Text) >= 0 ? "#555555" : "#FF0000"));

                var shareButtonEnabled = PostTextValidity(Description.Text);

                var btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;

                btn.IsEnabled = shareButtonEnabled;
            }
        }

        /// <summary>
        /// Sharing vine on Facebook and twitter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_AppBarSubmitButton(object sender, EventArgs e)
        {
            // The share button is disabled for the whole request so a second tap cannot send the
            // same share twice.
            Dispatcher.BeginInvoke(async () =>
            {
                ApplicationBarIconButton btn = (ApplicationBar.Buttons[0] as ApplicationBarIconButton);

				btn.IsEnabled = false;

                ProgressIndicator.Visibility = Visibility.Visible;
                ProgressIndicator.IsIndeterminate = true;

                switch (Platform)
				{

                case SocialMediaPlatform.Twitter:

                    VineBaseServerResponse<object> response = await VineNetworkController.ShareOnTwitter(vine.PostId.ToString(), Description.Text);

                    if (response != null)
                    {
                        // A null Success is treated as failure, the same as false.
                        if ((response.Success != null) && response.Success.Value)
                        {
                            NavigationService.GoBack();
                        }

                        else
                        {
                            MessageBox.Show( string.Format(AppResources.UnableToPostToSocial, "Twitter"), VineConstants.APP_NAME, MessageBoxButton.OK);
                        }

                    }
                    else
                    {
                        MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
                    }

                    
                    break;



					case SocialMediaPlatform.Facebook:
					VineBaseServerResponse<object> facebookResponse = await VineNetworkController.ShareOnFacebook (vine.PostId.ToString (), Description.Text);

                    // For Facebook a null response and a failed share both show the same message,
                    // without the separate no-response error used for Twitter.
                    if ((facebookResponse != null) && facebookResponse.Success.HasValue && facebookResponse.Success.Value)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        MessageBox.Show(string.Format(AppResources.UnableToPostToSocial, "Facebook"), VineConstants.APP_NAME, MessageBoxButton.OK);
                    }

					break;
				}

                btn.IsEnabled = true;
                ProgressIndicator.Visibility = Visibility.Collapsed;
            });
        }

		/// <summary>
		/// True if the post text is smaller than the maximum
		/// </summary>
		/// <returns><c>true</c>, if text validity was postted, <c>false</c> otherwise.</returns>
		/// <param name="postText">Post text.</param>
		private bool PostTextValidity(string postText)
		{
			// Equal to the limit is allowed, so a remaining count of exactly 0 still enables
			// sharing.
			return postText.Length <= _tweetLength;
		}
	}
}
