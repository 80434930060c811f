/*
 * Shows a pageable list of users for one id, chosen by the type query parameter: post likers, post
 * reviners, followers or following. Navigation reads the id and type, then FetchData loads page 1
 * into ListOfUsers. Scrolling raises DataRequested, which appends later pages and tracks progress
 * in _pagesLoaded and _maxItemsLoaded. Pull-to-refresh and the failure indicator's retry both
 * rerun FetchData, which resets that paging state. A follow tap changes the bound user at once and
 * puts the old values back if the request fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace syterex
{
    public partial class UserListPage : PhoneApplicationPage
    {
        /// <summary>
        /// Stays true while one follow or unfollow request is in flight, so further taps are
        /// ignored until it finishes.
        /// </summary>
        private bool _processingClick = false;

        /// <summary>
        /// Number of pages the list holds, including page 1, and also the page number of the last
        /// request.
        /// </summary>
        private int _pagesLoaded = 1;
        /// <summary>
        /// _id and _type are set in OnNavigatedTo before any fetch; every request branch compares
        /// or sends them.
        /// </summary>
        private string _id = null;
        private string _type = null;
        /// <summary>
        /// True once a fetched page names no next page; only a full reload clears it.
        /// </summary>
        private bool _maxItemsLoaded = false;

        // Constructor
        public UserListPage()
        {
            InitializeComponent();

            // The page view model holds only the title and busy flag, while the list control gets
            // the fetched data as its own DataContext.
            DataContext = new UserListViewModel();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Both keys must be in the query string, since the dictionary indexer throws when a
            // key is absent.
            _id = NavigationContext.QueryString[VineConstants.KEY_ID];
            _type = NavigationContext.QueryString[VineConstants.KEY_TYPE];

            // The retry action is registered before the first fetch, so a failed load can be
            // retried from the indicator.
            NetworkFailureIndicator.RefreshAction = new Action(RefreshPage);

            base.OnNavigatedTo(e);
            // Every navigation to the page, including coming back to it, reloads page 1.
            await FetchData(false);
        }

        private async void RefreshPage()
        {
            await FetchData(false);
        }

        /// <summary>
        /// Disables the list and sets busy, then picks the request by _type and always asks for
        /// page 1. If _type matches no branch, response stays null and the failure indicator is
        /// shown.
        /// </summary>
        private async Task FetchData(bool pullToRefresh)
        {
            bool dataSet = false;

            UserListViewModel viewModel = DataContext as UserListViewModel;
            VineBaseServerResponse<VineUserListData> response = null;

            // The list stays disabled while its data is being replaced, and it is enabled again
            // whether or not the load worked.
            ListOfUsers.IsEnabled = false;
            viewModel.IsBusy = true;

            if (_type.Equals(VineConstants.KEY_POSTLIKERS))
            {
                viewModel.TitleText = AppResources.LikesTitle;
                response = await VineNetworkController.GetPostLikers(_id, 1, true);
            }
            else if (_type.Equals(VineConstants.KEY_POSTREVINERS))
            {
                viewModel.TitleText = AppResources.RevinesTitle;
                response = await VineNetworkController.GetPostReviners(_id, 1, true);
            }
            else if (_type.Equals(VineConstants.KEY_FOLLOWERS))
            {
                viewModel.TitleText = AppResources.FollowersTitle;
                response = await VineNetworkController.GetFollowers(_id, 1, true);
            }
            else if (_type.Equals(VineConstants.KEY_FOLLOWING))
            {
                viewModel.TitleText = AppResources.FollowingTitle;
                response = await VineNetworkController.GetFollowing(_id, 1, true);
            }

            // A null response and a failed one are handled alike: the old data stays and the
            // failure indicator shows.
            if (response?.Success == true)
            {
                ListOfUsers.DataContext = response.Data;
                dataSet = true;
                // The list holds page 1 again, so paging starts over.
                _pagesLoaded = 1;
                _maxItemsLoaded = false;
            }

            viewModel.IsBusy = false;
            // Ends any pull-to-refresh animation, even after a failed load.
            ListOfUsers.StopPullToRefreshLoading(true);
            ListOfUsers.IsEnabled = true;

            if (dataSet)
            {
                NetworkFailureIndicator.Visibility = Visibility.Collapsed;
            }
            else
            {
                NetworkFailureIndicator.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Toggles following for the tapped user. The change goes onto the bound user before the
        /// request runs, so the row updates at once.
        /// </summary>
        private async void Tap_FollowClicked(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (!_processingClick)
            {
                _processingClick = true;

                VineBaseServerResponse<VineAuthData> response = null;
                int currentFollowingValue = 0;
                int? currentFollowRequestedValue = null;
                // The tapped element's DataContext is the VineUser bound to that row.
                VineUser user = (sender as FrameworkElement).DataContext as VineUser;
                bool shouldFollowOrUnfollow = false;

                if (user != null)
                {
                    // Kept so that a failed request can put the old Following and FollowRequested values back.
                    currentFollowingValue = user.Following;
                    currentFollowRequestedValue = user.FollowRequested;

                    // While a follow request is pending, a tap sends nothing, and
                    // shouldFollowOrUnfollow stays false so there is nothing to roll back.
                    if (!user.IsFollowingRequested)
                    {
                        if (!user.IsFollowing)
                        {
                            // For a private account, the follow also marks a pending request.
                            if (user.UserData.IsPrivate)
                            {
                                user.FollowRequested = 1;
                            }
                            user.Following = 1;
                            shouldFollowOrUnfollow = true;

                            response = await VineNetworkController.FollowUser(user.UserId.ToString());
                        }
                        else
                        {
                            user.Following = 0;
                            user.FollowRequested = 0;
                            shouldFollowOrUnfollow = true;

                            response = await VineNetworkController.UnfollowUser(user.UserId.ToString());
                        }
                    }
                }

                //check for error and roll back follow/following value
                if (response?.Success == true || shouldFollowOrUnfollow == false)
                {
                    _processingClick = false;
                }
                else
                {
                    // FollowRequested goes first: setting Following raises the flags that read both.
                    user.FollowRequested = currentFollowRequestedValue;
                    user.Following = currentFollowingValue;
                    MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
                _processingClick = false;
            }
        }

        /// <summary>
        /// Opens the profile page, passing the tapped user's id as a query parameter.
        /// </summary>
        private void Tap_UserClicked(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VineUser user = (sender as FrameworkElement).DataContext as VineUser;
            NavigationService.Navigate(new Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + user.UserId.ToString(), UriKind.Relative));
        }

        /// <summary>
        /// Runs when the list asks for more rows. It fetches the next page for the same type and id
        /// and appends it to the data already shown.
        /// </summary>
        private async void ListOfUsers_DataRequested(object sender, EventArgs e)
        {
            UserListViewModel viewModel = DataContext as UserListViewModel;
            viewModel.IsBusy = true;

            // This is the object FetchData set, so adding to its UserRecords grows the visible
            // list in place.
            VineUserListData data = ListOfUsers.DataContext as VineUserListData;

            // Three stops on paging: no NextPage on the first page, the page cap set by
            // VINE_USERS_MAX_PAGES, or a later page that named no next page. _pagesLoaded starts
            // at 1 because FetchData always loads page 1.
            if (data.NextPage.HasValue && _pagesLoaded < VineConstants.VINE_USERS_MAX_PAGES && !_maxItemsLoaded)
            {
                // The counter moves before the request and is rolled back on failure, so the
                // next scroll asks for the failed page again.
                ++_pagesLoaded;

                VineBaseServerResponse<VineUserListData> response = null;

                if (_type.Equals(VineConstants.KEY_POSTLIKERS))
                {
                    response = await VineNetworkController.GetPostLikers(_id, _pagesLoaded, true);
                }
                else if (_type.Equals(VineConstants.KEY_POSTREVINERS))
                {
                    response = await VineNetworkController.GetPostReviners(_id, _pagesLoaded, true);
                }
                else if (_type.Equals(VineConstants.KEY_FOLLOWERS))
                {
                    response = await VineNetworkController.GetFollowers(_id, _pagesLoaded, true);
                }
                else if (_type.Equals(VineConstants.KEY_FOLLOWING))
                {
                    response = await VineNetworkController.GetFollowing(_id, _pagesLoaded, true);
                }

                // Pages that fail or come back without data are dropped, and the counter goes
                // back.
                if (response?.Success == true && response?.Data != null)
                {
                    addFetchedUserRecords(data, response);
                }
                else
                {
                    --_pagesLoaded;
                }
                // Asks the list to lay out again after the append attempt.
                ListOfUsers.InvalidateArrange();
            }

            // Busy is cleared even when no page was requested.
            viewModel.IsBusy = false;
        }

        private void addFetchedUserRecords(VineUserListData data, VineBaseServerResponse<VineUserListData> response)
        {
            // A page that names no next page is the last one; further DataRequested events then
            // fetch nothing.
            if (!response.Data.NextPage.HasValue)
            {
                _maxItemsLoaded = true;
            }

            foreach (VineUser item in response.Data.UserRecords)
            {
                data.UserRecords.Add(item);
            }
        }

        /// <summary>
        /// Treats a page with fewer than 20 records as the last one. For example, a page of 17 sets
        /// _maxItemsLoaded, while a page of 20 leaves paging open.
        /// </summary>
        private void addFetchedFollowRecords(VineUserListData data, VineBaseServerResponse<VineUserListData> response)
        {
            if (response.Data.UserRecords.Count < 20)
            {
                _maxItemsLoaded = true;
            }

            foreach (VineUser item in response.Data.UserRecords)
            {
                data.UserRecords.Add(item);
            }
        }

        /// <summary>
        /// A pull-to-refresh reloads from page 1 and drops any appended pages.
        /// </summary>
        private async void ListOfUsers_RefreshRequested(object sender, EventArgs e)
        {
            await FetchData(true);
        }

    }
}
