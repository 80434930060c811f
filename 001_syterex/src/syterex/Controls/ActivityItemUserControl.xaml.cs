/*
 * Turns taps on one activity-list row into page navigation or follow-request actions, chosen by
 * the row's bound VineActivityRecord. Each handler reads the record from the tapped element's
 * DataContext and finds the hosting Page in the visual tree to navigate. Follow-request rows open
 * the requester's profile on a cell tap, while other rows open the post on a post tap. Approve and
 * decline send the answer to the server and then reload the enclosing VineActivityUserControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace syterex.Controls
{
    public partial class ActivityItemUserControl : UserControl
    {
        public ActivityItemUserControl()
        {
            InitializeComponent();
        }

        private void Tap_Avatar(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VineActivityRecord val = (sender as FrameworkElement).DataContext as VineActivityRecord;

            // The control has no navigation service of its own, so the Page ancestor's service is
            // used.
            Page parentPage = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            parentPage.NavigationService.Navigate(new Uri(val.UserProfileUrl, UriKind.Relative));

            // Marking the routed tap handled keeps ancestor elements' tap handlers from also
            // acting on it.
            e.Handled = true;
        }

        private void Tap_Post(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            VineActivityRecord val = element.DataContext as VineActivityRecord;

            // Follow-request rows and rows with no post id leave the tap unhandled, so it keeps
            // bubbling to ancestor handlers such as a cell tap.
            if (val != null && val.NotificationTypeId != VineConstants.NotificationTypes.FOLLOW_REQUEST)
            {
                if (val.PostId > 0)
                {
                    Page parentPage = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
                    parentPage.NavigationService.Navigate(new Uri(val.ViewPostUrl, UriKind.Relative));

                    e.Handled = true;
                }
            }
        }

        private void Tap_Cell(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VineActivityRecord val = (sender as FrameworkElement).DataContext as VineActivityRecord;

            // Only follow-request rows respond here; for any other row the tap passes on
            // unhandled.
            if (val != null && val.NotificationTypeId == VineConstants.NotificationTypes.FOLLOW_REQUEST)
            {
                Page parentPage = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
                parentPage.NavigationService.Navigate(new Uri(val.UserProfileUrl, UriKind.Relative));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Approves or declines the follow request of the row, then the activity list is read
        /// again without it.
        /// </summary>
        private async void Tap_Approve(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Handled is set before the first await because the routed event finishes bubbling
            // once the handler yields; setting it afterwards would come too late.
            e.Handled = true;
            VineActivityRecord val = (sender as FrameworkElement).DataContext as VineActivityRecord;
            await VineNetworkController.ApproveFollowRequest(val.UserId.ToString());
            // The list is reloaded only after the server call completes, so the answered request
            // is no longer in the result.
            await (PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(VineActivityUserControl)) as VineActivityUserControl).LoadActivity();
        }

        private async void Tap_Decline(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Set before the await, for the same reason as in Tap_Approve.
            e.Handled = true;
            VineActivityRecord val = (sender as FrameworkElement).DataContext as VineActivityRecord;
            await VineNetworkController.DeclineFollowRequest(val.UserId.ToString());
            await (PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(VineActivityUserControl)) as VineActivityUserControl).LoadActivity();
        }
    }
}
