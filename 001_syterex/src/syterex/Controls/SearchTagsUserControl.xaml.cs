using System;
using System.Windows;
using System.Windows.Controls;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using jallevo;

namespace syterex.Controls
{
    public partial class SearchTagsUserControl : UserControl
    {
        #region EventHandlers

        bool _processingClick = false;

        public SearchTagsUserControl()
        {
            InitializeComponent();
        }

        private void Tap_UserClicked(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var data = (sender as FrameworkElement).DataContext as VineUserData;
            
            Page parentPage = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            
            // This builds a relative profile URI with the user id as the query value. For example,
            // UserId 42 ends the query in "=42".
            parentPage.NavigationService.Navigate(new Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + data.UserId, UriKind.Relative));
        }

        private async void Tap_FollowClicked(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Handled is set before any other work, so the tap never bubbles to enclosing
            // elements, even when it is ignored.
            e.Handled = true;

            //prevent from spamming the buttons
            if (_processingClick)
                return;

            // The flag is set before the await. A second tap during the request therefore returns
            // early instead of sending a duplicate call.
            _processingClick = true;

            var val = (sender as FrameworkElement).DataContext as VineUserData;

            if (!val.IsFollowing)
            {
                // The local value is changed before the server call, so the item shows the new
                // state while the request is pending, and put back if the server refuses it.
                val.Following = 1;
                VineBaseServerResponse<VineAuthData> results = await VineNetworkController.FollowUser(val.UserId.ToString());

                if (results != null && results.Success == true)
                    _processingClick = false;
                else
                    val.Following = 0;
            }
            else
            {
                val.Following = 0;
                VineBaseServerResponse<VineAuthData> results = await VineNetworkController.UnfollowUser(val.UserId.ToString());

                if (results != null && results.Success == true)
                    _processingClick = false;
                else
                    val.Following = 1;
            }

            // A failed or unanswered request also ends the processing, so later taps are taken.
            _processingClick = false;
        }
        #endregion
    }
}
