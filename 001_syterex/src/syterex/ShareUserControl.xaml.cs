/*
 * Lets the user edit a description and post it through the `objPlatform` field, with the progress
 * indicator shown while the post is in flight. On success the parent page navigates to
 * `ReferrerUrl`; on failure the response body is shown in a message box. Each text edit re-checks
 * the text against the platform, which shows or hides the too-long warning and enables or disables
 * the share button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hammock;
using Microsoft.Phone.Controls;
using jallevo;
using windows_phone.Social;


namespace syterex
{
    public partial class ShareUserControl : UserControl
    {

        /// <summary>
        /// Used both for posting and for validating text, so it must be set before any tap or text
        /// change.
        /// </summary>
        private Platform objPlatform;

        public SocialMediaPlatform Platform { get; set; }
        public string DescriptionText           { get; set; }
        public string ThumbUrl                 { get; set; }
        public string ShareUrl                 { get; set; }
        public Grid ParentLayoutRoot            { get; set; }
        public string ReferrerUrl               { get; set; }
        internal Page ParentPage                { get; set; }
        


        public ShareUserControl()
        {
            InitializeComponent();
        }

        private void Tap_Share(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ProgressIndicatorControl.Visibility = Visibility.Visible;
            ProgressIndicatorControl.IsIndeterminate = true;

            Dispatcher.BeginInvoke(() =>
            {
                // The text is HTML-encoded before posting, and the second argument is always
                // empty.
                objPlatform.Post(System.Net.HttpUtility.HtmlEncode(Description.Text), "");
            });
        }

        private void objShare_Posted(object sender, PostedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                ProgressIndicatorControl.IsIndeterminate = false;
                ProgressIndicatorControl.Visibility = Visibility.Collapsed;

                // Any status other than 200 OK, even another 2xx, counts as failure.
                if (e.PostResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    MessageBox.Show(e.PostResponse.Content, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
                else
                {
                    // `ReferrerUrl` must be non-null and may be relative or absolute.
                    ParentPage.NavigationService.Navigate(new Uri(ReferrerUrl, UriKind.RelativeOrAbsolute));
                }
            });
        }

        private void Description_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                ToggleShareButton();
            });
        }


        private void ToggleShareButton()
        {
            // One validity result drives both the warning and the button, so they never disagree.
            bool isTextValid = objPlatform.PostTextValidity(Description.Text);
			TweetTooLong.Visibility = isTextValid ? Visibility.Collapsed : Visibility.Visible;
			Share.IsEnabled = isTextValid;
        }

    }
}
