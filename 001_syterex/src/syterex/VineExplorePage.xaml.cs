/*
 * Shows one channel's popular and recent timelines on two pivot items, with colours, title and
 * icon taken from the navigation query string. OnNavigatedTo applies the hex colours, then queues
 * work on the dispatcher. That work sets the app bar labels, binds each progress bar to its list's
 * IsBusy, starts loading both timelines and syncs playback with the selected pivot. RefreshPopular
 * and RefreshRecent load page one, and the FetchNextPage handlers hand later pages to the list
 * controls. Only the list on the selected pivot item may play video, and leaving the page stops
 * both.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Resources;
using jallevo.Resources;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;

namespace syterex
{
    public partial class VineExplorePage : PhoneApplicationPage
    {


        /// <summary>
        /// The two view models are swapped into the page DataContext by the pivot selection
        /// handler.
        /// </summary>
        VineMainPageViewModel _popularViewModel;
        VineMainPageViewModel _recentViewModel;

        /// <summary>
        /// The parsed navigation bar colour is kept so that Pin_Click can pass it on when pinning.
        /// </summary>
        private int _rgbNav = 0;
        /// <summary>
        /// Channel id from the query string, used by every timeline request on this page.
        /// </summary>
        private string _channel = null;
        public string Channel { get { return _channel; } set { _channel = value; } }
        public string ChannelName { get; set; }
        public string BgImagePath { get; set; }

        public VineExplorePage()
        {
            InitializeComponent();

            _popularViewModel = new VineMainPageViewModel();
            _recentViewModel = new VineMainPageViewModel();
            
            // Playback starts on the popular list, matching pivot index 0 in the selection
            // handler.
            ListOfRecent.StopPlayingVideo = true;
            ListOfPopular.StopPlayingVideo = false;

            DataContext = _popularViewModel;

            // A retry reloads both lists, even if only this one failed. It also reloads the icon
            // if image_ImageFailed had cleared its Source.
            PopularNetworkFailure.RefreshAction = () =>
            {
                PopulatePopularAndRecent();

                if(ExploreIcon.Source == null)
                    setIcon();
                
            };

            RecentNetworkFailure.RefreshAction = () =>
            {
                PopulatePopularAndRecent();

                if (ExploreIcon.Source == null)
                    setIcon();
            };

            AddAppBarMenuItems();
        }

        private void AddAppBarMenuItems()
        {
            // Each AddMenuItem result is passed into the next call, so items are added in this
            // order: pin, find people, mute, settings. The mute entry gets the current muted state
            // and both labels.
            AppBarHelper.AddMenuItem(
                AppBarHelper.AddMenuItem(
                    AppBarHelper.AddMenuItem(
                        AppBarHelper.AddMenuItem(
                            ApplicationBar, 
                            AppResources.Pin,
                            Pin_Click),
                        AppResources.FindPeople,
                        FindPeople_Click),
                    XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute,
                    Mute_Click),
                AppResources.Settings,
                Settings_Click);
        }

        void ListOfRecent_FetchNextPage(object sender, VineListUserControl.FetchNextPageEventArgs e)
        {
            // The false flag selects the recent timeline; PageNumber tells the controller which
            // page comes next.
            e.Result = VineNetworkController.GetChannelTimeline<VineTimelineData>(_channel, false, e.PageNumber, true);
        }

        /// <summary>
        /// True selects the popular timeline. The request is not awaited here but handed back
        /// through e.Result for the list control.
        /// </summary>
        void ListOfPopular_FetchNextPage(object sender, VineListUserControl.FetchNextPageEventArgs e)
        {
            e.Result = VineNetworkController.GetChannelTimeline<VineTimelineData>(_channel, true, e.PageNumber, true);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The QueryString indexer throws when a key is missing, so the channel, name, navRGB
            // and titleRGB keys must all be present, and the icon key too in setIcon.
            Channel = this.NavigationContext.QueryString[VineConstants.KEY_CHANNEL];
            ChannelName = this.NavigationContext.QueryString["name"];

            string rgbNavBar = this.NavigationContext.QueryString["navRGB"];
            string rgbTitle = this.NavigationContext.QueryString["titleRGB"];

            

            ExploreTitle.Text = ChannelName;
            // The colour is parsed as plain hex digits with no leading '#'. For example, "FF8000"
            // gives 0xFF8000; the shifts and masks then yield red 255, green 128 and blue 0, with
            // alpha fixed at 255.
            _rgbNav = int.Parse(rgbNavBar, System.Globalization.NumberStyles.HexNumber);
            int rgbTitleColor = int.Parse(rgbTitle, System.Globalization.NumberStyles.HexNumber);

            SolidColorBrush brushTitle = new SolidColorBrush(Color.FromArgb(255,
                (byte)(rgbTitleColor >> 16),
                (byte)((rgbTitleColor >> 8) & 255),
                (byte)(rgbTitleColor & 255)));

            SolidColorBrush brushNav = new SolidColorBrush(Color.FromArgb(255,
                (byte)(_rgbNav >> 16), 
                (byte)((_rgbNav >> 8) & 255),
                (byte)(_rgbNav & 255)));

            LayoutRoot.Background = brushNav;

            // The system tray text uses the same colour as the page titles.
            Microsoft.Phone.Shell.SystemTray.ForegroundColor = Color.FromArgb(255,
                (byte)(rgbTitleColor >> 16), 
                (byte)((rgbTitleColor >> 8) & 255), 
                (byte)(rgbTitleColor & 255));

            RecentTitle.Foreground = brushTitle;
            PopularTitle.Foreground = brushTitle;
            ExploreTitle.Foreground = brushTitle;

            setIcon();

            // Queued on the dispatcher, so this block runs after OnNavigatedTo has returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The page counts as pinned when a live tile's URI contains this page's source
                // URI. A null match means no tile exists, and the pin label is shown instead of
                // unpin.
                var primaryTile = ShellTile.ActiveTiles
                    .FirstOrDefault(o => o.NavigationUri.ToString().Contains(NavigationService.Source.ToString()));

                AppBarHelper.SetMenuText(primaryTile == null, AppResources.Pin, AppResources.Unpin);

                AppBarHelper.SetMenuText(XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute);

                ListOfRecent.ParentLayoutRoot = LayoutRoot;
                ListOfPopular.ParentLayoutRoot = LayoutRoot;

                // Each progress bar is shown and animates only while its own list reports IsBusy.
                PopularProgressIndicator.SetBinding(ProgressBar.VisibilityProperty, new System.Windows.Data.Binding("IsBusy") { Source = ListOfPopular, Converter = new BoolToVisibilityConverter() });
                PopularProgressIndicator.SetBinding(ProgressBar.IsIndeterminateProperty, new System.Windows.Data.Binding("IsBusy") { Source = ListOfPopular });
                RecentProgressIndicator.SetBinding(ProgressBar.VisibilityProperty, new System.Windows.Data.Binding("IsBusy") { Source = ListOfRecent, Converter = new BoolToVisibilityConverter() });
                RecentProgressIndicator.SetBinding(ProgressBar.IsIndeterminateProperty, new System.Windows.Data.Binding("IsBusy") { Source = ListOfRecent });

                PopulatePopularAndRecent();

                // Called with null event args, which is fine because the handler reads only the
                // sender's SelectedIndex. This reapplies the playback and DataContext state for
                // whichever pivot item is selected.
                pivotPopularAndRecents_SelectionChanged(pivotPopularAndRecent, null);
                
            }));

            base.OnNavigatedTo(e);
        }

        private void setIcon()
        {
            string icon = this.NavigationContext.QueryString["icon"];
            // The full icon URL is also stored in BgImagePath, which Pin_Click passes on as the
            // tile image.
            string uri = BgImagePath = VineConstants.VINE_BASE_URL + icon;
            BitmapImage img = new BitmapImage(new Uri(uri, UriKind.Absolute));
            img.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(image_ImageFailed);
            img.ImageOpened +=new EventHandler<RoutedEventArgs>(image_ImageOpened);
            ExploreIcon.Source = img;
        }

        void image_ImageOpened(object sender, RoutedEventArgs e)
        {
            ExploreIcon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clearing Source is what lets the network-failure retry actions detect a failed icon and
        /// call setIcon again.
        /// </summary>
        void image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ExploreIcon.Visibility = Visibility.Collapsed;
            ExploreIcon.Source = null;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While a popup is open, Back closes the popup and stays on this page. It also clears
            // both busy flags, which hides the bound progress bars.
            if (windows_phone.Social.PlatformFactory.IsCurrentPopupOpen())
            {
                e.Cancel = true;

                ListOfPopular.IsBusy = false;
                ListOfRecent.IsBusy = false;

                windows_phone.Social.PlatformFactory.DismissCurrentPopup();
            }

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Only '&amp;' is escaped: "a&amp;b" becomes "a%26b", and UrlDecode turns it back.
        /// </summary>
        public static string UrlEncode(string src)
        {
            return src.Replace("&", "%26");
        }

        public static string UrlDecode(string src)
        {
            return src.Replace("%26", "&");
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Both lists stop playback before the page is left, whichever pivot item was showing.
            ListOfRecent.StopPlayingVideo = true;
            ListOfPopular.StopPlayingVideo = true;
            
        }

        /// <summary>
        /// Loads page one of the popular timeline into the sending list, passing ForceRefresh
        /// through. On success the list shows the data, or collapses when it is empty. On any
        /// failure it gets empty data and the failure panel is shown. Either way, RefreshComplete
        /// runs and IsBusy is cleared.
        /// </summary>
        public async void RefreshPopular(object sender, VineListUserControl.RefreshDataEventArgs args)
        {

            VineListUserControl EventSender = sender as VineListUserControl;
            EventSender.IsBusy = true;

            VineBaseServerResponse<VineTimelineData> response = await VineNetworkController.GetChannelTimeline<VineTimelineData>(_channel, true, 1, args.ForceRefresh);

            if (response != null && response.Success == true && response.Data != null)
            {
                // A missing Records collection becomes an empty one, so the list binds to a
                // collection instead of null.
                if (response.Data != null && response.Data.Records == null)
                    response.Data.Records = new System.Collections.ObjectModel.ObservableCollection<VineTimelineRecord>();

                EventSender.DataContext = response.Data;
                // With zero items the list is collapsed, not shown empty.
                EventSender.Visibility = (response.Data.Count == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
                PopularNetworkFailure.Visibility = Visibility.Collapsed;
                
            }
            else
            {
                // Replacing DataContext with empty data clears rows left from an earlier
                // successful load.
                EventSender.DataContext = new VineTimelineData
                {
                };

                PopularNetworkFailure.Visibility = Visibility.Visible;
                
            }

            EventSender.RefreshComplete();
            EventSender.IsBusy = false;
        }

        /// <summary>
        /// Same flow as RefreshPopular, but false selects the recent timeline, and failures show
        /// RecentNetworkFailure.
        /// </summary>
        public async void RefreshRecent(object sender, VineListUserControl.RefreshDataEventArgs args)
        {
            VineListUserControl EventSender = sender as VineListUserControl;
            EventSender.IsBusy = true;

            VineBaseServerResponse<VineTimelineData> response = await VineNetworkController.GetChannelTimeline<VineTimelineData>(_channel, false, 1, args.ForceRefresh);

            if (response != null && response.Success == true && response.Data != null)
            {
                if (response.Data != null && response.Data.Records == null)
                    response.Data.Records = new System.Collections.ObjectModel.ObservableCollection<VineTimelineRecord>();

                EventSender.DataContext = response.Data;
                EventSender.Visibility = (response.Data.Count == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
                RecentNetworkFailure.Visibility = Visibility.Collapsed;
                
            }
            else
            {
                EventSender.DataContext = new VineTimelineData
                {
                };

                RecentNetworkFailure.Visibility = Visibility.Visible;
                
            }

            EventSender.RefreshComplete();
            EventSender.IsBusy = false;
        }

        /// <summary>
        /// Neither call is awaited, so both requests start together and this method returns once
        /// each has reached its first await.
        /// </summary>
        public void PopulatePopularAndRecent()
        {
            RefreshPopular(ListOfPopular, new VineListUserControl.RefreshDataEventArgs { ForceRefresh = false });
            RefreshRecent(ListOfRecent, new VineListUserControl.RefreshDataEventArgs { ForceRefresh = false });
        }

        /// <summary>
        /// Index 0 is the popular item. Only the list on the selected item may play, and the page
        /// DataContext follows the selection.
        /// </summary>
        private void pivotPopularAndRecents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Pivot pivot = sender as Pivot;
            if (pivot.SelectedIndex == 0)
            {
                ListOfRecent.StopPlayingVideo = true;
                ListOfPopular.StopPlayingVideo = false;
                DataContext = _popularViewModel;

            }
            else
            {
                ListOfRecent.StopPlayingVideo = false;
                ListOfPopular.StopPlayingVideo = true;
                DataContext = _recentViewModel;
            }
        }

        private void Pin_Click(object sender, System.EventArgs e)
        {
            AppBarHelper.Tap_Pin(this, Channel, ChannelName, true, BgImagePath, _rgbNav);
        }

        private void FindPeople_Click(object sender, System.EventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_FIND_PEOPLE_PAGE, UriKind.Relative));
        }

        private void Mute_Click(object sender, System.EventArgs e)
        {
            AppBarHelper.AppBarHelperMute_Click();
        }

        private void Settings_Click(object sender, System.EventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_PAGE, UriKind.Relative));
        }
    }
}
