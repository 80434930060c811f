/*
 * Shows the saved drafts from the shared DraftsManager singleton and lets the user pick one or
 * delete one. OnNavigatedTo reads whether the page was opened with the came-from-main query key,
 * and that flag decides what a tap does: open the capture page, or go back to the previous page.
 * When the page was opened that way and then leaves for the capture page, it removes itself from
 * the back stack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using valritec.Models;
using jallevo.View_Models;
using System.Windows.Input;
using jallevo.Resources;

namespace jallevo
{
    public partial class VineDraftsPage
    {
        /// <summary>
        /// Set on every arrival in OnNavigatedTo from the query string, and read by both Drafts_Tap
        /// and OnNavigatedFrom.
        /// </summary>
        private bool _cameFromMain = false;

        public VineDraftsPage()
        {
            InitializeComponent();

            ListOfDrafts.DataContext = DraftsManager.Instance;
            // Clears any selection left from an earlier visit, so only a tap on this page sets the
            // draft that the next page uses.
            DraftsManager.Instance.SelectedDraft = DraftsManager.NO_DRAFT_SELECTED;
        }

        void Drafts_Tap(object sender, GestureEventArgs e)
        {
            var item = sender as FrameworkElement;
            var model = item.DataContext as DraftsModel;
            
            // The tapped row's DraftsModel.Index is the value DraftsManager uses to identify the
            // chosen draft.
            DraftsManager.Instance.SelectedDraft = model.Index;

            if (_cameFromMain)
            {
                this.NavigationService.Navigate(new Uri(VineConstants.URL_VINE_CAPTURE_PAGE, UriKind.Relative));
            }
            else
            {
                this.NavigationService.GoBack();
            }
        }

        private void UpdateListFooter()
        {
            if (DraftsManager.Instance.DraftsAvailable)
                DraftsFooter.Text = AppResources.DeleteDraft;
            else
                DraftsFooter.Text = AppResources.NoSavedDrafts;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Only the presence of the key counts; its value is never read.
            _cameFromMain = NavigationContext.QueryString.Keys.Contains(VineConstants.QS_CAMEFROMMAIN);
            UpdateListFooter();
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // After this navigation, the newest back-stack entry is this page, so removing it
            // means Back from the capture page skips the drafts list.
            if (e.Uri.ToString().Contains(VineConstants.URL_VINE_CAPTURE_PAGE) && _cameFromMain)
            {
                NavigationService.RemoveBackEntry();
            }

            base.OnNavigatedFrom(e);
        }

        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The list ignores input while the delete is awaited, so no row can be tapped or
            // deleted while the collection changes. Input is re-enabled only after the footer text
            // has been updated.
            ListOfDrafts.IsHitTestVisible = false;
            var item = sender as FrameworkElement;
            var model = item.DataContext as DraftsModel;
            await DraftsManager.Instance.DeleteDraft(model.Index);
            UpdateListFooter();
            ListOfDrafts.IsHitTestVisible = true;
        }
    }
}
