/*
 * Shows a user's activity feed merged with pending follow requests in a Telerik list, and
 * remembers when activity was last seen. PopulateActivityUserControl fetches both feeds at once
 * through SetupActivityData, binds the merged records to ListOfActivity and stores the newest
 * activity time in isolated storage settings. CheckForNewActivity compares a fresh fetch against
 * that stored time. The pull-to-refresh and load-more handlers share the _isLoadingActivity flag
 * and the _activityPages counter, and they reuse the user id and view model saved by
 * PopulateActivityUserControl, so that method must run first. Item images are loaded when list
 * containers are realized and released when they are recycled.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using System.Linq;

namespace syterex
{
    public partial class VineActivityUserControl : UserControl
    {
        /// <summary>
        /// The default of true makes the control report busy until the first populate finishes.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof (bool), typeof (VineActivityUserControl), new PropertyMetadata(true));
        public bool newActivityItemsExist;
        private string _userId;
        private VineMainPageViewModel _mainPageViewModel;

        public event EventHandler ActivityLoaded;
        public event EventHandler NetworkError;
        /// <summary>
        /// Set by both the refresh and the load-more paths so that a second request is dropped
        /// while one is running.
        /// </summary>
        private bool _isLoadingActivity = false;
        /// <summary>
        /// Number of activity pages now in the list; reset to 1 on each full populate that has
        /// activities, and raised only after a load-more succeeds.
        /// </summary>
        private int _activityPages = 1;

        public VineActivityUserControl()
        {
            InitializeComponent();
        }

        public bool IsBusy
        {
            get { return (bool) GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public void ScrollToTop()
        {
            // Any exception from BringIntoView is ignored, so a failed scroll never reaches the
            // caller.
            try
            {
                var data = ListOfActivity.DataContext as VineActivityData;
                if (data != null && data.CombinedRecords.Count > 0)
                {
                    ListOfActivity.BringIntoView(data.CombinedRecords[0]);
                }
            }
            catch (Exception)
            {
                //swallow this.
            }
        }

        public async Task PopulateActivityUserControl(string userId, VineMainPageViewModel mainPageViewModel, bool forceRefresh = false)
        {
            _userId = userId;
            _mainPageViewModel = mainPageViewModel;
            IsBusy = true;
            // SetupActivityData returns null when either request fails, which raises NetworkError
            // and leaves the list and stored time unchanged.
            VineActivityData data = await SetupActivityData(userId, forceRefresh);
            IsBusy = false;

            if (data == null)
            {
                if (NetworkError != null)
                    NetworkError(this, null);
            }
            else
            {
                if (data.HasFollowRequests)
                {
                    ListOfActivity.ListHeaderTemplate = (DataTemplate) Resources["HeaderTemplate"];
                } else
                {
                    ListOfActivity.ListHeaderTemplate = null;
                }

                // The control gets a fresh view model, but ListOfActivity keeps its own
                // DataContext. When there are no activities, the list's DataContext is not
                // replaced, so it keeps the records it already had.
                DataContext = new VineActivityViewModel {HasActivities = data.HasActivities};
                if (data.HasActivities)
                {
                    // INFO: Specifically targeting just ListOfActivity.DataContext.
                    ListOfActivity.DataContext = data;
                    _activityPages = 1;
                }
                if (ActivityLoaded != null)
                    ActivityLoaded(this, null);

                mainPageViewModel.NewActivitiesExist = false;
                // With no activities the current UTC time is stored, so later checks compare
                // against the moment of this fetch.
                var newActivityDate = data.HasActivities ? data.NewestDatetime : DateTime.UtcNow;
                if (IsolatedStorageSettings.ApplicationSettings.Contains(VineConstants.KEY_LAST_ACTIVITY_FETCH_TS))
                    IsolatedStorageSettings.ApplicationSettings[VineConstants.KEY_LAST_ACTIVITY_FETCH_TS] = newActivityDate;
                else
                    IsolatedStorageSettings.ApplicationSettings.Add(VineConstants.KEY_LAST_ACTIVITY_FETCH_TS, newActivityDate);

                // A failed save is ignored so that the list update already shown is not affected.
                try
                {
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
                catch
                {
                    /*swallow this error if any.*/
                }
            }
        }

        /// <summary>
        /// Forces a network refresh but neither updates the list nor stores a new time; it only
        /// reports whether newer activity exists.
        /// </summary>
        public async Task<bool> CheckForNewActivity(string userId)
        {
            var activityData = await SetupActivityData(userId, true);
            return hasNewerActivity(activityData, IsolatedStorageSettings.ApplicationSettings);
        }

        private async Task<VineActivityData> SetupActivityData(string userId, bool forceRefresh = false)
        {
            VineActivityData data = null;
            // Both requests start before any await, so they run at the same time. Awaiting the
            // finished tasks after WhenAll only reads their results.
            Task<VineBaseServerResponse<VineActivityData>> activityTask = VineNetworkController.GetActivity(userId, forceRefresh);
            Task<VineBaseServerResponse<VineActivityData>> followRequestTask = VineNetworkController.GetFollowRequests(userId);
            await Task.WhenAll(activityTask, followRequestTask);

            var activityResponse = await activityTask;
            var followRequestResponse = await followRequestTask;
            // Data is returned only when both responses exist and succeeded; anything else yields
            // null.
            if (activityResponse != null && activityResponse.Success == true && followRequestResponse != null &&
                followRequestResponse.Success == true)
            {
                data = activityResponse.Data;
                data.CombinedRecords = CombineActivityData(activityResponse.Data, followRequestResponse.Data);
                // This flag decides whether PopulateActivityUserControl shows the follow-request
                // header.
                data.HasFollowRequests = followRequestResponse.Data.ActivityRecords.Count > 0;
            }

            return data;
        }

        private ObservableCollection<VineActivityRecord> CombineActivityData(VineActivityData activityData, VineActivityData followData)
        {
            if (activityData != null && followData != null)
            {
                // Follow requests come first, then activity, so requests sit at the top. Example:
                // 2 requests and 3 activities give 5 records, with the requests at indices 0 and
                // 1.
                var list = followData.ActivityRecords.ToList<VineActivityRecord>();
                list.AddRange(activityData.ActivityRecords);
                return new ObservableCollection<VineActivityRecord>(list);
            }

            // If either input is null, the result is an empty collection rather than null.
            return new ObservableCollection<VineActivityRecord>();
        }

        private Boolean hasNewerActivity(VineActivityData activityData, IsolatedStorageSettings setting)
        {
            if (activityData == null)
                return false;

            // Example: with 10:00 stored and a newest record at 10:05 the result is true; with
            // equal times it is false. With no stored key, any activity counts as new.
            return activityData.HasActivities && (!setting.Contains(VineConstants.KEY_LAST_ACTIVITY_FETCH_TS) ||
                                                  (setting.Contains(VineConstants.KEY_LAST_ACTIVITY_FETCH_TS)
                                                   && ((DateTime) setting[VineConstants.KEY_LAST_ACTIVITY_FETCH_TS]) <
                                                      activityData.NewestDatetime));
        }

        // Performance optimised for scrolling based on - Load/Unload based on Item State changed
        // http://www.telerik.com/help/windows-phone/listbox-managing-the-item-containers.html

        private async void ListOfActivity_RefreshRequested(object sender, EventArgs e)
        {
            await LoadActivity();
        }

        public async Task LoadActivity()
        {
            // A refresh requested during another load returns at once.
            if (_isLoadingActivity == true) return;
            _isLoadingActivity = true;
            try
            {
                await PopulateActivityUserControl(this._userId, this._mainPageViewModel, true);
            }
            finally
            {
                _isLoadingActivity = false;
                ListOfActivity.StopPullToRefreshLoading(true);
            }
        }
        /// <summary>
        /// Load more: the next page of activity joins the end of the list, until all the server
        /// counts are shown.
        /// </summary>
        private async void ListOfActivity_DataRequested(object sender, EventArgs e)
        {
            var data = ListOfActivity.DataContext as VineActivityData;
            // Example: Size 20 and Count 45. After 2 pages, 40 < 45, so page 3 is requested. After
            // 3 pages, 60 ≥ 45, so nothing more loads.
            if (_isLoadingActivity || data == null || data.NetworkFailed || _activityPages * data.Size.GetValueOrDefault() >= data.Count.GetValueOrDefault())
                return;
            _isLoadingActivity = true;
            // Asks the server for the page after the last one loaded, bypassing any cache.
            var response = await VineNetworkController.GetActivity(_userId, true, _activityPages + 1);
            if (response != null && response.Success == true && response.Data.ActivityRecords != null)
            {
                _activityPages++;
                // CombinedRecords is an ObservableCollection, so each added record shows up in the
                // list at once.
                foreach (var record in response.Data.ActivityRecords)
                    data.CombinedRecords.Add(record);
            }
            // The flag is cleared whether or not the request succeeded, so a failed page can be
            // retried by the next load-more request.
            _isLoadingActivity = false;
        }

        private void ListOfActivity_ItemStateChanged(object sender, ItemStateChangedEventArgs e)
        {
            // The event carries only the data item, so the item's container is looked up. If none
            // is found, nothing happens.
            var container = ListOfActivity.GetContainerForItem(e.DataItem) as RadDataBoundListBoxItem;

            var avatar = e.DataItem as IVineAvatar;
            var thumbnail = e.DataItem as IVineThumbnail;
            var bitmapImage = new BitmapImage();

            if (container != null)
            {
                // A container being realized gets bitmaps that are created in the background and
                // decoded at a logical height of 56, which keeps the decoded images small while
                // scrolling. Thumbnail URLs must be absolute; avatar URLs may also be relative.
                if (e.State == ItemState.Realizing)
                {
                    foreach (var img in container.ChildrenOfType<Image>())
                    {
                        if (img.Name == "ThumbnailImg" && !string.IsNullOrEmpty(thumbnail.ThumbnailUrl))
                        {
                            bitmapImage = new BitmapImage(new Uri(thumbnail.ThumbnailUrl, UriKind.Absolute));
                            bitmapImage.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                            bitmapImage.DecodePixelType = DecodePixelType.Logical;
                            bitmapImage.DecodePixelHeight = 56;
                            img.Source = bitmapImage;
                        }
                        else if (img.Name == "AvatarImg" && !string.IsNullOrEmpty(avatar.AvatarUrl))
                        {
                            bitmapImage = new BitmapImage(new Uri(avatar.AvatarUrl, UriKind.RelativeOrAbsolute));
                            bitmapImage.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                            bitmapImage.DecodePixelType = DecodePixelType.Logical;
                            bitmapImage.DecodePixelHeight = 56;
                            img.Source = bitmapImage;
                        }
                    }
                }

                // A recycled container is reused for another item. Clearing the bitmap's UriSource
                // and the Source lets the image be released, and the next item does not briefly
                // show the old picture.
                if (e.State == ItemState.Recycled)
                {
                    foreach (Image img in container.ChildrenOfType<Image>())
                    {
                        if (img.Name == "ThumbnailImg" || img.Name == "AvatarImg")
                        {
                            BitmapImage src = img.Source as BitmapImage;
                            if (img.Source != null)
                                src.UriSource = null;
                            img.Source = null;
                        }
                    }
                }
            }
        }
    }
}
