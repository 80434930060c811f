/*
 * Runs a two-tab pivot page for finding people to follow. Tab 0 lists users matched from the
 * phone's contacts once the user taps connect. Tab 1 lists Twitter friends, fetched each time the
 * page is shown if a Twitter connection exists. Two loading flags drive the progress indicator of
 * whichever tab is selected, so setting a flag or changing the pivot refreshes that indicator. The
 * selected tab index is saved to page State when leaving and restored on non-new navigation. A
 * shared _processingClick flag ignores follow and contact-loading taps while one is still pending.
 */
#region

using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Utilities;
using jallevo.Resources;
#endregion



namespace syterex
{
    public partial class VineFindPeoplePage : PhoneApplicationPage
    {
        #region CTOR && HOW CLASS WORKS
        private windows_phone.Social.Platform objPlatform;
        
        public Grid ParentLayoutRoot
        {
            get;
            set;
        }

        public VineFindPeoplePage()
        {
            // InitializeComponent
            InitializeComponent();

            // The handler removes itself on first run, so the deferred setup below happens once
            // per page instance.
            Loaded += VineFindPeoplePage_Loaded;
        }

        private void VineFindPeoplePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing matters because a page can raise Loaded again, for example after
            // navigating back to it.
            Loaded -= VineFindPeoplePage_Loaded;

            // BeginInvoke defers the work until after the current layout pass. Pivot_Changed is
            // called with null args only to sync the indicator with the current tab, since it
            // reads nothing but SelectedIndex.
            Dispatcher.BeginInvoke(() =>
            {
                Pivot_Changed(PivotPanel, null);
                ListOfUsers.IsPullToRefreshEnabled = false;
            });
        }

        /// <summary>
        /// OnNavigatedTo
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // set the width
            headerMail.Width = headerSearch.Width = headerTwitter.Width = Application.Current.Host.Content.ActualWidth / 3;
            // Each header gets a third of the screen width (a 480-wide screen gives 160 each). The
            // -22 left margin pulls every header left by the same amount.
            headerMail.Margin = headerSearch.Margin = headerTwitter.Margin = new Thickness(-22, 0, 0, 0);

            PerformLocalizationAdjustments();
            
            // set the right pivot
            if (e.NavigationMode != NavigationMode.New && State.ContainsKey("PivotIndex"))
            {
                // The saved index is used only when returning to the page, not on a New
                // navigation. A missing or wrong value type, or an index the pivot rejects, is
                // swallowed so the default tab stays.
                try
                {

                    PivotPanel.SelectedIndex = (int)State["PivotIndex"];
                }
                catch (Exception)
                {
                }
            }

            // This is async void and not awaited, so base.OnNavigatedTo runs before the fetch
            // ends. Running on every visit means that returning from the Twitter login page
            // re-checks the connection and loads friends.
            PullTwitterContactsIfLoggedIn();

