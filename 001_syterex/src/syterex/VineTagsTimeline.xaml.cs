/*
 * Shows a list of posts for one hashtag, or for the popular or trending feed, chosen from the
 * query string when the page is navigated to. OnNavigatedTo stores the feed kind in _tagType and
 * the tag in _tagName. ListOVines_RefreshData then loads page one through FetchAppropriateFeed,
 * and the list control asks for later pages through ListOVines_FetchNextPage, which uses the same
 * selector. The NoResultsFound panel replaces the list when a load fails or returns no records,
 * and its refresh action reloads with the cache bypassed. The app bar offers pinning or unpinning
 * a live tile for the current page URI, mute, people search and settings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using windows_phone.Social;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using Telerik.Windows.Controls;

using jallevo;
using jallevo.Resources;

namespace syterex
{
    public partial class VineTagsTimeline
    {
        #region Ctor & Tombstoning
        public VineTagsTimeline()
        {
            InitializeComponent();

            // Retrying from the empty or error panel reloads page one with ForceRefresh set,
            // unlike the first load in OnNavigatedTo, which allows cached data.
            NoResultsFound.RefreshAction = () => ListOVines_RefreshData(ListOVines, new VineListUserControl.RefreshDataEventArgs { ForceRefresh = true });

            _viewModel = new VineMainPageViewModel();
            DataContext = _viewModel;

            // The progress indicator's visibility and its indeterminate animation both follow the
            // list control's IsBusy, so it appears and animates only while a load is marked busy.
            var bind = new Binding("IsBusy") { Source = ListOVines, Converter = new BoolToVisibilityConverter() };
            BindingOperations.SetBinding(ProgressIndicator, ProgressBar.VisibilityProperty, bind);

            var bind2 = new Binding("IsBusy") { Source = ListOVines};
            BindingOperations.SetBinding(ProgressIndicator, ProgressBar.IsIndeterminateProperty, bind2);

            AddAppBarMenuItems();
        }

        private void AddAppBarMenuItems()
        {
            // The nested calls run innermost first, so the items are added in the order pin, find
            // people, mute, settings. The mute item receives the current muted state and both
            // labels. Pin starts with the Pin label, and SetPinMenuItem corrects it after
            // navigation.
            AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(ApplicationBar, AppResources.Pin, Pin_Click), AppResources.FindPeople, FindPeople_Click),
            XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute, Mute_Click), AppResources.Settings, Settings_Click);
        }

        /// <summary>
        /// Selects the call FetchAppropriateFeed makes: Tag uses _tagName, Popular uses the popular
        /// feed and Recent uses the trending feed.
        /// </summary>
        private enum TagType
        {
            Tag,
            Popular,
            Recent
        }

        private TagType _tagType;

        string _tagName;

        VineMainPageViewModel _viewModel;
        #endregion

        #region Vine data

        /// <summary>
        /// Maps _tagType to the network call for the requested page, passing forceRefresh through
        /// so each caller decides whether cached data may be used. Page one is requested by
        /// ListOVines_RefreshData and later pages by ListOVines_FetchNextPage.
        /// </summary>
        private Task<VineBaseServerResponse<VineTimelineData>> FetchAppropriateFeed(int pageNumber, bool forceRefresh)
        {
            switch (_tagType)
            {
                case TagType.Tag:
                    return VineNetworkController.GetTimelineForTag<VineTimelineData>(_tagName, pageNumber, forceRefresh);

                case TagType.Recent:
                    return VineNetworkController.GetTrending(pageNumber, forceRefresh);

                case TagType.Popular:
                    return VineNetworkController.GetPopular(pageNumber, forceRefresh);
            }

            return null;
        }

        /// <summary>
        /// Update the UI with the data set by the server
        /// </summary>
        /// <param name="sender">The object that sent the event. In this case the VineListUserControl</param>
        /// <param name="e">Parameters send back by the control</param>
        protected async void ListOVines_RefreshData(object sender, VineListUserControl.RefreshDataEventArgs e)
        {
            // The sender must be the list control; both callers in this class pass ListOVines.
            var ovList = sender as VineListUserControl;

            ovList.IsBusy = true;

            var vineFetchData = await FetchAppropriateFeed(1, e.ForceRefresh);

            // There are three outcomes. A success with zero records shows the no-results text with
            // no retry button. A success with records, or with no Data, binds Data to the list. A
            // failed or missing response shows the panel without changing its text or button.
            if (vineFetchData != null && vineFetchData.Success == true)
            {
                if (vineFetchData.Data != null && vineFetchData.Data.Records.Count == 0)
                {
                    ListOVines.Visibility = System.Windows.Visibility.Collapsed;
                    NoResultsFound.Visibility = System.Windows.Visibility.Visible;
                    NoResultsFound.SetErrorText(AppResources.NoResultsFound);
                    NoResultsFound.ShowButton(false);
                }
                else
                {
                    ListOVines.Visibility = System.Windows.Visibility.Visible;
                    NoResultsFound.Visibility = System.Windows.Visibility.Collapsed;

                    ovList.DataContext = vineFetchData.Data;
                }
            }
            else
            {
                ListOVines.Visibility = System.Windows.Visibility.Collapsed;
                NoResultsFound.Visibility = System.Windows.Visibility.Visible;
            }
            // Busy is cleared and RefreshComplete is called after each of the three outcomes, so
            // the control ends its refresh even when the load failed.
            ovList.IsBusy = false;
            ovList.RefreshComplete();
        }

        #endregion

        #region Events

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            string tag = null;
            string type = null;
            string title = "";

            // All three query keys are optional; type is lowercased so that any casing of popular
            // matches.
            if (NavigationContext.QueryString.ContainsKey("type"))
            {
                type = NavigationContext.QueryString["type"].ToLower();
            }

            if (NavigationContext.QueryString.ContainsKey("title"))
            {
                title = NavigationContext.QueryString["title"];
            }

            if (NavigationContext.QueryString.ContainsKey(VineConstants.KEY_TAG))
            {
                tag = NavigationContext.QueryString[VineConstants.KEY_TAG];
            }

            // A tag takes priority over type, and the header shows it with a leading #. Any type
            // other than popular selects the trending feed. When neither key is present, _tagType
            // and _tagName keep their current values.
            if (tag != null)
            {
                tagName.Text = "#" + tag;
                _tagName = tag;
                _tagType = TagType.Tag;
            }
            else if (type != null)
            {
                tagName.Text = title;
                if (type == "popular")
                {
                    _tagType = TagType.Popular;
                }
                else
                {
                    _tagType = TagType.Recent;
                }
            }

            ListOVines.ParentLayoutRoot = LayoutRoot;

            base.OnNavigatedTo(e);

            AppBarHelper.SetMenuText(XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute);

            SetPinMenuItem();

            // The refresh method is async void, so it runs until its first await and returns;
            // video playback is then re-enabled, and OnNavigatingFrom disables it again when
            // leaving.
            ListOVines_RefreshData(ListOVines, new VineListUserControl.RefreshDataEventArgs { ForceRefresh = false });

            ListOVines.StopPlayingVideo = false;
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            ListOVines.StopPlayingVideo = true;

            base.OnNavigatingFrom(e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While a popup is open, Back only closes it and clears the list's busy state instead
            // of leaving the page.
            if (PlatformFactory.IsCurrentPopupOpen() == true)
            {
                e.Cancel = true;
                ListOVines.IsBusy = false;
                PlatformFactory.DismissCurrentPopup();
            }

            base.OnBackKeyPress(e);
        }

        private void ListOVines_FetchNextPage(object sender, VineListUserControl.FetchNextPageEventArgs e)
        {
            // Later pages always bypass the cache.
            e.Result = FetchAppropriateFeed(e.PageNumber, true);
        }

        private void FindPeople_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_FIND_PEOPLE_PAGE, UriKind.Relative));
        }

        private void Mute_Click(object sender, EventArgs e)
        {
            AppBarHelper.AppBarHelperMute_Click();
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_SETTINGS_PAGE, UriKind.Relative));
        }

        /// <summary>
        /// Toggles the live tile for this page's URI. If none exists, it builds a cycle tile titled
        /// with the tag, with images saved to isolated storage under per-tag file names; otherwise
        /// it deletes the existing tile. The menu text is refreshed afterwards in both cases.
        /// </summary>
        private async void Pin_Click(object sender, EventArgs e)
        {
            var tileSource = NavigationService.Source;
            var existingTile = LiveTileHelper.GetTile(tileSource);

            if (existingTile == null)
            {
                var tileData = new RadCycleTileData();

                tileData.Title = String.Format(AppResources.TagsTileTitle, _tagName);
                tileData.SmallBackgroundImage = new Uri(VineConstants.VINE_TAGS_CYCLIC_TILE_MEDIUM, UriKind.RelativeOrAbsolute);

                // The small image is rendered from the tag text and the iconic tile image and
                // saved to isolated storage; the isostore:/ URI points the tile at that saved
                // file.
                var smallImageFileSpec = await Tile.BuildTileImage(Application.Current.Resources, _tagName, GetImageFileSpecFromTag(_tagName, true),
                    VineConstants.VINE_SEARCH_TAGS_ICONIC_TILE_SMALL, true);

                tileData.SmallBackgroundImage = new Uri("isostore:/" + smallImageFileSpec, UriKind.RelativeOrAbsolute);

                var timelineData = ListOVines.DataContext as VineTimelineData;

                // The cycle image is the thumbnail of the first post currently listed; while none
                // is listed (loading, failed or empty) the tile has no cycle image.
                if (timelineData != null && timelineData.Records != null && timelineData.Records.Count > 0)
                {
                    var firstImage = timelineData.Records.First().ThumbnailUrl;

                    var imageFileSpec = await Tile.BuildTileImage(Resources, null, GetImageFileSpecFromTag(_tagName, false), firstImage, false);

                    tileData.CycleImages = new[] { new Uri("isostore:/" + imageFileSpec, UriKind.RelativeOrAbsolute) };
                }

                LiveTileHelper.CreateOrUpdateTile(tileData, tileSource, false);
            }
            else
            {
                existingTile.Delete();
            }

            SetPinMenuItem();
        }
        #endregion

        #region Utility
        private static string GetImageFileSpecFromTag(string tag, bool small)
        {
            // Windows Phone creates a sqlite DB with tile image data. We don't want to use more than the appropriate formatted tags
            // or the first collected thumbnail. If that overflows when pinning, when other tiles are pinned the SQLite database will
            // also overflow, and the pinned tile will go blank. So always specify a common tile specific (per tag) filename.
            string filespec = small ? VineConstants.TILE_TAGSSMALL_FORMAT : VineConstants.TILE_TAGS_FORMAT;
            return string.Format(filespec, tag);
        }

        private void SetPinMenuItem()
        {
            // The item reads Unpin when any active tile's navigation URI contains the current page
            // URI as a substring, and Pin otherwise.
            var tile = ShellTile.ActiveTiles.FirstOrDefault(o => o.NavigationUri.ToString().Contains(NavigationService.Source.ToString()));

            AppBarHelper.SetMenuText(tile == null, AppResources.Pin, AppResources.Unpin);
        }
        #endregion
    }
}
