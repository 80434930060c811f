/*
 * Shows one user's profile above that user's posts and likes, with application bar actions to pin,
 * block or unblock, report, share and mute. On each navigation to the page it reads the user id
 * from the query string and hooks the profile control's events. LoadData then fetches the profile,
 * places the profile control as the list header and fills the posts and likes control. Network
 * errors from either control hide the list and show a failure indicator whose retry runs LoadData
 * again. Block and report go to the server, and the local Blocking flag is flipped only after a
 * successful call, so the menu label follows the last confirmed state.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;
using System.Text;

namespace syterex
{
    public partial class VineProfilePage : PhoneApplicationPage
    {
        /// <summary>
        /// Set from the query string in OnNavigatedTo and used by the self check, loading,
        /// blocking, reporting, pinning and sharing.
        /// </summary>
        private string _userID;
        /// <summary>
        /// Created once per page instance and reused on every navigation; LoadData makes it the
        /// header of the posts list.
        /// </summary>
        private ProfileUserControl _ucProfile;

        /// <summary>
        /// Maps the profile's integer Blocking field: 1 reads as true, any other value as false,
        /// and the setter writes 1 or 0. Reading it needs a loaded UserProfile, which is why the
        /// click handlers check for null first.
        /// </summary>
        private bool Blocked
        {

            get { return _ucProfile.UserProfile.Blocking == 1;  }
            set { _ucProfile.UserProfile.Blocking = value ? 1 : 0; }
        }

        public VineProfilePage()
        {
            InitializeComponent();
            DataContext = new VineProfilePageViewModel(true);
            _ucProfile = new ProfileUserControl();

            // The progress indicator's visibility follows the list's IsBusy flag through a
            // converter; LoadData sets that flag to true before loading.
            var uiVisibilityBinding = new Binding("IsBusy") { Source = ucPostsAndLikes.ListOfVines, Converter = new BoolToVisibilityConverter() };
            BindingOperations.SetBinding(ProgressIndicator, UserControl.VisibilityProperty, uiVisibilityBinding);

            // The same IsBusy flag drives IsIndeterminate directly, since both are bool.
            uiVisibilityBinding = new Binding("IsBusy") { Source = ucPostsAndLikes.ListOfVines };
            BindingOperations.SetBinding(ProgressIndicator, ProgressBar.IsIndeterminateProperty, uiVisibilityBinding);
            AddAppBarMenuItems();
            Loaded += VineProfilePage_Loaded;
            // Errors from the posts and likes control use the same handler as profile errors, so
            // either one switches the page to the failure indicator.
            ucPostsAndLikes.NetworkError += ucProfile_NetworkError;
        }

        #region Apps Bar Related Code

        private void AddAppBarMenuItems()
        {
            // Each AddMenuItem result is passed as the first argument of the next call. The
            // innermost call runs first, so the items are added in order Pin, Block, Report,
            // Share, and last the mute item, whose label is chosen from IsMuted.
            AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(AppBarHelper.AddMenuItem(ApplicationBar, AppResources.Pin,
                        Pin_Click) ,
                        AppResources.Block, BlockPerson_Click),
                        AppResources.Report, Report_Click),
                        AppResources.Share, Share_Click),
                        XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute, Mute_Click);
        }

        private void VineProfilePage_Loaded(object sender, RoutedEventArgs e)
        {
            // On the signed-in user's own profile, the share, report and block items added in the
            // constructor are removed.
            if (_userID == VineAuthData.UserId)
            {
                // hide the share, report and block for self
                AppBarHelper.RemoveMenuItem(AppResources.Share);
                AppBarHelper.RemoveMenuItem(AppResources.Report);
                AppBarHelper.RemoveMenuItem(AppResources.Block);
            }
        }
        #endregion

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Handlers are added on every arrival and removed in OnNavigatedFrom, so each visit
            // leaves one subscription per event.
            _ucProfile.NetworkError += ucProfile_NetworkError;
            _ucProfile.RefreshLikes += ucProfile_RefreshLikes;
            _ucProfile.RefreshPosts += ucProfile_RefreshPosts;

            // A live tile whose navigation URI contains this page's source means the page is
            // pinned. With no such tile the item reads Pin, otherwise Unpin.
            var thisTile = ShellTile.ActiveTiles.FirstOrDefault(o => o.NavigationUri.ToString().Contains(NavigationService.Source.ToString()));
            AppBarHelper.SetMenuText(thisTile == null, AppResources.Pin, AppResources.Unpin);
            // Muted shows Unmute, otherwise Mute.
            AppBarHelper.SetMenuText(XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute);

            // load in profile detail
            _userID = NavigationContext.QueryString[VineConstants.KEY_USER_ID];
            // The retry action is set before the first load, so a network failure raised during
            // that load shows an indicator that can already retry.
            NetworkFailureIndicator.RefreshAction = () =>
            {
                FailureIndicator_RefreshRequested();
            };
            // The load is awaited before base.OnNavigatedTo runs.
            await LoadData(true);

            base.OnNavigatedTo(e);
        }


        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // stop vine player action when user moves away
            base.OnNavigatingFrom(e);
            // Stops the posts and likes control when leaving; LoadData turns it back on with
            // ActivatePage(true).
            ucPostsAndLikes.ActivatePage(false);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // stop listening to the profile control events
            if (_ucProfile != null)
            {
                _ucProfile.NetworkError -= ucProfile_NetworkError;
                _ucProfile.RefreshLikes -= ucProfile_RefreshLikes;
                _ucProfile.RefreshPosts -= ucProfile_RefreshPosts;
            }
            base.OnNavigatedFrom(e);
        }

        #region Support Methods
        /// <summary>
        /// Request to reload the page after a pull to reload event
        /// </summary>
        async void FailureIndicator_RefreshRequested()
        {
            // Retry from the failure indicator reruns the full load of profile and lists.
            await LoadData(false);
        }

        void ucProfile_NetworkError(object sender, EventArgs e)
        {
            // LoadData reverses this: it hides the indicator and shows the list once a profile is
            // loaded.
            ucPostsAndLikes.Visibility = Visibility.Collapsed;
            NetworkFailureIndicator.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Load the profile detail from server and call method to extract data
        /// </summary>
        public async Task LoadData(bool initial)
        {
            // Clears any earlier failure so a retry starts with the indicator hidden.
            NetworkFailureIndicator.Visibility = Visibility.Collapsed;
            ucPostsAndLikes.ListOfVines.IsBusy = true;
            // The profile is loaded first because the list header and the block label both depend
            // on it.
            await _ucProfile.LoadProfileData(_userID);
            ucPostsAndLikes.ListOfVines.ListOfPosts.ListHeaderContent = _ucProfile;

            ucPostsAndLikes.UserId = _userID;
            // The user id and layout root are set before populating, since PopulatePostsAndLikes
            // runs after them.
            ucPostsAndLikes.ListOfVines.ParentLayoutRoot = LayoutRoot;
            await ucPostsAndLikes.PopulatePostsAndLikes();

            ucPostsAndLikes.ActivatePage(true);
            // If no profile came back, the list keeps its current visibility (collapsed after a
            // network error) and the block label is left unchanged.
            if (_ucProfile.UserProfile != null)
            {
                ucPostsAndLikes.Visibility = Visibility.Visible;
                SetBlockButtonLabel();
            }
        }

        private async void ucProfile_RefreshPosts(object sender, EventArgs e)
        {
            // switch to the posts tab
            ucPostsAndLikes.CurrentTab = PostsAndLikesUserControl.Tab.Posts;
            // Switching the tab first makes the repopulate fill the posts tab.
            await ucPostsAndLikes.PopulatePostsAndLikes();
        }

        private async void ucProfile_RefreshLikes(object sender, EventArgs e)
        {
            // switch to the likes tab
            ucPostsAndLikes.CurrentTab = PostsAndLikesUserControl.Tab.Likes;
            // Same as the posts refresh, but for the likes tab.
            await ucPostsAndLikes.PopulatePostsAndLikes();
        }

        private void Pin_Click(object sender, EventArgs e)
        {
            // The tile needs the loaded profile's name and avatar.
            if (_ucProfile.UserProfile == null)
                return;
            // Passes the id, username and avatar URL to the helper that pins the tile.
            AppBarHelper.Tap_Pin(this, _userID,_ucProfile.UserProfile.Username, false, _ucProfile.UserProfile.AvatarUrl);
        }

        private async void BlockPerson_Click(object sender, EventArgs e)
        {
            // Blocked reads the loaded profile.
            if (_ucProfile.UserProfile == null)
                return;
            // Unblocking runs straight away; only blocking asks for confirmation first.
            if(Blocked)
            {
                await blockUser();
            }
            else
            {
                var messageBox = new CustomMessageBox()
                {
                    Title = VineConstants.APP_NAME,
                    Message = AppResources.BlockUserConfirm,
                    LeftButtonContent = AppResources.Yes,
                    RightButtonContent = AppResources.No
                };
                // Yes runs the block call and No dismisses the box; any other result does nothing.
                messageBox.Dismissed += async (s1, e1) =>
                {
                    switch (e1.Result)
                    {
                        case CustomMessageBoxResult.RightButton:
                            messageBox.Dismiss();
                            break;
                        case CustomMessageBoxResult.LeftButton:
                            await blockUser();
                            break;
                        default:
                            break;
                    }
                };
                messageBox.Show();
            }
            
        }


        private async Task blockUser()
        {
            VineBaseServerResponse<VineAuthData> vauth = null;
            // The current flag picks the server call: a blocked user gets UnblockUser, otherwise
            // BlockUser.
            if (Blocked)
            {
                vauth = await VineNetworkController.UnblockUser(VineAuthData.UserId, _userID);
            }
            else
            {
                vauth = await VineNetworkController.BlockUser(VineAuthData.UserId, _userID);
            }

            // A null response or a Success that is not true counts as failure, and the flag stays
            // unchanged.
            if (vauth != null && vauth.Success == true)
            {
                // The flag still holds the state from before the call, so a user who was blocked
                // gets the unblocked message.
                if(Blocked)
                {
                    MessageBox.Show(AppResources.UserUnblocked, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(AppResources.UserBlocked, VineConstants.APP_NAME, MessageBoxButton.OK);
                }
                // The flag is flipped only after the message, then the menu label is updated to
                // match the new state.
                Blocked = ! Blocked;
                SetBlockButtonLabel();
            }
            else
            {
                MessageBox.Show(AppResources.UserBlockFailed, VineConstants.APP_NAME, MessageBoxButton.OK); 
            }
        }

        private void SetBlockButtonLabel()
        {
            // Blocked shows UnblockUser, otherwise Block.
            AppBarHelper.SetMenuText(Blocked, AppResources.UnblockUser, AppResources.Block);
        }
        private void Share_Click(object sender, EventArgs e)
        {
            // The message names the loaded profile's user.
            if (_ucProfile.UserProfile == null)
                return;
            // Opens the SMS composer with a prepared body, and the user sends it from there.
            var composeTask = new SmsComposeTask();

            var smsBody = new StringBuilder();
            smsBody.Append(AppResources.CheckOut);
            // The message is made of the intro text, the username, a profile link built from the
            // id, a separator line, and the app download link.
            smsBody.Append(_ucProfile.UserProfile.Username);
            smsBody.AppendLine(AppResources.OnVine);

            // The profile link is the fixed prefix followed by the user id, on its own line.
            smsBody.AppendLine(VineConstants.GOTO_VINE_PREFIX + _userID);
            // A blank line and a separator set the app download text apart from the profile link.
            smsBody.AppendLine("");
            smsBody.AppendLine("____");
            smsBody.AppendLine(AppResources.GetItFromAppStore);
            smsBody.AppendLine(VineConstants.GET_VINE_APP_URL);

            composeTask.Body = smsBody.ToString();
            composeTask.Show();
        }

        private void Mute_Click(object sender, EventArgs e)
        {
            // The helper toggles mute; this page only forwards the click.
            AppBarHelper.AppBarHelperMute_Click();
        }

        private void Report_Click(object sender, EventArgs e)
        {
            //show confirmation before reporting the user
            var messageBox = new CustomMessageBox()
            {
                Title = VineConstants.APP_NAME,
                Message = AppResources.ReportUser,
                LeftButtonContent = AppResources.Yes,
                RightButtonContent = AppResources.No
            };
            // Yes sends the report and No dismisses the box; any other result does nothing.
            messageBox.Dismissed += async (s1, e1) =>
            {
                switch (e1.Result)
                {
                    case CustomMessageBoxResult.LeftButton:
                        await reportUser();
                        break;
                    case CustomMessageBoxResult.RightButton:
                        messageBox.Dismiss();
                        break;
                    default:
                        break;
                }
            };
            messageBox.Show();
        }

        private async Task reportUser()
        {
            // A null response or a Success that is not true shows the failure message; there is no
            // retry.
            var vauth = await VineNetworkController.ReportUser(_userID);
            if(vauth != null && vauth.Success == true)
            {
                MessageBox.Show(AppResources.UserReported, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(AppResources.UserReportedFailed, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }
        #endregion

    }
}
