/*
 * Drives the signed-in pivot by loading each tab's data when it is selected: the home timeline,
 * the activity list, the channel list and the own profile. Each tab has a network-failure panel
 * that its load shows or hides, and whose refresh action runs that tab's load again. Arriving on
 * the page trims the sign-in and capture pages from the back stack, resumes home video only if
 * home is selected, loads the selected tab and checks for new activity. Leaving the page stops
 * home video and deactivates the profile's posts list, and selecting a tab sets both again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace syterex
{
    /// <summary>
    /// The page a signed-in user lands on: a pivot of the home feed, the activity, the explore
    /// channels and the own profile, with the custom app bar below.
    /// </summary>
    public partial class VineMainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Pages of the sign-in, sign-up and capture flows; Back from the main page does not return
        /// to them.
        /// </summary>
        private static readonly string[] FlowPages =
        {
            VineConstants.URL_VINE_LAUNCH_PAGE,
            VineConstants.URL_VINE_LOGIN_PAGE,
            VineConstants.URL_VINE_SIGNUP_PAGE1,
            VineConstants.URL_VINE_SIGNUP_PAGE2,
            VineConstants.URL_VINE_CAPTURE_PAGE,
            VineConstants.URL_VINE_CAPTURE_SHARE_PAGE
        };

        /// <summary>
        /// Set before each first load starts, so selecting the tab again while it loads starts no
        /// second load; nothing here clears them, so a later reload comes from the failure panels
        /// or, for activity, from NewActivitiesExist.
        /// </summary>
        private bool _homeLoaded = false;
        private bool _activityLoaded = false;
        private bool _exploreLoaded = false;
        /// <summary>
        /// Created once per page and reused on every profile load as the header placed above the
        /// posts list.
        /// </summary>
        private readonly ProfileUserControl _ucProfile = new ProfileUserControl();

        /// <summary>
        /// Null if DataContext is replaced by anything other than the view model set in the
        /// constructor.
        /// </summary>
        private VineMainPageViewModel ViewModel
        {
            get { return DataContext as VineMainPageViewModel; }
        }

        public VineMainPage()
        {
            InitializeComponent();
            DataContext = new VineMainPageViewModel();

            // The home progress bar follows the list's IsBusy, which RefreshHome sets true before
            // its request and false after it.
            HomeProgressIndicator.SetBinding(ProgressBar.VisibilityProperty, new Binding("IsBusy") { Source = ListOfHome, Converter = new BoolToVisibilityConverter() });
            HomeProgressIndicator.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding("IsBusy") { Source = ListOfHome });

            UploadFailedBanner.DataContext = syterex.Models.VideoDataManager.Instance;
            // Forces the refresh, while the first load from LoadPivotItem passes ForceRefresh
            // false.
            HomeNetworkFailure.RefreshAction = () => RefreshHome(ListOfHome, new VineListUserControl.RefreshDataEventArgs { ForceRefresh = true });
            // Passes true where LoadPivotItem passes ViewModel.NewActivitiesExist.
            ActivityNetworkFailure.RefreshAction = async () => await ActivityList.PopulateActivityUserControl(VineAuthData.UserId, ViewModel, true);
            ExploreNetworkFailure.RefreshAction = async () => await LoadChannels();
            ProfileNetworkFailure.RefreshAction = async () => await LoadProfile();
            // The header and the posts list report errors to the same panel, which LoadProfile
            // hides again when it starts.
            _ucProfile.NetworkError += (s, e) => ProfileNetworkFailure.Visibility = Visibility.Visible;
            ProfilePostsAndLikes.NetworkError += (s, e) => ProfileNetworkFailure.Visibility = Visibility.Visible;
            // The header's posts and likes buttons switch the list's tab and reload it.
            _ucProfile.RefreshPosts += (s, e) => ShowProfileTab(PostsAndLikesUserControl.Tab.Posts);
            _ucProfile.RefreshLikes += (s, e) => ShowProfileTab(PostsAndLikesUserControl.Tab.Likes);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The launch page forwards here whenever a session exists, so leaving those pages in
            // the back stack would make Back loop between them and this page.
            while (NavigationService.BackStack.Any() &&
                   FlowPages.Any(url => NavigationService.BackStack.First().Source.ToString().Contains(url)))
            {
                // The newest entry is First() and is the one removed, so flow pages go from the
                // top until a page whose URI contains none of them, or an empty stack; for
                // example, capture share, capture, then a channel page loses two entries.
                NavigationService.RemoveBackEntry();
            }

            ListOfHome.ParentLayoutRoot = LayoutRoot;
            // Only index 0, the home tab, plays video, and this resumes it after returning from
            // another page.
            ListOfHome.StopPlayingVideo = MainPivot.SelectedIndex != 0;
            MainAppBar.SetMuteButtonLabel();

            // The profile reloads on every arrival; home and explore only once per page instance.
            LoadPivotItem(MainPivot.SelectedIndex);
            CheckForNewActivity();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // OnNavigatedTo and MainPivot_SelectionChanged set both back for the tab shown on
            // return.
            ListOfHome.StopPlayingVideo = true;
            ProfilePostsAndLikes.ActivatePage(false);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // An open app bar is closed first; the next Back leaves the page.
            if (MainAppBar.IsOpen)
            {
                e.Cancel = true;
                MainAppBar.CloseAppBar();
            }

            base.OnBackKeyPress(e);
        }

        private void Tap_UploadFailedBanner(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_UPLOAD_STATUS_PAGE, UriKind.Relative));
        }

        private void MainAppBar_AppBarChanged(object sender, EventArgs e)
        {
            // The bar passes its new open state as the sender.
            ViewModel.AppBarOpen = (bool)sender;
        }

        private void MainPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Read from the pivot: the two-way binding updates PivotIndex only after this event.
            var index = (sender as Pivot).SelectedIndex;

            ListOfHome.StopPlayingVideo = index != 0;
            // Index 3 is the profile tab; its posts and likes list is active only while it is
            // shown.
            ProfilePostsAndLikes.ActivatePage(index == 3);
            LoadPivotItem(index);
        }

        /// <summary>
        /// Home, activity and explore load the first time they are shown (activity again when new
        /// items exist); the profile is read each time.
        /// </summary>
        private async void LoadPivotItem(int index)
        {
            switch (index)
            {
                case 0:
                    if (!_homeLoaded)
                    {
                        _homeLoaded = true;
                        RefreshHome(ListOfHome, new VineListUserControl.RefreshDataEventArgs { ForceRefresh = false });
                    }
                    break;
                case 1:
                    // While NewActivitiesExist is true, activity reloads each time it is shown,
                    // and the flag is handed on to the control.
                    if (!_activityLoaded || ViewModel.NewActivitiesExist)
                    {
                        _activityLoaded = true;
                        await ActivityList.PopulateActivityUserControl(VineAuthData.UserId, ViewModel, ViewModel.NewActivitiesExist);
                    }
                    break;
                case 2:
                    if (!_exploreLoaded)
                    {
                        _exploreLoaded = true;
                        await LoadChannels();
                    }
                    break;
                case 3:
                    // The profile has no loaded flag and is read every time its tab is shown.
                    await LoadProfile();
                    break;
            }
        }

        #region Home

        /// <summary>
        /// Has the shape of the list's refresh handler; sender must be a VineListUserControl.
        /// </summary>
        public async void RefreshHome(object sender, VineListUserControl.RefreshDataEventArgs args)
        {
            VineListUserControl list = sender as VineListUserControl;
            list.IsBusy = true;

            // Reads the first page, PAGE_DEFAULT, of GLOBAL_SIZE items.
            VineBaseServerResponse<VineTimelineData> response = await VineNetworkController.GetGraph<VineTimelineData>(VineConstants.GLOBAL_SIZE, VineConstants.PAGE_DEFAULT, args.ForceRefresh);

            if (response != null && response.Success == true)
            {
                // A successful reply with no records gets an empty collection, so the list binds
                // to an empty feed instead of null records.
                if (response.Data != null && response.Data.Records == null)
                    response.Data.Records = new System.Collections.ObjectModel.ObservableCollection<VineTimelineRecord>();

                list.DataContext = response.Data;
                HomeNetworkFailure.Visibility = Visibility.Collapsed;
            }
            else
            {
                // On failure the list shows an empty timeline and the panel whose refresh action
                // calls back here with ForceRefresh true.
                list.DataContext = new VineTimelineData();
                HomeNetworkFailure.Visibility = Visibility.Visible;
            }

            list.RefreshComplete();
            list.IsBusy = false;
        }

        private void ListOfHome_FetchNextPage(object sender, VineListUserControl.FetchNextPageEventArgs e)
        {
            // The list awaits the Task placed in Result; later pages always pass true as the third
            // argument.
            e.Result = VineNetworkController.GetGraph<VineTimelineData>(VineConstants.GLOBAL_SIZE, e.PageNumber, true);
        }

        #endregion

        #region Activity

        private async void CheckForNewActivity()
        {
            // On the activity tab LoadPivotItem loads the list itself, so no check is made there.
            if (MainPivot.SelectedIndex != 1)
            {
                // LoadPivotItem reads this flag the next time the activity tab is selected.
                ViewModel.NewActivitiesExist = await ActivityList.CheckForNewActivity(VineAuthData.UserId);
            }
        }

        private void ActivityList_ActivityLoaded(object sender, EventArgs e)
        {
            ActivityNetworkFailure.Visibility = Visibility.Collapsed;
        }

        private void ActivityList_NetworkError(object sender, EventArgs e)
        {
            ActivityNetworkFailure.Visibility = Visibility.Visible;
        }

        #endregion

        #region Explore

        private async Task LoadChannels()
        {
            VineBaseServerResponse<VineChannelData> response = await VineNetworkController.GetChannelList(false);

            if (response != null && response.Success == true)
            {
                // As for home, a successful reply without records binds to an empty collection.
                if (response.Data != null && response.Data.Records == null)
                    response.Data.Records = new System.Collections.ObjectModel.ObservableCollection<VineChannel>();

                ListOfChannels.DataContext = response.Data;
                ExploreNetworkFailure.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Unlike home, the list keeps its previous DataContext on failure, so channels
                // loaded earlier stay visible under the panel.
                ExploreNetworkFailure.Visibility = Visibility.Visible;
            }
        }

        private void Tap_Channel(object sender, GestureEventArgs e)
        {
            // The tapped element's DataContext is the channel of that list item.
            VineChannel channel = (sender as FrameworkElement).DataContext as VineChannel;

            // The explore page reads its colours as hex RRGGBB and its icon as a path under the
            // service's base URL.
            NavigationService.Navigate(new Uri(VineConstants.URL_EXPLORE_PAGE
                + "?" + VineConstants.KEY_CHANNEL + "=" + channel.ChannelId
                + "&name=" + VineExplorePage.UrlEncode(channel.Channel)
                + "&navRGB=" + ToRgb(channel.BackgroundColor)
                + "&titleRGB=" + ToRgb(channel.FontColor)
                + "&icon=" + VineExplorePage.UrlEncode(channel.ExploreIconUrl), UriKind.Relative));
        }

        /// <summary>The popular and trending feeds open in the tag timeline page, titled by their name.</summary>
        private void Tap_Feed(object sender, GestureEventArgs e)
        {
            // The visible text is passed unencoded as both the type and the title.
            var feed = (sender as TextBlock).Text;
            NavigationService.Navigate(new Uri(VineConstants.URL_TAGS_TIMELINE_PAGE + "?type=" + feed + "&title=" + feed, UriKind.Relative));
        }

        private static string ToRgb(string color)
        {
            var c = ColorUtilities.ConvertStringToColor(color);
            // Alpha is dropped: a colour with R 255, G 128 and B 0 gives FF8000.
            return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        #endregion

        #region Profile

        /// <summary>
        /// The own profile: its header over the posts (or likes) list, read again each time it is
        /// shown.
        /// </summary>
        private async Task LoadProfile()
        {
            // Hidden first; the header and list NetworkError events show it again if this load
            // fails.
            ProfileNetworkFailure.Visibility = Visibility.Collapsed;
            await _ucProfile.LoadProfileData(VineAuthData.UserId);
            // If the header could not read the profile, the list keeps what it showed before.
            if (_ucProfile.UserProfile == null)
                return;
            ProfilePostsAndLikes.ListOfVines.ListOfPosts.ListHeaderContent = _ucProfile;
            ProfilePostsAndLikes.UserId = VineAuthData.UserId;
            ProfilePostsAndLikes.ListOfVines.ParentLayoutRoot = LayoutRoot;
            await ProfilePostsAndLikes.PopulatePostsAndLikes();
        }

        private async void ShowProfileTab(PostsAndLikesUserControl.Tab tab)
        {
            // The tab is set before the reload so that the reload fills the chosen tab.
            ProfilePostsAndLikes.CurrentTab = tab;
            await ProfilePostsAndLikes.PopulatePostsAndLikes();
        }

        #endregion
    }
}
