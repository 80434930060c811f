/*
 * Runs a combined people and tag search, keeps it across navigation, and lets the user pin or
 * unpin the current search as a Start tile. OnNavigatedTo takes the search text and pivot either
 * from the query string built by GetUri or from the page State saved in OnNavigatedFrom, then
 * leaves the search to the Loaded event. Search queries people first and then tags, binding
 * results to the two lists and messages to the view model. GetUri and GetImageFileSpecFromQuery
 * index arrays by pivot position, so pivot 0 means people and 1 means tags. SetPinMenuItem keeps
 * the pin item in step after navigation, search, pivot changes and pinning.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using System.Windows.Threading;

namespace syterex
{
    public partial class VineSearchPage : PhoneApplicationPage
    {
        // Constructor
        public VineSearchPage()
        {
            InitializeComponent();

            // Search casts DataContext back to VineSearchPageViewModel, so a DataContext of
            // another type would leave it with a null view model.
            DataContext = new VineSearchPageViewModel();
            // Both lists start bound to empty collections; Search replaces each DataContext with
            // server data when that search finds results.
            ListOfTags.DataContext = new VineUserTags();
            ListOfUsers.DataContext = new VineUserSearchResultList();

            // SetPinMenuItem reads ApplicationBar.MenuItems[0], so the pin item must stay the
            // first menu item.
            AddAppBarMenuItems();
        }

        private void AddAppBarMenuItems()
        {
            AppBarHelper.AddMenuItem(ApplicationBar, AppResources.Pin, Pin_Click);
        }

        private void SearchText_Loaded(object sender, RoutedEventArgs e)
        {
            SearchText.Focus();
        }

        private void Tap_SearchHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            SearchText.Focus();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            piUsers.Header = new ContentControlHeader<string>(AppResources.PeopleTitle);
            piTags.Header = new ContentControlHeader<string>(AppResources.Tags);

            // Clears the static action flag on the custom app bar each time the page is shown.
            VineAppBar.Controls.CustomAppBar.ACTION_CLICKED = false;

            // Check if the search has passed through query string parameters
            if (NavigationContext.QueryString.Keys.Contains(VineConstants.KEY_TAG_SEARCH))
            {
                // Tag searches select pivot 1, the same position GetUri maps to the tag key.
                SearchText.Text = NavigationContext.QueryString[VineConstants.KEY_TAG_SEARCH];
                SearchPivot.SelectedIndex = 1;

                // The search waits for Loaded because Search reads the list's first visual child,
                // which may not exist before the page is in the visual tree.
                Loaded += SearchAfterResume;
            }
            else if (NavigationContext.QueryString.Keys.Contains(VineConstants.KEY_PERSON_SEARCH))
            {
                SearchText.Text = NavigationContext.QueryString[VineConstants.KEY_PERSON_SEARCH];
                SearchPivot.SelectedIndex = 0;

                Loaded += SearchAfterResume;
            }
            else if (e.NavigationMode != System.Windows.Navigation.NavigationMode.New && State.ContainsKey(VineConstants.KEY_SEARCHTEXT))
            {
                // State is only restored on back or resume navigation. A missing key or a
                // wrong-typed value throws; the exception is swallowed, leaving any text already
                // set and running no search.
                try
                {
                    SearchText.Text = State[VineConstants.KEY_SEARCHTEXT].ToString();
                    SearchPivot.SelectedIndex = (int)State[VineConstants.KEY_SEARCHPIVOT];

                    // The search is repeated only if results were showing when the page was left,
                    // as recorded by OnNavigatedFrom.
                    if ((bool)(State[VineConstants.KEY_HASSEARCHRESULTS]) && !String.IsNullOrEmpty(SearchText.Text))
                    {
                        Loaded += SearchAfterResume;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Leading spaces and '#' are stripped, so " #food" becomes "food" and the '#' that
            // pinning adds to tag tiles is not doubled.
            SearchText.Text = SearchText.Text.TrimStart(new char[] { ' ', '#' });
            SetPinMenuItem();
        }

        private void SearchAfterResume(object sender, RoutedEventArgs e)
        {
            Search();
            // The handler removes itself so a later Loaded event does not rerun the search;
            // OnNavigatedTo adds it again when needed.
            Loaded -= SearchAfterResume;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            State[VineConstants.KEY_SEARCHTEXT] = SearchText.Text;
            State[VineConstants.KEY_SEARCHPIVOT] = SearchPivot.SelectedIndex;
            // True when either list holds at least one item, so a search with only tag results is
            // still repeated on return.
            State[VineConstants.KEY_HASSEARCHRESULTS] = (ListOfUsers.ItemsSource != null && ListOfUsers.ItemsSource.Count > 0) || (ListOfTags.ItemsSource != null && ListOfTags.ItemsSource.Count > 0);

            base.OnNavigatedFrom(e);
        }

        private void KeyDownOrUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                Search();
            }
        }

        private void Tap_SearchBox(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A zero-length selection at the end of the text puts the caret after the last
            // character.
            SearchText.Select(SearchText.Text.Length, 0);
        }

        async private void Search()
        {
            VineSearchPageViewModel viewModel = DataContext as VineSearchPageViewModel;
            // IsBusy is cleared both on the empty-text exit and at the end of the method.
            viewModel.IsBusy = true;
            viewModel.UserErrorMessage = null;
            viewModel.TagErrorMessage = null;

            // Both lists stay hidden unless their own search returns at least one result.
            ListOfTags.Visibility = Visibility.Collapsed;
            ListOfUsers.Visibility = Visibility.Collapsed;

            if (SearchText.Text.Equals(string.Empty))
            {
                viewModel.IsBusy = false;
                return;
            }

            // Moving focus off the text box dismisses the on-screen keyboard while the results
            // load.
            SearchPivot.Focus();

            // Search for people first
            string searchQuery = SearchText.Text.TrimStart(new char[] { ' ', '#' });
            // The people search completes before the tag search starts; the two calls run one
            // after the other, not in parallel.
            VineBaseServerResponse<VineUserSearchResultList> searchResult = await VineNetworkController.GetPeopleSearch(searchQuery);
            if (searchResult != null && searchResult.Success.GetValueOrDefault() == true)
            {
                // An empty result shows a no-results message without the frowny image; the image
                // appears only for a failed or unsuccessful response.
                if (searchResult.Data.UserSearchResultRecords.Count == 0)
                {
                    PeopleFrownyFaceImage.Visibility = Visibility.Collapsed;
                    viewModel.UserErrorMessage = AppResources.NoPeopleResults;
                }
                else
                {
                    ListOfUsers.Visibility = Visibility.Visible;
                    viewModel.UserErrorMessage = null;
                    ListOfUsers.DataContext = searchResult.Data;

                    // Set up scroll not to overlap with X button
                    var scrollBar = ((FrameworkElement)VisualTreeHelper.GetChild(ListOfUsers, 0)).FindName("VerticalScrollBar") as ScrollBar;
                    scrollBar.Margin = new Thickness(-10, 0, 0, 0);
                }
            }
            else
            {
                PeopleFrownyFaceImage.Visibility = Visibility.Visible;
                viewModel.UserErrorMessage = AppResources.NetworkError;
            }
            
            // Search aggressively for tags
            if (searchQuery.Length < 3)
            {
                TagsFrownyFaceImage.Visibility = Visibility.Collapsed;
                viewModel.TagErrorMessage = AppResources.ShortSearch;
            }
            else
            {
                VineBaseServerResponse<VineUserTags> tagResult = await VineNetworkController.SearchTags(searchQuery);
                if (tagResult != null && tagResult.Success.GetValueOrDefault() == true)
                {
                    if (tagResult.Data.UserTags.Count == 0)
                    {
                        TagsFrownyFaceImage.Visibility = Visibility.Collapsed;
                        viewModel.TagErrorMessage = AppResources.NoTagResults;
                    }
                    else
                    {
                        ListOfTags.Visibility = Visibility.Visible;
                        viewModel.TagErrorMessage = null;
                        ListOfTags.DataContext = tagResult.Data;
                    }
                }
                else
                {
                    TagsFrownyFaceImage.Visibility = Visibility.Visible;
                    viewModel.TagErrorMessage = AppResources.NetworkError;
                }
            }

            viewModel.IsBusy = false;
            // The pin item is refreshed because the text may have changed since the page was
            // shown.
            SetPinMenuItem();
        }

        private static T FindElement<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            // Depth-first search that checks each child before descending into it, so the first
            // match in visual-tree order wins; it returns null when nothing matches.
            for (int counter = 0; counter < VisualTreeHelper.GetChildrenCount(parent); counter++)
            {
                //Retrieve the child
                var child = VisualTreeHelper.GetChild(parent, counter);

                //If the name is a match, return the child
                if (child is T && ((T)child).GetValue(FrameworkElement.NameProperty).ToString() == name)
                    return (T)child;

                //Recursively search through the children
                var result = FindElement<T>(child, name);

                if (result != null)
                    return result;
            }

            return null;
        }

        private void ListOfUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListOfUsers.SelectedItem != null)
            {
                VineUserData user = ListOfUsers.SelectedItem as VineUserData;
                // Clearing the selection raises SelectionChanged again with a null item, which the
                // check above ignores; it also lets the same user be tapped again.
                ListOfUsers.SelectedItem = null; // get rid of highlight
                // Passes the user id in the query string, for example URL_PROFILE_PAGE + "?" +
                // KEY_USER_ID + "=123".
                NavigationService.Navigate(new System.Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + user.UserId, UriKind.Relative));
            }
        }

        async private void Pin_Click(object sender, EventArgs e)
        {
            // The tile is keyed by the same URI that SetPinMenuItem checks and OnNavigatedTo
            // parses, so tapping the tile reopens this search.
            var uri = new Uri(GetUri(), UriKind.RelativeOrAbsolute);
            var pinnedTile = LiveTileHelper.GetTile(uri);
            if (pinnedTile == null)
            {
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Pinning is refused when free space is under 100 * 1024 * 1024 = 104,857,600
                    // bytes or more than 32 tiles are active.
                    if (userStore.AvailableFreeSpace < 100 * 1024 * 1024 || ShellTile.ActiveTiles.Count() > 32)
                    {
                        MessageBox.Show(AppResources.TooManyTiles, VineConstants.APP_NAME, MessageBoxButton.OK);
                    }
                    else
                    {
                        // A failure while building the images or creating the tile is reported
                        // with the same message. The menu is still refreshed afterwards.
                        try
                        {
                            // Update flip tile front
                            FlipTileData pinData = new FlipTileData();
                            pinData.Title = " "; // leave blank so that image provides text
                            // Tag tiles show the text with a leading '#': "food" on the tags pivot
                            // renders as "#food", and the file name comes from the tags format
                            // filled with "food".
                            String imageFileSpec = await Tile.BuildTileImage(Application.Current.Resources,
                                (SearchPivot.SelectedIndex == 0 ? "" : "#") + SearchText.Text,
                                GetImageFileSpecFromQuery(SearchText.Text, SearchPivot.SelectedIndex, false),
                                SearchPivot.SelectedIndex == 0 ? VineConstants.VINE_SEARCH_PEOPLE_ICONIC_TILE_MEDIUM : VineConstants.VINE_SEARCH_TAGS_ICONIC_TILE_MEDIUM, false);
                            pinData.BackgroundImage = new Uri("isostore:/" + imageFileSpec, UriKind.RelativeOrAbsolute);

                            // Update small flip tile
                            String smallImageFileSpec = await Tile.BuildTileImage(Application.Current.Resources,
                                (SearchPivot.SelectedIndex == 0 ? "" : "#") + SearchText.Text,
                                GetImageFileSpecFromQuery(SearchText.Text, SearchPivot.SelectedIndex, true),
                                SearchPivot.SelectedIndex == 0 ? VineConstants.VINE_SEARCH_PEOPLE_ICONIC_TILE_SMALL : VineConstants.VINE_SEARCH_TAGS_ICONIC_TILE_SMALL, true);
                            // The small tile uses the small format and small icon, so its file
                            // name differs from the medium image.
                            pinData.SmallBackgroundImage = new Uri("isostore:/" + smallImageFileSpec, UriKind.RelativeOrAbsolute);

                            // Create the pinned Tile
                            ShellTile.Create(uri, pinData, false);
                        }
                        catch
                        {
                            MessageBox.Show(AppResources.TooManyTiles, VineConstants.APP_NAME, MessageBoxButton.OK);
                        }
                    }
                }
            }
            else
            {
                // Choosing the item while a tile exists unpins it, so the one menu item toggles
                // between pin and unpin.
                pinnedTile.Delete();
            }
            SetPinMenuItem();
        }

        private string GetUri()
        {
            string keyName;
            string[] keyNames = { VineConstants.KEY_PERSON_SEARCH, VineConstants.KEY_TAG_SEARCH };
            // The array order must match the pivot order; a SelectedIndex of -1 or above 1 throws
            // IndexOutOfRangeException.
            keyName = keyNames[SearchPivot.SelectedIndex];

            // The text is escaped so it survives as a query value, for example "cats & dogs"
            // becomes "cats%20%26%20dogs".
            return VineConstants.URL_SEARCH_PAGE + "?" + keyName + "=" + Uri.EscapeDataString(SearchText.Text);
        }

        private static string GetImageFileSpecFromQuery(string query, int pivotIndex, bool small)
        {
            string[] formats = {
                (small ? VineConstants.TILE_SEARCHPEOPLESMALL_FORMAT : VineConstants.TILE_SEARCHPEOPLE_FORMAT),
                (small ? VineConstants.TILE_SEARCHTAGSSMALL_FORMAT : VineConstants.TILE_SEARCHTAGS_FORMAT)
            };
            // Uses the same pivot-to-array mapping as GetUri; the query goes into the format
            // without escaping.
            string format = formats[pivotIndex];
            return String.Format(format, query);
        }

        private Uri GetPinImageUri()
        {
            // Chooses the medium people icon for pivot 0 and the medium tags icon otherwise.
            return new Uri(SearchPivot.SelectedIndex == 0 ?
                VineConstants.VINE_SEARCH_PEOPLE_ICONIC_TILE_MEDIUM :
                VineConstants.VINE_SEARCH_TAGS_ICONIC_TILE_MEDIUM, UriKind.RelativeOrAbsolute);
        }

        public void SetPinMenuItem()
        {
            var pinUnpinButton = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            // The item is disabled while the text is empty or only whitespace.
            pinUnpinButton.IsEnabled = !String.IsNullOrWhiteSpace(SearchText.Text) ;

            // Tile.TileExists is given the same URI used to create the tile, so the label reflects
            // the current text and pivot.
            if (Tile.TileExists(GetUri()))
            {
                pinUnpinButton.Text = AppResources.Unpin;
            }
            else
            {
                pinUnpinButton.Text = AppResources.Pin;
            }
        }

        private void SearchPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing pivot changes the key in GetUri, so the pin state is checked again.
            SetPinMenuItem();
        }
    }
}
