using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace syterex
{
    /// <summary>
    /// The header of a profile: the user's details, the follow button (find people on one's own
    /// profile), the followers and following links and the posts and likes tabs.
    /// </summary>
    public partial class ProfileUserControl : UserControl
    {
        private string _userId;

        public ProfileUserControl()
        {
            InitializeComponent();
            DataContext = new VineProfilePageViewModel(true);
        }

        public event EventHandler NetworkError;
        public event EventHandler RefreshPosts;
        public event EventHandler RefreshLikes;

        /// <summary>
        /// The profile last loaded; null until one has loaded.
        /// </summary>
        public VineProfileData UserProfile { get; private set; }

        /// <summary>
        /// Loads the user's profile into the view model; a failure raises NetworkError.
        /// </summary>
        public async Task LoadProfileData(string userId)
        {
            _userId = userId;

            var response = await VineNetworkController.GetProfile<VineProfileData>(userId, true);
            if (response != null && response.Success == true && response.Data != null)
            {
                UserProfile = response.Data;

                var viewModel = DataContext as VineProfilePageViewModel;
                viewModel.ProfileData = UserProfile;

                if (viewModel.IsCurrentUser)
                    ActionButton.IsFindPeopleButton = true;
                else
                    ActionButton.IsFollowButton = true;
            }
            else if (NetworkError != null)
            {
                NetworkError(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// On one's own profile the button opens find people; otherwise it follows or unfollows
        /// (a private account gets a follow request).
        /// </summary>
        private async void ActionButton_ActionButtonTap(object sender, GestureEventArgs e)
        {
            var viewModel = DataContext as VineProfilePageViewModel;
            if (UserProfile == null)
                return;

            if (viewModel.IsCurrentUser)
            {
                NavigateTo(VineConstants.URL_FIND_PEOPLE_PAGE);
                return;
            }

            VineBaseServerResponse<VineAuthData> response;
            VineProfilePageViewModel.FollowStateEnum newState;
            if (viewModel.FollowState == VineProfilePageViewModel.FollowStateEnum.NotFollowing)
            {
                response = await VineNetworkController.FollowUser(_userId);
                newState = viewModel.Private ? VineProfilePageViewModel.FollowStateEnum.FollowRequested : VineProfilePageViewModel.FollowStateEnum.Following;
            }
            else
            {
                response = await VineNetworkController.UnfollowUser(_userId);
                newState = VineProfilePageViewModel.FollowStateEnum.NotFollowing;
            }

            if (response != null && response.Success == true)
            {
                // The two-way binding passes the new state on to the view model.
                ActionButton.FollowState = newState;
            }
            else
            {
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }

        private void Tap_Followers(object sender, GestureEventArgs e)
        {
            NavigateTo(VineConstants.URL_USER_LIST_PAGE + "?" + VineConstants.KEY_ID + "=" + _userId + "&" + VineConstants.KEY_TYPE + "=" + VineConstants.KEY_FOLLOWERS);
        }

        private void Tap_Following(object sender, GestureEventArgs e)
        {
            NavigateTo(VineConstants.URL_USER_LIST_PAGE + "?" + VineConstants.KEY_ID + "=" + _userId + "&" + VineConstants.KEY_TYPE + "=" + VineConstants.KEY_FOLLOWING);
        }

        private void Tap_Posts(object sender, GestureEventArgs e)
        {
            if (RefreshPosts != null)
                RefreshPosts(this, EventArgs.Empty);
        }

        private void Tap_Likes(object sender, GestureEventArgs e)
        {
            if (RefreshLikes != null)
                RefreshLikes(this, EventArgs.Empty);
        }

        private void NavigateTo(string url)
        {
            var page = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            page.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }
    }
}
