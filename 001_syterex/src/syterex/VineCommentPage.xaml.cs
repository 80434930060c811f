/*
 * Shows a post's comments and lets the user load older pages, delete a comment and post a new one.
 * The post id comes from the navigation. The first page is loaded on every navigation, on the
 * failure indicator's refresh, and after a successful post. The VineUserComments bound as the
 * list's DataContext is changed in place by older-page loads and deletes, while _pagesLoaded
 * tracks how many pages it holds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using syterex.Utilities;
using syterex.View_Models;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace syterex
{
    public partial class VineCommentPage : PhoneApplicationPage
    {
        /// <summary>
        /// Null until OnNavigatedTo finds an id in the query string or the navigation record.
        /// </summary>
        private string _postId;
        /// <summary>
        /// LoadComments resets this to 1, and each successful older-comments load adds one. For
        /// example, after two such loads it is 3, so the next request asks for page 4.
        /// </summary>
        private int _pagesLoaded;
        private CommentViewModel _viewModel;

        public VineCommentPage()
        {
            InitializeComponent();

            _viewModel = new CommentViewModel();
            DataContext = _viewModel;

            NetworkFailureIndicator.RefreshAction = async () =>
            {
                await LoadComments();
            };
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The post comes as a postId query value, or as the record handed over with the navigation.
            var record = NavigationService.GetNavigationData() as VineTimelineRecord;
            // When both are present, the query value wins over the navigation record.
            if (NavigationContext.QueryString.ContainsKey(VineConstants.PARAM_POSTID))
                _postId = NavigationContext.QueryString[VineConstants.PARAM_POSTID];
            else if (record != null)
                _postId = record.PostId.ToString();

            bool showKeyboard;
            // Focus moves to the comment box only for a value that parses as true. A missing or
            // unparsable value leaves focus alone.
            if (NavigationContext.QueryString.ContainsKey(VineConstants.KEY_SHOW_KEYBOARD) && bool.TryParse(NavigationContext.QueryString[VineConstants.KEY_SHOW_KEYBOARD], out showKeyboard) && showKeyboard)
                CommentText.Focus();

            await LoadComments();
        }

        private async Task LoadComments()
        {
            ProgressIndicator.IsIndeterminate = true;
            ProgressIndicator.Visibility = Visibility.Visible;

            VineBaseServerResponse<VineUserComments> response = await VineNetworkController.GetComments(_postId, 1, true);

            if (response != null && response.Success == true && response.Data != null)
            {
                // Binding the fresh first page drops any older pages appended before, which is why
                // the count goes back to 1.
                ListOfComments.DataContext = response.Data;
                _pagesLoaded = 1;
                OlderComments.Visibility = response.Data.NextPage == null ? Visibility.Collapsed : Visibility.Visible;
                NetworkFailureIndicator.Visibility = Visibility.Collapsed;
                ListOfComments.Visibility = Visibility.Visible;
            }
            else
            {
                // On failure the previous list is hidden, not cleared, so a later successful load
                // replaces it.
                NetworkFailureIndicator.Visibility = Visibility.Visible;
                ListOfComments.Visibility = Visibility.Collapsed;
            }

            ProgressIndicator.IsIndeterminate = false;
            ProgressIndicator.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Appends the next page of older comments; the link stays while the server names a next page.
        /// </summary>
        private async void Tap_OlderComments(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var data = ListOfComments.DataContext as VineUserComments;
            // The count rises only on success, so a failed tap can be repeated for the same page.
            VineBaseServerResponse<VineUserComments> response = await VineNetworkController.GetComments(_postId, _pagesLoaded + 1, true);

            if (response != null && response.Success == true && response.Data != null && response.Data.Comments != null)
            {
                foreach (var comment in response.Data.Comments)
                    data.Comments.Add(comment);
                _pagesLoaded++;
                OlderComments.Visibility = response.Data.NextPage == null ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }

        private async void Tap_DeleteComment(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var comment = (sender as FrameworkElement).DataContext as VineTimelineComment;
            VineBaseServerResponse<VineAuthData> response = await VineNetworkController.DeleteComment(_postId, comment.CommentId);

            // The comment leaves the list only after the server confirms the delete.
            if (response != null && response.Success == true)
                (ListOfComments.DataContext as VineUserComments).Comments.Remove(comment);
            else
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
        }

        private async void Click_PostComment(object sender, EventArgs e)
        {
            // The text is pushed into the view model first, since tapping the app bar does not
            // move focus out of the box. Blank text sends nothing.
            CommentText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (String.IsNullOrWhiteSpace(_viewModel.CommentText))
                return;

            var button = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // The button stays disabled until the post and the reload finish, so one comment is
            // not sent twice.
            button.IsEnabled = false;

            VineBaseServerResponse<VineUserComments> response = await VineNetworkController.PostComment(_viewModel.CommentText, _postId);

            if (response != null && response.Success == true)
            {
                _viewModel.CommentText = "";
                // After posting, the comments reload from page 1 rather than inserting the new one
                // locally, so older pages appended before are dropped.
                await LoadComments();
            }
            else
            {
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
            }

            button.IsEnabled = true;
        }
    }
}
