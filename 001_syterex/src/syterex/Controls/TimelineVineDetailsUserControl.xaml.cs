/*
 * The header of a timeline item. Tapping the avatar finds the hosting Page and navigates to the
 * profile page, with the bound VineTimelineRecord's UserId in the query string.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using jallevo;

namespace syterex.Controls
{
    public partial class TimelineVineDetailsUserControl : UserControl
    {
        public TimelineVineDetailsUserControl()
        {
            InitializeComponent();
        }

        private void Tap_AvatarUrl(object sender, GestureEventArgs e)
        {
            VineTimelineRecord model = (sender as FrameworkElement).DataContext as VineTimelineRecord;

            // The control has no direct reference to its page, so it finds the page by walking up
            // the visual tree from itself.
            var page = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            page.NavigationService.Navigate(new Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + model.UserId, UriKind.Relative));
        }
    }
}
