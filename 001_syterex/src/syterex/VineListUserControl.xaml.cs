using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using syterex.Managers;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using windows_phone.Social;
using jallevo;
using jallevo.Resources;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace syterex
{
    /// <summary>
    /// The list of posts of a timeline. Its DataContext is a VineTimelineData; the host loads the
    /// first page on RefreshData and hands the request for each further page back on FetchNextPage.
    /// </summary>
    public partial class VineListUserControl : UserControl, INotifyPropertyChanged
    {
        public class FetchNextPageEventArgs : EventArgs
        {
            /// <summary>
            /// The number of the page to fetch: the pages loaded so far plus one.
            /// </summary>
            public int PageNumber { get; set; }

            public Task<VineBaseServerResponse<VineTimelineData>> Result { get; set; }
        }

        public class RefreshDataEventArgs : EventArgs
        {
            public bool ForceRefresh { get; set; }
        }

        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(VineListUserControl), new PropertyMetadata(false, OnIsBusyChanged));

        private bool _stopPlayingVideo;
        private VineTimelineData _pagedData;
        private int _pagesLoaded;
        private bool _fetchingNextPage;

        public VineListUserControl()
        {
            InitializeComponent();
        }

        public event EventHandler<FetchNextPageEventArgs> FetchNextPage;
        public event EventHandler<RefreshDataEventArgs> RefreshData;

        /// <summary>
        /// Raised with the post as sender after its repost state changed.
        /// </summary>
        public event EventHandler RefreshPosts;

        /// <summary>
        /// Raised with the post as sender after its like state changed.
        /// </summary>
        public event EventHandler RefreshLikes;

        public event EventHandler DeletedPost;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Bindings that use this control as their source follow IsBusy through this notice.
            var list = (VineListUserControl)d;
            if (list.PropertyChanged != null)
                list.PropertyChanged(list, new PropertyChangedEventArgs("IsBusy"));
        }

        public Grid ParentLayoutRoot { get; set; }

        /// <summary>
        /// While true no video of this list plays: the playing one stops, and a tap on a post does
        /// not start it. Setting it back to false plays the stopped one again.
        /// </summary>
        public bool StopPlayingVideo
        {
            get
            {
                return _stopPlayingVideo;
            }
            set
            {
                _stopPlayingVideo = value;

                var player = XLMediaPlayer.Current;
                if (player != null && IsShown(player.Record))
                {
                    if (value)
                        player.Stop();
                    else
                        player.Play();
                }
            }
        }

        public void RefreshComplete()
        {
            ListOfPosts.StopPullToRefreshLoading(true);
        }

        private bool IsShown(VineTimelineRecord record)
        {
            var data = DataContext as VineTimelineData;
            return record != null && data != null && data.Records != null && data.Records.Contains(record);
        }

        private void ListOfPosts_RefreshRequested(object sender, EventArgs e)
        {
            if (RefreshData != null)
                RefreshData(this, new RefreshDataEventArgs { ForceRefresh = true });
        }

        /// <summary>
        /// The end of the list was reached: the host gives the request for the next page, whose
        /// records are appended. Paging stops after a page that names no next page.
        /// </summary>
        private async void ListOfPosts_DataRequested(object sender, EventArgs e)
        {
            var data = DataContext as VineTimelineData;
            if (data == null || data.Records == null || FetchNextPage == null || _fetchingNextPage)
                return;

            // A newly bound first page starts the count again.
            if (data != _pagedData)
            {
                _pagedData = data;
                _pagesLoaded = 1;
            }

            if (data.NextPage == null)
                return;

            var args = new FetchNextPageEventArgs { PageNumber = _pagesLoaded + 1 };
            FetchNextPage(this, args);
            if (args.Result == null)
                return;

            _fetchingNextPage = true;
            var response = await args.Result;
            _fetchingNextPage = false;

            // A refresh that bound other data meanwhile wins over this page.
            if (response != null && response.Success == true && response.Data != null && response.Data.Records != null && DataContext == data)
            {
                foreach (var record in response.Data.Records)
                {
                    data.Records.Add(record);
                }
                data.NextPage = response.Data.NextPage;
                _pagesLoaded++;
            }
        }

        private async void Tap_Video(object sender, GestureEventArgs e)
        {
            var container = sender as Panel;
            var record = container.DataContext as VineTimelineRecord;
            if (StopPlayingVideo || record == null)
                return;

            await VideoManager.Instance.GetMediaPlayer(container, record, true);
        }

        private async void Buttons_LikeTap(object sender, GestureEventArgs e)
        {
            var record = (sender as FrameworkElement).DataContext as VineTimelineRecord;
            if (record == null)
                return;

            var response = await VineNetworkController.LikePost(record.PostId.ToString(), record.LikesVine);
            if (UpdateRecord(record, response) && RefreshLikes != null)
                RefreshLikes(record, EventArgs.Empty);
        }

        private async void Buttons_RevineTap(object sender, GestureEventArgs e)
        {
            var record = (sender as FrameworkElement).DataContext as VineTimelineRecord;
            if (record == null || !record.CanRevine)
                return;

            var response = await VineNetworkController.Revine(record.PostId.ToString(), record.IsRevined, record.MyRepostId.ToString());
            if (UpdateRecord(record, response) && RefreshPosts != null)
                RefreshPosts(record, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the like and repost state from the post as the server sent it back; false (with a
        /// message) when the request failed.
        /// </summary>
        private bool UpdateRecord(VineTimelineRecord record, VineBaseServerResponse<VineTimelineData> response)
        {
            if (response == null || response.Success != true || response.Data == null || response.Data.Records == null || response.Data.Records.Count == 0)
            {
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
                return false;
            }

            var post = response.Data.Records[0];
            record.Liked = post.Liked;
            record.Likes = post.Likes;
            record.MyRepostId = post.MyRepostId;
            record.Revines = post.Revines;
            return true;
        }

        private void Buttons_CommentTap(object sender, GestureEventArgs e)
        {
            var record = (sender as FrameworkElement).DataContext as VineTimelineRecord;
            var page = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            page.NavigationService.Navigate(VineConstants.URL_VINE_COMMENT_PAGE + "?" + VineConstants.KEY_SHOW_KEYBOARD + "=true", record);
        }

        private void Menu_ShareOnMicroblog(object sender, RoutedEventArgs e)
        {
            SharePost(sender, SocialMediaPlatform.Twitter);
        }

        private void Menu_ShareOnSocialNetwork(object sender, RoutedEventArgs e)
        {
            SharePost(sender, SocialMediaPlatform.Facebook);
        }

        private void SharePost(object sender, SocialMediaPlatform platform)
        {
            var record = (sender as FrameworkElement).DataContext as VineTimelineRecord;
            var page = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            page.NavigationService.Navigate(VineConstants.URL_VINE_SHARE_PAGE + "?" + VineConstants.KEY_PLATFORM + "=" + platform, record);
        }

        private async void Menu_Report(object sender, RoutedEventArgs e)
        {
            var record = (sender as FrameworkElement).DataContext as VineTimelineRecord;
            var response = await VineNetworkController.ReportVine(record.PostId.ToString());
            MessageBox.Show(response != null && response.Success == true ? AppResources.PostReported : AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
        }

        /// <summary>
        /// Deletes the post, once confirmed, when it is the signed-in user's own, takes it out of
        /// the list and raises DeletedPost.
        /// </summary>
        private async void Menu_Delete(object sender, RoutedEventArgs e)
        {
            var record = (sender as FrameworkElement).DataContext as VineTimelineRecord;
            if (record == null || !record.IsMyPost
                || MessageBox.Show(AppResources.DeletePostConfirm, AppResources.ConfirmCaption, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            var response = await VineNetworkController.DeletePost(record.PostId.ToString());
            if (response != null && response.Success == true)
            {
                var data = DataContext as VineTimelineData;
                if (data != null && data.Records != null)
                    data.Records.Remove(record);

                if (DeletedPost != null)
                    DeletedPost(this, EventArgs.Empty);
            }
            else
            {
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }
    }
}
