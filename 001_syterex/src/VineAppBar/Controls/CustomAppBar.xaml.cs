/*
 * A slide-up menu bar control: a drag or tap on its handle moves the bar between a closed offset
 * and zero, fading the search and capture labels as it goes, and on release snaps it open or shut.
 * The closed offset is measured once, at the first size change, from the menu's height, and both
 * the drag math and the close storyboard depend on it. Opening and closing set IsOpen and raise
 * AppBarChanged. The buttons close the bar and then either navigate the hosting page or toggle
 * mute.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using syterex;
using syterex.Utilities;

#endregion

namespace VineAppBar.Controls
{
    public partial class CustomAppBar
    {
        /// <summary>
        /// Vertical offset of the fully closed bar, where 0 is fully open; set once on the first
        /// SizeChanged.
        /// </summary>
        private double _subItemHeight;
        private bool _hasLoaded;
        /// <summary>
        /// Set by any drag delta and cleared on completion, so completion can tell a tap from a
        /// drag.
        /// </summary>
        private bool _manipulationDeltaOccurred;
        /// <summary>
        /// Static, so shared by every instance: once set, the search and capture buttons ignore
        /// further clicks.
        /// </summary>
        public static bool ACTION_CLICKED = false;

        public CustomAppBar()
        {
            InitializeComponent();
            SizeChanged += CustomAppBar_SizeChanged;
            UseOptimizedManipulationRouting = false;
            // Runs after InitializeComponent because it writes to named elements created there.
            SetLabels();
        }

        // Whether or not the CustomAppBar is opened
        public bool IsOpen { get; set; }

        public event EventHandler AppBarChanged;

        private void tbEllipse_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Starts from the bar's resting offset and adds the total drag, then clamps. Example:
            // height 110, closed, dragged up 55 gives 55, within [0, 110], and opacity
            // (110-55)/110 = 0.5.
            var currTranslate = IsOpen ? 0 : _subItemHeight;
            currTranslate += e.CumulativeManipulation.Translation.Y;

            if(currTranslate > _subItemHeight)
            {
                currTranslate = _subItemHeight;
            }

            if(currTranslate < 0)
            {
                currTranslate = 0;
            }

            ButtonOpacity((_subItemHeight - currTranslate)/_subItemHeight);
            ControlTranslateTransform.Y = currTranslate;

            e.Handled = true;

            _manipulationDeltaOccurred = true;
        }

        private void tbEllipse_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Positive Y is downward. An open bar closes on a tap or a drag of at least 20 down. A
            // closed bar closes again on any downward drag or an upward one shorter than 20.
            // Everything else, including a tap on a closed bar, opens it.
            var totalTranslate = e.TotalManipulation.Translation.Y;

            // Determine whether to "snap" to the next state and whether to open or close
            if(IsOpen && (totalTranslate >= 20 || totalTranslate == 0) || // was open and transitioned down/tap ellipse
               (!IsOpen && (totalTranslate >= -20 && totalTranslate != 0))) // was closed and not dragged up far enough
            {
                CloseAppBar();
            }
            else
            {
                // A tap produces no delta, so only then does the menu animation run; after a drag
                // the board animation alone finishes the move.
                OpenAppBar(!_manipulationDeltaOccurred);
            }

            _manipulationDeltaOccurred = false;
            e.Handled = true;
        }


        /// <summary>
        ///     Transition CustomAppBar to open state at whatever location it is currently at
        /// </summary>
        /// <param name="animateMenu"></param>
        private void OpenAppBar(bool animateMenu)
        {
            ButtonOpacity(1);
            MoveBoardUp.Begin();
            if(animateMenu)
            {
                MoveMenuUp.Begin();
            }

            IsOpen = true;

            if(AppBarChanged != null)
            {
                // The new state is passed as the sender, a boxed bool, with null args, so handlers
                // read it from sender.
                AppBarChanged(true, null);
            }
        }

        public void CloseAppBar(bool withStoryboard = true)
        {
            ButtonOpacity(0);
            if(withStoryboard)
            {
                MoveBoardDown.Begin();
            }
            else
            {
                // Without a storyboard the bar jumps straight to the closed offset, as on first
                // sizing.
                ControlTranslateTransform.Y = _subItemHeight;
            }

            IsOpen = false;

            if(AppBarChanged != null)
            {
                AppBarChanged(false, null);
            }
        }


        /// <summary>
        ///     Because the size of the items may not be immediate, we need to check whether it the height has actually "setup"
        /// </summary>
        private void CustomAppBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(!_hasLoaded)
            {
                // Closed offset is the menu height plus 10; the close keyframe gets the same value
                // so animated and instant closes end at the same place.
                _subItemHeight = MenuItemScroll.ActualHeight + 10;
                MoveBoardDownKeyframe.Value = _subItemHeight;

                CloseAppBar(false);
            }

            // Later size changes keep the offset as first measured.
            _hasLoaded = true;
        }

        private void ButtonOpacity(double opacity)
        {
            tbSearch.Opacity = tbCapture.Opacity = opacity;
        }

        public void SetMuteButtonLabel()
        {
            // Shows Unmute while muted and Mute otherwise.
            btnMute.Content = Settings.MUTE_STATE ? jallevo.Resources.AppResources.Unmute : jallevo.Resources.AppResources.Mute;
        }

        private void SetLabels()
        {
            tbSearch.Text = jallevo.Resources.AppResources.SearchLabel;
            tbCapture.Text = jallevo.Resources.AppResources.CaptureLabel;
            btnFindPeople.Content = jallevo.Resources.AppResources.FindPeople;
            btnSettings.Content = jallevo.Resources.AppResources.Settings;
            SetMuteButtonLabel();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Once any instance has set the flag, this click does nothing.
            if(ACTION_CLICKED)
            {
                return;
            }

            ACTION_CLICKED = true;
            CloseAppBar();
            // Walks up the visual tree to the hosting Page to use its NavigationService.
            var parent = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof (Page)) as Page;

            parent.NavigationService.Navigate(new Uri(jallevo.VineConstants.URL_SEARCH_PAGE, UriKind.Relative));
        }

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            if(ACTION_CLICKED)
            {
                return;
            }

            ACTION_CLICKED = true;
            CloseAppBar();
            var parent = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof (Page)) as Page;

            parent.NavigationService.Navigate(new Uri(jallevo.VineConstants.URL_VINE_CAPTURE_PAGE, UriKind.Relative));
        }

        private void btnFindPeople_Click(object sender, RoutedEventArgs e)
        {
            CloseAppBar();

            var parent = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof(Page)) as Page;
            parent.NavigationService.Navigate(new Uri(jallevo.VineConstants.URL_FIND_PEOPLE_PAGE, UriKind.Relative));
        }

        private void btnMute_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the setting, then applies it to the player and relabels the button so all
            // three agree.
            Settings.ToggleMuteState();
            XLMediaPlayer.IsMuted = Settings.MUTE_STATE;
            SetMuteButtonLabel();
            CloseAppBar();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            CloseAppBar();

            var parent = PageUtilities.GetDependencyObjectFromVisualTree(this, typeof (Page)) as Page;

            parent.NavigationService.Navigate(new Uri(jallevo.VineConstants.URL_SETTINGS_PAGE, UriKind.Relative));
        }
    }
}
