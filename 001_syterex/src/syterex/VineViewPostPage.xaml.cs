/*
 * Shows a single post, whose id arrives as a query parameter, in the same list control the
 * timeline pages use. OnNavigatedTo reads the id and calls ListOVines_RefreshData, which fetches
 * the post without forcing a refresh and binds the response data to the list. Pull-to-refresh is
 * turned off once the list loads, and deleting the post navigates back when the back stack allows.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using windows_phone.Social;

using jallevo;

namespace syterex
{
    public partial class VineViewPostPage
    {
        private string _postId;

        #region Ctor & tombstoning
        public VineViewPostPage()
        {
            InitializeComponent();

            // Scales the grid's height from the layout by the device resolution factor.
            GridOVines.Height *= ResolutionHelper.ScaleFactor;
        }
        #endregion

        #region Vine Data
        /// <summary>
        /// Update the UI with the data set by the server
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Parameters send back by the control</param>
        protected async void ListOVines_RefreshData(object sender, VineListUserControl.RefreshDataEventArgs e)
        {
            ListOVines.IsBusy = true;

            VineBaseServerResponse<VineTimelineData> vineFetchData = await VineNetworkController.GetPost(_postId, false);

            if (vineFetchData != null && vineFetchData.Success == true)
            {
                // A successful response with null Records gets an empty collection so the list
                // binds to an empty set; a failed or missing response leaves the previous
                // DataContext in place.
                if (vineFetchData.Data != null && vineFetchData.Data.Records == null)
                {
                    vineFetchData.Data.Records = new System.Collections.ObjectModel.ObservableCollection<VineTimelineRecord>();
                    ListOVines.DataContext = vineFetchData.Data;
                }
                else
                {
                    ListOVines.DataContext = vineFetchData.Data;
                }
            }

            ListOVines.IsBusy = false;
        }
        #endregion

        #region Events
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The progress indicator's bindings read their values from the list control, so they
            // follow its busy state.
            ProgressIndicator.DataContext = ListOVines;

            base.OnNavigatedTo(e);

            _postId = NavigationContext.QueryString[VineConstants.KEY_POST_ID];

            ListOVines.ParentLayoutRoot = LayoutRoot;

            // The refresh method uses neither its sender nor its event args, so null args are
            // passed.
            ListOVines_RefreshData(this, null);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While a popup is open, Back only closes it and clears the busy state instead of
            // leaving the page.
            if (PlatformFactory.IsCurrentPopupOpen() == true)
            {
                e.Cancel = true;
                ListOVines.IsBusy = false;
                PlatformFactory.DismissCurrentPopup();
            }

            base.OnBackKeyPress(e);
        }

        private void ListOVines_Loaded(object sender, RoutedEventArgs e)
        {
            ListOVines.ListOfPosts.IsPullToRefreshEnabled = false;
        }

        private void ListOVines_DeletedPost(object sender, EventArgs e)
        {
            // Once the shown post is deleted there is nothing left to display, so the page returns
            // to the previous one when navigation history allows.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void ListOVines_FetchNextPage(object sender, VineListUserControl.FetchNextPageEventArgs e)
        {
        }
        #endregion

    }
}
