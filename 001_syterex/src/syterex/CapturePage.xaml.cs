/*
 * Code-behind for a video capture page that binds a CaptureViewModel to the preview element and
 * turns touches on the viewfinder into either a focus-point choice or hold-to-record. It also
 * keeps the app bar's pin, save-draft and flash menu items in step with the view model. On arrival
 * it subscribes to draft and view-model change events and a string message, then prepares the
 * camera and audio or restores a selected draft. Leaving the page unsubscribes and releases those
 * resources. The back key and exit button both go through CanDismiss, which may offer to save
 * unfinished work as a draft. Several bool flags block re-entry or back navigation while the
 * camera starts, a prompt is open, or a draft is being saved or restored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using VineAppBar.Controls;
using syterex.Models;
using syterex.View_Models;
using jallevo;
using jallevo.Resources;
using jallevo.Utilities;
using jallevo.View_Models;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace syterex
{
    public partial class CapturePage : PhoneApplicationPage
    {
        /// <summary>
        /// Set just before a save prompt is shown and cleared in its Dismissed handler; while true,
        /// OnBackKeyPress swallows the back key.
        /// </summary>
        private bool _isPromptVisible;
        /// <summary>
        /// True from construction until PrepareAVResources finishes or fails in OnNavigatedTo; the
        /// back key is cancelled meanwhile.
        /// </summary>
        private bool _isInitializingCamera;
        /// <summary>
        /// Mirrors the isBusy argument of DisplayDraftBusyMessage so the back key is ignored during
        /// draft save or restore.
        /// </summary>
        private bool _isBusyWithDraft;
        /// <summary>
        /// Re-entry guard for the async viewfinder press handler, which can be entered again while
        /// it awaits SetFocusArea.
        /// </summary>
        private bool _isFocusing;
        /// <summary>
        /// Set only around the StopRecording call in Tap_DoneButton.
        /// </summary>
        private bool _doneClicked;
        /// <summary>
        /// Target used both to look up and to create the pinned tile for this page.
        /// </summary>
        private Uri _captureUri = new Uri(VineConstants.URL_VINE_CAPTURE_PAGE, UriKind.RelativeOrAbsolute);

        public CapturePage()
        {
            InitializeComponent();
            // The view model receives the page and the preview element, so playback and capture
            // share one MediaElement.
            DataContext = new CaptureViewModel(this, VideoPreview);
            _isInitializingCamera = true;
            // The viewfinder ignores touch until the camera is ready; OnNavigatedTo turns it back
            // on after resource preparation.
            ViewfinderPanel.IsHitTestVisible = false;
            VideoDataManager.Instance.ShareViewModel = null;

            AddAppBarMenuItems();
        }

        /// <summary>
        /// Adds menu items in a fixed order: pin at index 0, save at index 1, flash at index 2.
        /// ViewModel_PropertyChanged and InitializeApplicationBar look items up by these indexes,
        /// so reordering here breaks them.
        /// </summary>
        private void AddAppBarMenuItems()
        {
            AppBarHelper.AddMenuItem(ApplicationBar, AppResources.Pin, Click_AppBarPinButton);
            AppBarHelper.AddMenuItem(ApplicationBar, AppResources.Save, Click_AppBarSaveButton);
            // The flash item's initial text is chosen by whether FlashState is already Torch.
            AppBarHelper.AddMenuItem(ApplicationBar, ViewModel.FlashState == CameraFlash.Torch, AppResources.TurnOffFlash,
                                     AppResources.TurnOnFlash, Tap_FlashButton);

            var item = ApplicationBar.MenuItems[2] as ApplicationBarMenuItem;
            if (item != null) item.IsEnabled = ViewModel.SupportsFlash;
        }

        #region attributes

        /// <summary>
        /// Casts DataContext directly, so this throws if DataContext ever holds something other
        /// than a CaptureViewModel.
        /// </summary>
        private CaptureViewModel ViewModel
        {
            get { return (CaptureViewModel) DataContext; }
        }

        #endregion

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // These subscriptions are paired with OnNavigatedFrom, which removes both handlers.
            DraftsManager.Instance.PropertyChanged += DraftsManager_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // A Refresh navigation keeps the subscriptions above but skips the messenger
            // registration, app bar setup and camera preparation below.
            if (e.NavigationMode == NavigationMode.Refresh)
            {
                base.OnNavigatedTo(e);
                return;
            }

            var viewModel = DataContext as CaptureViewModel;
            // The page counts as pinned when any live tile's NavigationUri contains this page's
            // source, which picks Pin or Unpin text.
            ShellTile pinTile =
                            ShellTile.ActiveTiles.FirstOrDefault((o) => o.NavigationUri.ToString().Contains(NavigationService.Source.ToString()));
            AppBarHelper.SetMenuText(pinTile == null, AppResources.Pin, AppResources.Unpin);

            // An "uploadCancelled" string message closes the page; the registration is removed by
            // Messenger.Default.Unregister in OnNavigatedFrom.
            Messenger.Default.Register<GenericMessage<string>>
            (this,
             message =>
             {
                 var content = message.Content;
                 if (content != null)
                 {
                     if (content.Equals("uploadCancelled"))
                     {
                         viewModel.DismissPage();
                     }
                 }
             });
            CustomAppBar.ACTION_CLICKED = false;
            InitializeApplicationBar();
            base.OnNavigatedTo(e);

            // When a recording is ready to submit, only the preview is resumed and the camera is
            // not prepared again. Source may have been cleared by OnNavigatedFrom, so it is reset
            // from PreviewSourceUri.
            if (viewModel.ReadyToSubmit)
            {
                // Restore page state after user edits segments
                if (VideoPreview.Source == null)
                {
                    VideoPreview.Source = viewModel.PreviewSourceUri;
                }
                if (VideoPreview.CurrentState != MediaElementState.Playing)
                {
                    VideoPreview.Play();
                }
            }
            else
            {
                // A draft is restored whenever DraftsManager holds a selection, for example one
                // picked on the drafts page.
                bool restoreDraft = (DraftsManager.Instance.SelectedDraft != DraftsManager.NO_DRAFT_SELECTED);
                // The tutorial is considered only when no tutorial message is set, no draft is
                // restored and no encode is running; it is shown only on first run before the
                // profile has posted.
                bool showTutorial = string.IsNullOrEmpty(viewModel.TutorialMessage) && !restoreDraft && !viewModel.PerformingEncode;
                if (showTutorial)
                {
                    TutorialScreen.Visibility = Settings.IsFirstRun && !ProfileManager.Instance.HasPosted() ? Visibility.Visible : Visibility.Collapsed;
                }

                // If preparation throws, going back is queued on the dispatcher; the progress
                // indicator is hidden either way.
                try
                {
                    ProgressIndicator.Visibility = Visibility.Visible;
                    ProgressIndicator.IsIndeterminate = true;

                    await viewModel.PrepareAVResources(restoreDraft);
                }
                catch (Exception)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                    });
                }
                finally
                {
                    ProgressIndicator.IsIndeterminate = false;
                    ProgressIndicator.Visibility = Visibility.Collapsed;
                }

                // These run even after a failed preparation, so the back key and viewfinder are
                // re-enabled in both cases.
                _isInitializingCamera = false;
                ViewfinderPanel.IsHitTestVisible = true;

                // The draft index is copied into a local before SelectedDraft is reset, so the
                // queued restore still sees it and a later navigation here will not restore it
                // again. The busy overlay blocks the viewfinder and back key until RestoreDraft
                // finishes.
                if (restoreDraft)
                {
                    int selectedDraft = DraftsManager.Instance.SelectedDraft;
                    DisplayDraftBusyMessage(true, AppResources.RestoringDraftMessage);
                    Dispatcher.BeginInvoke(async () =>
                    {
                        await viewModel.RestoreDraft(selectedDraft);
                        DisplayDraftBusyMessage(false, null);
                    });
                    DraftsManager.Instance.SelectedDraft = DraftsManager.NO_DRAFT_SELECTED;
                }
            }
        }

        /// <summary>
        /// Maps view-model property changes onto the app bar, using index 1 for save and index 2
        /// for flash, as laid out in AddAppBarMenuItems. The Count checks skip items that are not
        /// present.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsCaptureState"))
            {
                UpdateAppBar();
            }
            else if (e.PropertyName.Equals("UnsavedWork"))
            {
                if (ApplicationBar.MenuItems.Count >= 2)
                {
                    var item = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
                    if (item != null)
                        item.IsEnabled = (ViewModel.UnsavedWork && !ViewModel.IsTutorialRunning);
                }
            }
            else if (e.PropertyName.Equals("SupportsFlash"))
            {
                if (ApplicationBar.MenuItems.Count > 2)
                {
                    var item = ApplicationBar.MenuItems[2] as ApplicationBarMenuItem;
                    if (item != null) item.IsEnabled = ViewModel.SupportsFlash;
                }
            }
            else if (e.PropertyName.Equals("FlashState"))
            {
                if (ApplicationBar.MenuItems.Count > 2)
                {
                    AppBarHelper.SetMenuText(ViewModel.FlashState == CameraFlash.Torch, AppResources.TurnOffFlash,
                                             AppResources.TurnOnFlash);
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            DraftsManager.Instance.PropertyChanged -= DraftsManager_PropertyChanged;
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            Messenger.Default.Unregister(this);

            // Only a Back navigation cancels the current VideoDataManager job.
            if (e.NavigationMode == NavigationMode.Back)
            {
                VideoDataManager.Instance.CancelCurrentJob();
            }

            // Clears the preview; OnNavigatedTo sets it again from PreviewSourceUri when returning
            // with a recording ready.
            VideoPreview.Source = null;
            base.OnNavigatedFrom(e);
            // On a New navigation away (drafts, share) only the devices are released and the
            // capture is kept for the return. On Back or other modes it is torn down too.
            ViewModel.ReleaseAVResources(suspend: e.NavigationMode == NavigationMode.New);
        }

        /// <summary>
        /// Refreshes the drafts count badge whenever DraftsAvailable changes.
        /// </summary>
        private void DraftsManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DraftsAvailable"))
            {
                PopulateRestoreButton();
            }
        }

        private void InitializeApplicationBar()
        {
            AppBarHelper.SetPinMenuItem();

            var saveForLaterMenuItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
            if (saveForLaterMenuItem != null)
            {
                saveForLaterMenuItem.Text = AppResources.SaveDraftMenu;
                saveForLaterMenuItem.IsEnabled = (ViewModel.UnsavedWork && !ViewModel.IsTutorialRunning);
            }

            PopulateRestoreButton();
        }


        /// <summary>
        /// Shows the draft count on the drafts button, with an empty string when there are no
        /// drafts; for example, 3 drafts gives "3".
        /// </summary>
        private void PopulateRestoreButton()
        {
            ApplicationBar.Mode = ApplicationBarMode.Minimized;

            int num = DraftsManager.Instance.Drafts.Count;
            if (num > 0)
            {
                DraftsButtonCount.Text = String.Format("{0:0}", num);
            }
            else
            {
                DraftsButtonCount.Text = "";
            }
        }

        private void UpdateAppBar()
        {
            // The app bar is visible only while the view model is in capture state.
            if (ViewModel.IsCaptureState)
            {
                ApplicationBar.IsVisible = true;
            }
            else
            {
                ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Press handler for the viewfinder: in target mode it sets a focus point, otherwise it
        /// starts recording, paired with the release handler.
        /// </summary>
        private async void PreviewRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isFocusing)
            {
                return;
            }
            _isFocusing = true;
            try
            {
                var viewModel = DataContext as CaptureViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.InTargetMode)
                {
                    // The tap is clamped into a 0 to 480 square before use. For example, a tap at
                    // (-10, 600) becomes (0, 480).
                    var upper = new Point(480, 480);
                    var tapPosition = e.GetPosition(ViewfinderPanel);
                    if (tapPosition.X < 0)
                    {
                        tapPosition.X = 0;
                    }
                    if (tapPosition.X > upper.X)
                    {
                        tapPosition.X = upper.X;
                    }

                    if (tapPosition.Y < 0)
                    {
                        tapPosition.Y = 0;
                    }
                    if (tapPosition.Y > upper.Y)
                    {
                        tapPosition.Y = upper.Y;
                    }

                    // The circle margin is twice the tap position minus 480 on each axis; a tap at
                    // (120, 360) gives a margin of (-240, 240).
                    FocusCircle.Margin = new Thickness(tapPosition.X * 2 - upper.X, tapPosition.Y * 2 - upper.Y, 0, 0);
                    FocusCircle.Opacity = 100;
                    FocusCircle.Visibility = Visibility.Visible;
                    // The focus animation starts only after SetFocusArea completes, and
                    // FocusAnimation_Completed hides the circle once it ends.
                    await viewModel.SetFocusArea(tapPosition);

                    FocusAnimation.Begin();
                }
                else
                {
                    if (viewModel.StartRecordingCommand.CanExecute(null))
                    {
                        viewModel.StartRecordingCommand.Execute(null);
                    }
                }
            }
            catch
            {
                FocusCircle.Opacity = 0;
                throw;
            }
            finally
            {
                // Runs on every exit path, including the early return when there is no view model,
                // so the guard is always released.
                e.Handled = true;
                _isFocusing = false;
            }
        }

        /// <summary>
        /// Releasing the touch stops recording when not in target mode and the command allows it,
        /// then advances the tutorial. The event args are not read, which lets the mouse-leave
        /// handler pass null.
        /// </summary>
        private void PreviewRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;

            if (viewModel != null)
            {
                if (viewModel.InTargetMode == false && viewModel.StopRecordingCommand.CanExecute(null))
                {
                    viewModel.StopRecordingCommand.Execute(null);
                    viewModel.AdvanceTutorialIfDoneSegment();
                }
            }
        }

        private void ViewfinderPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Sliding a finger off the viewfinder counts as a release, so recording stops there
            // too.
            PreviewRect_MouseLeftButtonUp(sender, null);
        }

        private void Tap_CameraSwapButton(object sender, GestureEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            // The camera swap is queued on the dispatcher instead of running inside the tap
            // handler.
            Dispatcher.BeginInvoke(() => viewModel.ToggleCameraBetweenFrontAndBack());
        }

        private void Tap_GhostButton(object sender, GestureEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            viewModel.ToggleGhostButton();
        }

        private void Tap_TargetButton(object sender, GestureEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;

            // Target mode can be toggled only on the back camera; ManualFocusModeState flips
            // between 0 and 1 along with InTargetMode.
            if (viewModel.IsFrontCamera == false)
            {
                viewModel.ManualFocusModeState = viewModel.ManualFocusModeState == 0 ? 1 : 0;
                viewModel.InTargetMode = !viewModel.InTargetMode;
            }
        }

        private void Tap_GridButton(object sender, GestureEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            viewModel.IsGridDisplayed = !viewModel.IsGridDisplayed;
        }

        private void Tap_DoneButton(object sender, GestureEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            viewModel.InTargetMode = false;
            // StopRecording(false) runs only when the view model no longer needs more frames;
            // otherwise the tap only leaves target mode.
            if (!viewModel.NeedMoreFrames)
            {
                if (_doneClicked)
                {
                    return;
                }
                _doneClicked = true;
                viewModel.StopRecording(false);
                _doneClicked = false;
            }
        }

        private void Tap_CompletionButton(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            viewModel.InTargetMode = false;
            viewModel.SaveVideoToCameraRoll();
            viewModel.RemoveAssociatedDraft();
            viewModel.StopTutorial();

            // This is a New navigation, so OnNavigatedFrom suspends the capture instead of tearing
            // it down.
            NavigationService.Navigate(new Uri(VineConstants.URL_VINE_CAPTURE_SHARE_PAGE, UriKind.Relative));
        }

        private void Tap_FlashButton(object sender, EventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            if (viewModel != null)
            {
                viewModel.ToggleFlash();
            }
        }

        private void Tap_ExitButton(object sender, RoutedEventArgs e)
        {
            var result = CanDismiss();

            // A False result, meaning the user cancelled the delete confirmation, leaves the page
            // open.
            switch (result)
            {
                case CanDismissValue.True:
                    var viewModel = DataContext as CaptureViewModel;
                    viewModel.DismissPage();
                    break;
                case CanDismissValue.PromptToSave:
                    PromptToSaveLater();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// No unsaved work returns True. Unsaved work in capture state returns PromptToSave without
        /// showing anything here. Unsaved work in any other state shows a blocking OK/Cancel delete
        /// confirmation, and OK returns True.
        /// </summary>
        private CanDismissValue CanDismiss()
        {
            var viewModel = DataContext as CaptureViewModel;
            if (viewModel.UnsavedWork)
            {
                if (viewModel.IsCaptureState)
                {
                    return CanDismissValue.PromptToSave;
                }
                if (MessageBox.Show(AppResources.DeletePostPrompt, AppResources.ConfirmCaption,
                                    MessageBoxButton.OKCancel) ==
                    MessageBoxResult.OK)
                {
                    return CanDismissValue.True;
                }
                return CanDismissValue.False;
            }
            return CanDismissValue.True;
        }

        private void PromptToSaveLater()
        {
            var saveForLaterPrompt = new CustomMessageBox
                                         {
                                             Caption = VineConstants.APP_NAME,
                                             Message = AppResources.SaveForLaterPrompt,
                                             LeftButtonContent = AppResources.SaveForLater,
                                             RightButtonContent = AppResources.Discard
                                         };

            // Save for later writes a draft and closes the page only if the save reports
            // completion; Discard closes the page; any other result leaves the page open.
            saveForLaterPrompt.Dismissed += async (s1, e1) =>
            {
                _isPromptVisible = false;

                switch (e1.Result)
                {
                    case CustomMessageBoxResult.LeftButton:
                        await SavePartialCapture(dismissWhenDone: true);
                        break;
                    case CustomMessageBoxResult.RightButton:
                        ViewModel.DismissPage();
                        break;
                    default:
                        break;
                }
            };

            _isPromptVisible = true;
            saveForLaterPrompt.Show();
        }

        private void PromptToSaveBeforeRestore()
        {
            var saveForLaterPrompt = new CustomMessageBox
                                         {
                                             Caption = VineConstants.APP_NAME,
                                             Message = AppResources.SaveForLaterBeforeRestorePrompt,
                                             LeftButtonContent = AppResources.SaveForLater,
                                             RightButtonContent = AppResources.Discard
                                         };

            // Both Save for later and Discard end on the drafts page, and so does any other
            // result; with Save for later the navigation waits for the save.
            saveForLaterPrompt.Dismissed += async (s1, e1) =>
            {
                _isPromptVisible = false;

                switch (e1.Result)
                {
                    case CustomMessageBoxResult.LeftButton:
                        await SavePartialCapture(dismissWhenDone: false);
                        break;
                    case CustomMessageBoxResult.RightButton:
                        break;
                    default:
                        break;
                }
                NavigationService.Navigate(new Uri(VineConstants.URL_DRAFTS_PAGE, UriKind.Relative));
            };

            _isPromptVisible = true;
            saveForLaterPrompt.Show();
        }

        /// <summary>
        /// Loops the preview by rewinding to zero and playing again at each end.
        /// </summary>
        private void VideoPreview_MediaEnded(object sender, RoutedEventArgs e)
        {
            VideoPreview.Pause();
            VideoPreview.Position = TimeSpan.Zero;
            VideoPreview.Play();
        }

        private void FocusAnimation_Completed(object sender, EventArgs e)
        {
            FocusCircle.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Checked in order: an encode in progress shows a message and cancels; camera start-up
        /// cancels; an open prompt or draft work cancels. Otherwise back is cancelled unless
        /// CanDismiss returns True, and PromptToSave is shown after this handler returns.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            var viewModel = DataContext as CaptureViewModel;
            if (viewModel.PerformingEncode)
            {
                MessageBox.Show(AppResources.EncodingInProgressMessage, AppResources.PleaseWait, MessageBoxButton.OK);
                e.Cancel = true;
            }
            else
            {
                if (_isInitializingCamera)
                {
                    e.Cancel = true;
                }
                else
                {
                    if (_isPromptVisible || _isBusyWithDraft)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        e.Cancel = true;
                        CanDismissValue result = CanDismiss();
                        switch (result)
                        {
                            case CanDismissValue.True:
                                e.Cancel = false;
                                break;
                            case CanDismissValue.PromptToSave:
                                Dispatcher.BeginInvoke(() => PromptToSaveLater());
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // When back goes ahead, VideoCancelled is set before OnNavigatedFrom cancels the job
            // and releases resources.
            if (e.Cancel == false)
            {
                viewModel.VideoCancelled = true;
            }

            base.OnBackKeyPress(e);
        }

        private void Click_AppBarPinButton(object sender, EventArgs e)
        {
            // Toggles the pin: with no tile for the capture URI a non-transient flip tile is
            // created, otherwise the tile is deleted; the menu text is refreshed afterward.
            ShellTile pinTile = LiveTileHelper.GetTile(_captureUri);

            if (pinTile == null)
            {
                var tileData = new RadFlipTileData
                                   {
                                       Title = AppResources.VineMyCapture,
                                       BackgroundImage = new Uri(VineConstants.VINE_CAPTURE_ICONIC_TILE_MEDIUM, UriKind.RelativeOrAbsolute)
                                   };

                LiveTileHelper.CreateOrUpdateTile(tileData, _captureUri, isTransient: false);
            }
            else
            {
                pinTile.Delete();
            }

            AppBarHelper.SetPinMenuItem();
        }

        /// <summary>
        /// Does nothing without unsaved work. The busy overlay is shown around SaveDraft, and the
        /// page closes only when dismissWhenDone is set and SaveDraft returns true.
        /// </summary>
        private async Task SavePartialCapture(bool dismissWhenDone)
        {
            if (ViewModel.UnsavedWork)
            {
                DisplayDraftBusyMessage(true, AppResources.SavingDraftMessage);
                bool actionComplete = await ViewModel.SaveDraft();
                DisplayDraftBusyMessage(false, null);

                if (dismissWhenDone && actionComplete)
                {
                    ViewModel.DismissPage();
                }
            }
        }

        private async void Click_AppBarSaveButton(object sender, EventArgs e)
        {
            // The save menu item is ignored while the tutorial is running.
            if (!ViewModel.IsTutorialRunning)
            {
                await SavePartialCapture(dismissWhenDone: false);
            }
        }

        /// <summary>
        /// While busy, the viewfinder and drafts button are disabled and the back key is ignored. A
        /// null message keeps the previous overlay text.
        /// </summary>
        private void DisplayDraftBusyMessage(bool isBusy, string message)
        {
            _isBusyWithDraft = isBusy;
            ViewfinderPanel.IsHitTestVisible = !isBusy;
            DraftsButton.IsEnabled = !isBusy;
            DraftBusyOverlay.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
            DraftBusyIndicator.IsIndeterminate = isBusy;

            if (message != null)
            {
                DraftBusyMessage.Text = message;
            }
        }

        private void Click_AppBarRestoreButton(object sender, EventArgs e)
        {
            // With unsaved work the user is asked about saving first; PromptToSaveBeforeRestore
            // then navigates to the drafts page itself.
            if (ViewModel.UnsavedWork)
            {
                PromptToSaveBeforeRestore();
            }
            else
            {
                NavigationService.Navigate(new Uri(VineConstants.URL_DRAFTS_PAGE, UriKind.Relative));
            }
        }

        #region Tutorial

        private void Tap_TutorialOK(object sender, GestureEventArgs e)
        {
            TutorialScreen.Visibility = Visibility.Collapsed;
            ViewModel.StartTutorial();
        }

        private void Tap_SkipTutorial(object sender, GestureEventArgs e)
        {
            TutorialScreen.Visibility = Visibility.Collapsed;
            ViewModel.StopTutorial();
        }

        #endregion

        /// <summary>
        /// Result of CanDismiss, used by both the exit button and the back key.
        /// </summary>
        private enum CanDismissValue
        {
            True = 0,
            False = 1,
            PromptToSave = 2
        }
    }
}
