/*
 * Code-behind for a row in a people-search list, bound to a VineUserData item. Tapping the row
 * opens that user's profile page. Tapping the follow control sends a follow or unfollow request
 * through VineNetworkController. On success it updates the item's Following and FollowRequested
 * flags, so the bound view shows the new state.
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
    public partial class SearchPeopleUserControl : UserControl
    {
        public SearchPeopleUserControl()
        {
            InitializeComponent();
        }

        void Tap_UserClicked(object sender, GestureEventArgs e)
        {
            VineUserData viewModel = (sender as FrameworkElement).DataContext as VineUserData;

            // Both handlers walk up the visual tree to the hosting Page to reach its
            // NavigationService. The profile page gets the user id from the query string.
            var page = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            page.NavigationService.Navigate(new Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + viewModel.UserId, UriKind.Relative));
        }

        private bool _processingClick = false;
        async void Tap_FollowClicked(object sender, GestureEventArgs e)
        {
            // Marking the tap handled stops it bubbling on to Tap handlers further up the visual
            // tree.
            e.Handled = true;

            // Taps are ignored while a request is still being awaited, so repeated taps cannot
            // send duplicate follow or unfollow calls.
            if (_processingClick)
                return;
            _processingClick = true;

            VineUserData viewModel = (sender as FrameworkElement).DataContext as VineUserData;

            // The unfollow branch runs only when IsFollowing is true and IsFollowingRequested is
            // false. When both are true, no request is sent and the flags stay as they are.
            if (!viewModel.IsFollowing)
            {
                // The user is not following. The user wants to follow them.
                var response = await VineNetworkController.FollowUser(viewModel.UserId.ToString());
                if (response != null && response.Success == true)
                {
                    viewModel.Following = 1;
                    // A private account also gets FollowRequested set alongside Following.
                    if (viewModel.IsPrivate)
                        viewModel.FollowRequested = 1;
                }
                else
                    MessageBox.Show(jallevo.Resources.AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else if (!viewModel.IsFollowingRequested)
            {
                // They're already following. The user wants to unfollow.
                var response = await VineNetworkController.UnfollowUser(viewModel.UserId.ToString());
                if (response != null && response.Success == true)
                {
                    viewModel.Following = 0;
                    viewModel.FollowRequested = 0;
                }
                else
                    MessageBox.Show(jallevo.Resources.AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }

            _processingClick = false;
        }
    }
}
