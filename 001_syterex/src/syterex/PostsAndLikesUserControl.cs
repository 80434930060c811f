/*
 * Shows one user's posts or likes in a single vine list, picking the feed through CurrentTab.
 * Loads go through RefreshPosts or RefreshLikes, which fetch page 1 from VineNetworkController and
 * pass the response to RefreshVineList; that method binds the data and raises VinesLoaded, or
 * raises NetworkError. Later pages come from the FetchNextPage handler. A gate in the profile
 * header's view model decides whether the list is filled at all; when it fails, the private panel
 * shows and an empty list is bound instead. On the signed-in user's own profile, repost and like
 * changes adjust the header counts and start a reload in the background.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using valritec.Models;
using valritec.Utilities;

namespace syterex
{
    public partial class PostsAndLikesUserControl : UserControl
    {
        /// <summary>
        /// Chooses which feed every fetch and every local removal applies to.
        /// </summary>
        public enum Tab
        {
            Posts, Likes
        }

        public string UserId
        {
            set { _userId = value; }
            get { return _userId; }
        }

        public event EventHandler NetworkError;
        public event EventHandler VinesLoaded;
        private bool _active;

        private string _userId;

        /// <summary>
        /// Only RefreshPosts writes this field; likes responses and ReloadAll responses are not
        /// kept here.
        /// </summary>
        private VineBaseServerResponse<VineTimelineData> timelineResponse;

        public PostsAndLikesUserControl()
        {
            InitializeComponent();
            CurrentTab = Tab.Posts;
        }

        public Tab CurrentTab { get; set; }

        private void ListOfVines_FetchNextPage(object sender, VineListUserControl.FetchNextPageEventArgs args)
        {
            // Result is given the request task without awaiting it, so the caller awaits it. Page
            // numbers come from PageNumber, while full refreshes always ask for page 1.
            if (CurrentTab == Tab.Posts)
                args.Result = VineNetworkController.GetUserTimeline<VineTimelineData>(_userId, args.PageNumber, true);
            else
                args.Result = VineNetworkController.GetUserLikes(_userId, args.PageNumber, true);
        }

        private void ListOfVines_RefreshPosts(object sender, EventArgs e)
        {
            // The sender is the record whose repost state changed; any other sender is ignored.
            var timeline = sender as VineTimelineRecord;
            if (timeline == null)
                return;

            // Applies only when MyRepostId has a value and this profile belongs to the signed-in
            // user. A value of 0 removes the record from the posts list (only while that tab
            // shows) and lowers PostCount by 1; any nonzero value raises it by 1.
            if (timeline.MyRepostId != null && UserId == VineAuthData.UserId)
            {
                var user = ListOfVines.ListOfPosts.ListHeaderContent as ProfileUserControl;
                
                if (timeline.MyRepostId == 0)
                {
                    // Remove timeline
                    if (CurrentTab == Tab.Posts)
                        (ListOfVines.DataContext as VineTimelineData).Records.Remove(timeline);

                    // Reduce post count
                    (user.DataContext as View_Models.VineProfilePageViewModel).PostCount -= 1;
                }
                else if (timeline.MyRepostId != 0)
                {
                    // Increase post count
                    (user.DataContext as View_Models.VineProfilePageViewModel).PostCount += 1;
                }
                // Refetches both feeds without rebinding, so the list edited above stays on
                // screen.
                ReloadAll(false);
            }
        }

        private void ListOfVines_RefreshLikes(object sender, EventArgs e)
        {
            var timeline = sender as VineTimelineRecord;
            if (timeline == null)
                return;

            // Liked of 0 removes the record from the likes list (only while that tab shows) and
            // lowers LikeCount by 1; 1 raises it by 1; any other value changes no count but still
            // reloads.
            if (timeline.Liked != null && UserId == VineAuthData.UserId)
            {
                var user = ListOfVines.ListOfPosts.ListHeaderContent as ProfileUserControl;

                if (timeline.Liked == 0)
                {
                    // Remove timeline
                    if (CurrentTab == Tab.Likes)
                        (ListOfVines.DataContext as VineTimelineData).Records.Remove(timeline);

                    // Reduce like count
                    (user.DataContext as View_Models.VineProfilePageViewModel).LikeCount -= 1;
                }
                else if (timeline.Liked == 1)
                {
                    // Increase like count
                    (user.DataContext as View_Models.VineProfilePageViewModel).LikeCount += 1;
                }
                ReloadAll(false);
            }
        }

        /// <summary>
        /// Turning the page off sets StopPlayingVideo on the list; turning it on clears it.
        /// </summary>
        public void ActivatePage(bool activate)
        {
            if (activate)
            {
                _active = true;
                ListOfVines.StopPlayingVideo = false;
            }
            else
            {
                _active = false;
                ListOfVines.StopPlayingVideo = true;
            }
        }

        /// <summary>
        /// Forced-refresh path driven by the list's own refresh event, unlike
        /// PopulatePostsAndLikes, which does not force.
        /// </summary>
        internal async void ListOfVines_RefreshData(object sender, VineListUserControl.RefreshDataEventArgs e)
        {
            var user = ListOfVines.ListOfPosts.ListHeaderContent as ProfileUserControl;
            var vm = user.DataContext as View_Models.VineProfilePageViewModel;

            // Content shows if the profile is not hidden, or if the viewer follows it with no
            // pending request. For example, hidden with Following and FollowRequested both true
            // leads to the private branch.
            if (!vm.HiddenFromCurrentUser || (vm.Following && !vm.FollowRequested))
            {
                user.PrivatePanel.Visibility = Visibility.Collapsed;
                user.FollowingAndFollowerPanel.Visibility = Visibility.Visible;
                if (CurrentTab == Tab.Posts)
                {
                    await RefreshPosts(new VineListUserControl.RefreshDataEventArgs { ForceRefresh = true });
                }
                else
                {
                    await RefreshLikes(new VineListUserControl.RefreshDataEventArgs { ForceRefresh = true });
                }
            }
            else
            {
                user.PrivatePanel.Visibility = Visibility.Visible;
                user.FollowingAndFollowerPanel.Visibility = Visibility.Collapsed;
                // No fetch runs on this branch, so an empty list is bound and the busy flag is
                // cleared here directly.
                ResetVineList();
                ListOfVines.IsBusy = false;
            }
        }

        /// <summary>
        /// Same gate as the refresh handler, but it returns a Task that callers can await, passes
        /// ForceRefresh false and keeps the scroll position.
        /// </summary>
        public async Task PopulatePostsAndLikes()
        {
            var user = ListOfVines.ListOfPosts.ListHeaderContent as ProfileUserControl;
            var vm = user.DataContext as View_Models.VineProfilePageViewModel;

            if (!vm.HiddenFromCurrentUser || (vm.Following && !vm.FollowRequested))
            {
                user.PrivatePanel.Visibility = Visibility.Collapsed;
                user.FollowingAndFollowerPanel.Visibility = Visibility.Visible;
                var scrollviewer =
                    ElementTreeHelper.FindVisualDescendant<ScrollViewer>(this, null);
                // The offset is read before rebinding and restored afterwards, because replacing
                // the DataContext can move the list.
                double scrollpos = 0;
                if (scrollviewer != null)
                {
                    scrollpos = scrollviewer.VerticalOffset;
                }
                if (CurrentTab == Tab.Posts)
                {
                    await RefreshPosts(new VineListUserControl.RefreshDataEventArgs { ForceRefresh = false });
                }
                else
                {
                    await
                        RefreshLikes(new VineListUserControl.RefreshDataEventArgs { ForceRefresh = false });
                }
                if (scrollviewer != null)
                {
                    scrollviewer.ScrollToVerticalOffset(scrollpos);
                }
            }
            else
            {
                user.PrivatePanel.Visibility = Visibility.Visible;
                user.FollowingAndFollowerPanel.Visibility = Visibility.Collapsed;
                ResetVineList();
                ListOfVines.IsBusy = false;
            }
        }

        private async Task RefreshPosts(VineListUserControl.RefreshDataEventArgs args)
        {
            // The finally clears the busy indicator even if the request throws; the exception
            // still reaches the awaiting caller.
            try
            {
                ListOfVines.IsBusy = true;
                // Always asks for page 1; later pages arrive through FetchNextPage.
                timelineResponse = await VineNetworkController.GetUserTimeline<VineTimelineData>(_userId, 1, args.ForceRefresh);
                RefreshVineList(timelineResponse);
            }
            finally
            {
                ListOfVines.IsBusy = false;
            }
            
        }

        private async Task RefreshLikes(VineListUserControl.RefreshDataEventArgs args)
        {
            // Same pattern as RefreshPosts, except the response is not stored in a field.
            try
            {
                ListOfVines.IsBusy = true;
                var response = await VineNetworkController.GetUserLikes(_userId, 1, args.ForceRefresh);
                RefreshVineList(response);
            }
            finally
            {
                ListOfVines.IsBusy = false;
            }
            
        }

        private void RefreshVineList(VineBaseServerResponse<VineTimelineData> timelineResponse)
        {
            // Data is bound only when Success equals true; a null response or any other Success
            // value raises NetworkError.
            if (timelineResponse != null && timelineResponse.Success == true)
            {
                // A missing Records collection is replaced with an empty one before binding. If
                // Data itself is null, the DataContext becomes null.
                if (timelineResponse.Data != null && timelineResponse.Data.Records == null)
                {
                    timelineResponse.Data.Records =
                        new ObservableCollection<VineTimelineRecord>();
                }
                // Called before the DataContext is replaced.
                XLMediaPlayer.SetNoCurrent();
                ListOfVines.DataContext = timelineResponse.Data;
                if (VinesLoaded != null)
                    VinesLoaded(this, null);
            }
            else
            {
                if (NetworkError != null)
                    NetworkError(this, null);
            }
            // On both success and failure, the list's refresh state ends and the list is
            // re-enabled.
            ListOfVines.RefreshComplete();
            ListOfVines.IsEnabled = true;
        }

        public void ResetVineList()
        {
            XLMediaPlayer.SetNoCurrent();
            // Binds an empty feed and still raises VinesLoaded, so listeners treat it like a
            // completed load.
            ListOfVines.DataContext = new VineTimelineData { Records = new ObservableCollection<VineTimelineRecord>() };
            if (VinesLoaded != null)
                VinesLoaded(this, null);
            ListOfVines.RefreshComplete();
            ListOfVines.IsEnabled = true;
        }

        /// <summary>
        /// Does nothing if no ScrollViewer is found among the control's visual descendants.
        /// </summary>
        public void ScrollToTop()
        {
            var scrollviewer = ElementTreeHelper.FindVisualDescendant<ScrollViewer>(this, null);
            if (scrollviewer != null)
            {
                scrollviewer.ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// Fetches posts and then likes one after the other, both from page 1 with refresh forced.
        /// With rebind false, both responses are discarded after the fetch.
        /// </summary>
        internal async void ReloadAll(bool rebind = true)
        {
            var scrollviewer =
                ElementTreeHelper.FindVisualDescendant<ScrollViewer>(this, null);
            double scrollpos = 0;
            if (scrollviewer != null)
            {
                scrollpos = scrollviewer.VerticalOffset;
            }
            ListOfVines.IsBusy = true;
            VineBaseServerResponse<VineTimelineData> postsResponse = await VineNetworkController.GetUserTimeline<VineTimelineData>(_userId, 1, true);
            VineBaseServerResponse<VineTimelineData> likesResponse = await VineNetworkController.GetUserLikes(_userId, 1, true);
            // Only the response for the current tab is bound; the other one is dropped.
            if (rebind)
            {
                if (CurrentTab == Tab.Posts)
                {
                    RefreshVineList(postsResponse);
                }
                else
                {
                    RefreshVineList(likesResponse);
                }
                ListOfVines.IsEnabled = true;
                ListOfVines.IsBusy = false;
            }
            
            // Clears the busy flag for the no-rebind case, which skips the block above.
            ListOfVines.IsBusy = false;
            if (scrollviewer != null)
            {
                scrollviewer.ScrollToVerticalOffset(scrollpos);
            }
        }
    }
}
