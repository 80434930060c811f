/*
 * A link control under a timeline item that opens the comment page for the bound
 * VineTimelineRecord. Pressing the text switches it to a dark gray brush as press feedback.
 * Releasing the text or leaving it restores the light gray brush. A tap then navigates to the
 * comment page without opening the keyboard.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using jallevo;

namespace syterex.Controls
{
    public partial class TimelineSeeOlderCommentsUserControl : UserControl
    {
        public TimelineSeeOlderCommentsUserControl()
        {
            InitializeComponent();
        }

        void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
                textBlock.Foreground = (SolidColorBrush)Application.Current.Resources["VineDarkGrayBrush"];
        }

        void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
                textBlock.Foreground = (SolidColorBrush)Application.Current.Resources["VineLightGrayTextBrush"];
        }

        void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the text while it is pressed gets the same reset as a release, so the dark
            // colour does not stick. Null args are passed because the Up handler never reads them.
            TextBlock_MouseLeftButtonUp(sender, null);
        }

        void ShowComments(object sender, bool showKeyboard)
        {
            var element = sender as FrameworkElement;
            var model = element.DataContext as VineTimelineRecord;

            var page = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            // The showKeyboard flag is written into the query string as True or False. The record
            // itself is passed along with the address.
            page.NavigationService.Navigate(VineConstants.URL_VINE_COMMENT_PAGE + "?" + VineConstants.KEY_SHOW_KEYBOARD + "=" + showKeyboard,
                                            model);
        }

        private void Tap_ShowOlderComments(object sender, GestureEventArgs e)
        {
            ShowComments(sender, false);
        }
    }
}