            base.OnNavigatedTo(e);
        }
        
        /// <summary>
        /// Localization
        /// </summary>
        private void PerformLocalizationAdjustments()
        {
            // some language need to flip the strings
            if (!String.IsNullOrEmpty(AppResources.Z_FIND_PEOPLE_PAGE_REVERSE_WORDS_BUTTONS) && AppResources.Z_FIND_PEOPLE_PAGE_REVERSE_WORDS_BUTTONS != "0")
            {
                 // Swapping happens when the resource is non-empty and not "0". It swaps the two
                 // text parts of each of the five buttons.
                 LocalizationUtilities.SwapStrings(PeopleHubButtonFirstString, PeopleHubButtonSecondString);
                 LocalizationUtilities.SwapStrings(TwitterButtonFirstString, TwitterButtonSecondString);
                 LocalizationUtilities.SwapStrings(SearchPeopleButtonFirstString, SearchPeopleButtonSecondString);
                 LocalizationUtilities.SwapStrings(InviteViaTextFirstString, InviteViaTextSecondString);
                 LocalizationUtilities.SwapStrings(InviteViaEmailFirstString, InviteViaEmailSecondString);
            }
        }
        
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Backing field for the contacts tab; the property setter refreshes the indicator on every
        /// assignment.
        /// </summary>
        bool _loadingPeople = false;
        bool LoadingPeople
        {
            get
            {
                return _loadingPeople;
            }
            set
            {
                _loadingPeople = value;
                UpdateLoadingIndicator();
            }
        }
        
        /// <summary>
        /// Backing field for the Twitter tab; it defaults to false, like _loadingPeople.
        /// </summary>
        bool _loadingTwitter;
        bool LoadingTwitter
        {
            get
            {
                return _loadingTwitter;
            }
            set
            {
                _loadingTwitter = value;
                UpdateLoadingIndicator();
            }
        }
        #endregion

        #region TAP AND CHECK METHODS
        /// <summary>
        /// Tap and Check Methods
        /// </summary>
        private void Pivot_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Also called from the Loaded handler with a null e, which is harmless because e is
            // never read.
            UpdateLoadingIndicator();
        }

        /// <summary>
        /// UpdateLoadingIndicator
        /// </summary>
        private void UpdateLoadingIndicator()
        {
            // Only the selected tab's indicator is written, and any other index leaves both alone.
            // If LoadingTwitter changes while tab 0 is shown, the Twitter indicator keeps its old
            // state until this runs again with index 1.
            switch (PivotPanel.SelectedIndex)
            {
                case 0: // Vine
                    // dont show if no data is about to show
                    PeopleProgressIndicator.Visibility = LoadingPeople ? Visibility.Visible : Visibility.Collapsed;
                    PeopleProgressIndicator.IsIndeterminate = LoadingPeople;
                    break;
                case 1: // Twitter
                    // dont show if no data is about to show
                    TwitterProgressIndicator.Visibility = LoadingTwitter ? Visibility.Visible : Visibility.Collapsed;
                    TwitterProgressIndicator.IsIndeterminate = LoadingTwitter;
                    break;
            }
        }

        /// <summary>
        /// PullTwitterContactsIfLoggedIn
        /// </summary>
        private async void PullTwitterContactsIfLoggedIn()
        {
            // If not connected, the else branch shows the prompt image and the connect button
            // instead of fetching.
            if (await ProfileManager.Instance.IsTwitterConnected())
            {
                try
                {
                    // The flag and the disabled button are reset in finally, so they recover even
                    // if GetTwitterFriends throws. Disabling the button stops a login trip while
                    // the fetch is running.
                    LoadingTwitter = true;
                    ConnectToTwitterButton.IsEnabled = false;

                    var serverResponse = await VineNetworkController.GetTwitterFriends();
                    // A null response and an unsuccessful response are treated the same way. Data
                    // becomes the list's DataContext, which Tap_TwitterHeader later reads as
                    // ObservableCollection<VineUser>.
                    if (serverResponse != null && serverResponse.Success == true)
                    {
                        NotConnectedToTwitterImg.Visibility = Visibility.Collapsed;
                        ConnectToTwitterButton.Visibility = Visibility.Collapsed;
                        ListOfTwitterFriends.Visibility = Visibility.Visible;
                        ListOfTwitterFriends.DataContext = serverResponse.Data;
                    }
                    else
                    {
                        // On failure the list and prompt visibility are left as they were.
                        MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
                        
                    }
                }
                finally
                {
                    LoadingTwitter = false;
                    ConnectToTwitterButton.IsEnabled = true;
                }
            }
            else
            {
                // not conneted, show the path
                NotConnectedToTwitterImg.Visibility = Visibility.Visible;
                ConnectToTwitterButton.Visibility = Visibility.Visible;
            }
            
        }

        /// <summary>
        /// Tap_SearchPeople
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_SearchPeople(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(VineConstants.URL_SEARCH_PAGE, UriKind.Relative));
        }

        /// <summary>
        /// Tap_InviteText
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_InviteText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            syterex.Utilities.VineSendInviteUtility.SendTextMessageInvite();
        }

        /// <summary>
        /// Tap_InviteMail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_InviteMail(object sender, System.Windows.Input.GestureEventArgs e)
        {
            syterex.Utilities.VineSendInviteUtility.SendEmailInvite();
        }

        /// <summary>
        /// Tap Follow button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public bool _processingClick = false;
        /// <summary>
        /// The guard makes a second tap a no-op while a follow or unfollow request is pending. It
        /// also blocks Tap_ConnectToPeopleApp and Tap_ConnectToTwitter during that time.
        /// </summary>
        private async void Tap_FollowClicked(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_processingClick)
            {
                return;
            }

            _processingClick = true;

            // The tapped element's DataContext is the list row's VineUser.
            var user = (sender as FrameworkElement).DataContext as VineUser;

            // IsFollowing picks the direction: false sends follow, true sends unfollow. The user
            // id is sent as a string.
            if (!user.IsFollowing)
            {
                var result = await VineNetworkController.FollowUser(user.UserData.UserId.ToString());
                
                if (result != null && result.Success == true)
                {
                    // Both the row object and its UserData are set (1 = following, 0 = not), so
                    // the two copies agree. They change only after the server reports success.
                    user.Following = 1;
                    user.UserData.Following = 1;
                }
                else
                {
                    // A failed call leaves both Following values unchanged.
                    MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
            }
            else
            {
                var result = await VineNetworkController.UnfollowUser(user.UserData.UserId.ToString());
            
                if (result != null && result.Success == true)
                {
                    user.Following = 0;
                    user.UserData.Following = 0;
                }
                else
                {
                    MessageBox.Show(AppResources.NoResponseFromServerError, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
            }

            _processingClick = false;
        }

        /// <summary>
        /// Tap
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_UserClicked(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var user = (sender as FrameworkElement).DataContext as VineUser;
            
            // Builds URL_PROFILE_PAGE + "?" + KEY_USER_ID + "=" + id. For an id of 42 the query
            // part is "?" + KEY_USER_ID + "=42".
            NavigationService.Navigate(new Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + user.UserData.UserId, UriKind.Relative));
        }

        /// <summary>
        /// Tap_ConnectToPeopleApp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Tap_ConnectToPeopleApp(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Shares the guard with the follow handler, so loading contacts and following never
            // overlap.
            if (_processingClick)
            {
                return;
            }

            _processingClick = true;

            try
            {
                // Setting this turns the tab-0 indicator on if tab 0 is selected.
                LoadingPeople = true;
                var serverResponse= await VineNetworkController.GetUserContacts();

                if (serverResponse != null && serverResponse.Success == true && serverResponse.Data != null)
                {
                    // An empty result shows a message and returns early; finally still clears the
                    // loading flag and the guard.
                    if (serverResponse.Data.Count == 0)
                    {
                        MessageBox.Show(AppResources.NoContactsFound);

                        ConnectToContactsButton.IsEnabled = true;
                        return;
                    }

                    // there are people, show the list
                    NoPeopleAppListImg.Visibility = Visibility.Collapsed;
                    ConnectToContactsButton.Visibility = Visibility.Collapsed;
                    ListOfUsers.Visibility = Visibility.Visible;
                    ListOfUsers.DataContext = serverResponse.Data;
                }
                else
                {
                    // The network check only chooses which message to show for a failed or null
                    // response.
                    if (DeviceNetworkInformation.IsNetworkAvailable)
                    {
                        MessageBox.Show(AppResources.UnableToFindContacts, VineConstants.APP_NAME, MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show(AppResources.NoNetworkConnection, VineConstants.APP_NAME, MessageBoxButton.OK);
                    }
                }
                ConnectToContactsButton.IsEnabled = true;
            }
            finally
            {
                // Runs on every exit, including the early return and exceptions, so the button is
                // always re-enabled and the guard released.
                ConnectToContactsButton.IsEnabled = true;
                LoadingPeople = false;
                _processingClick = false;
            }
        }

        /// <summary>
        /// Tap_ConnectToTwitter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_ConnectToTwitter(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_processingClick)
            {
                return;
            }

            // Opens the login page with the two query constants joined by "&". When the user comes
            // back, OnNavigatedTo re-runs PullTwitterContactsIfLoggedIn to pick up the new
            // connection.
            NavigationService.Navigate(new Uri(VineConstants.URL_VINE_LOGIN_PAGE + "?" + VineConstants.QS_ISTWITTERLOGIN + "&" + VineConstants.QS_GOBACK, UriKind.Relative));
            _processingClick = false;
        }

        /// <summary>
        /// Tap_PeopleHub
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_PeopleHub(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // disregard if list is empty
            var list = ListOfUsers.DataContext as ObservableCollection<VineUser>;
            // Before contacts load, DataContext is not an ObservableCollection (null cast), so the
            // tap does nothing. An empty list also does nothing.
            if (list == null || list.Count == 0)
            {
                return;
            }

            // A tap on the already-selected tab scrolls its list to the first user. Otherwise it
            // just switches to tab 0.
            if (PivotPanel.SelectedIndex == 0)
            {
                ListOfUsers.BringIntoView(list[0]);
            }
            else
            {
                PivotPanel.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Tap_TwitterHeader
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_TwitterHeader(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // disregard if list is empty
            var list = ListOfTwitterFriends.DataContext as ObservableCollection<VineUser>;
            // Same rule as Tap_PeopleHub: no Twitter list, or an empty one, makes the tap a no-op.
            if (list == null || list.Count == 0)
            {
                return;
            }

            // On tab 1 the list scrolls to its first friend; from another tab the tap only selects
            // tab 1.
            if (PivotPanel.SelectedIndex == 1)
            {
                ListOfTwitterFriends.BringIntoView(list[0]);
            }
            else
            {
                PivotPanel.SelectedIndex = 1;
            }
        }

        #endregion

        #region NAVIGATION DATA
        /// <summary>
        /// OnNavigatedFrom
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Saved on every navigation away. OnNavigatedTo reads it back only for non-New
            // navigations.
            State["PivotIndex"] = PivotPanel.SelectedIndex;

            base.OnNavigatedFrom(e);
        }

        #endregion
    }
}
