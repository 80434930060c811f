/*
 * Draws one profile button in one of two modes, a find-people button or a follow button whose
 * icon, colours and text follow a follow state. Three dependency properties drive it:
 * IsFindPeopleButton applies the find-people look directly, while IsFollowButton and FollowState
 * both route into SetFollowButtonAppearance. FollowState changes are ignored until IsFollowButton
 * is true, and turning IsFollowButton on reapplies the current state, so the two may be set in
 * either order. Taps are only passed on through ActionButtonTap for the host to handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using syterex.View_Models;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace syterex.Controls
{
    public partial class ProfileActionButton : UserControl
    {
        public ProfileActionButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the inner element as sender, not this control, and with the original gesture
        /// arguments.
        /// </summary>
        public event EventHandler<System.Windows.Input.GestureEventArgs> ActionButtonTap;

        
        /// <summary>
        /// Property-changed callbacks fire only on a real change, so leaving this at its default of
        /// false never runs OnIsFollowButtonChanged.
        /// </summary>
        public static readonly DependencyProperty IsFollowButtonProperty = DependencyProperty.Register("IsFollowButton", typeof(bool), typeof(ProfileActionButton), new PropertyMetadata(false, OnIsFollowButtonChanged));
        public bool IsFollowButton
        {
            get
            {
                return (bool)GetValue(IsFollowButtonProperty);
            }
            set
            {
                SetValue(IsFollowButtonProperty, value);
            }
        }

        private static void OnIsFollowButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileActionButton c = d as ProfileActionButton;
            // The callback also runs when the value turns back to false; only the change to true
            // applies the follow look.
            if (c != null && c.IsFollowButton)
            {
                // SetFollowButtonAppearance never touches FindPeoplePath, so every caller hides it
                // first.
                c.FindPeoplePath.Visibility = Visibility.Collapsed;

                // This reads the state from the DataContext view model, not from the FollowState
                // property. The two can differ if they are bound to different sources; without
                // such a view model the property's own state is used.
                var viewModel = c.DataContext as VineProfilePageViewModel;
                SetFollowButtonAppearance(c, viewModel != null ? viewModel.FollowState : c.FollowState);
            }
        }

        public static readonly DependencyProperty IsFindPeopleButtonProperty = DependencyProperty.Register("IsFindPeopleButton", typeof(bool), typeof(ProfileActionButton), new PropertyMetadata(false, OnIsFindPeopleButtonChanged));

        public bool IsFindPeopleButton
        {
            get
            {
                return (bool)GetValue(IsFindPeopleButtonProperty);
            }
            set
            {
                SetValue(IsFindPeopleButtonProperty, value);
            }
        }


        private static void OnIsFindPeopleButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileActionButton c = d as ProfileActionButton;
            if (c != null)
            {
                c.FollowingPath.Visibility = Visibility.Collapsed;
                c.FollowPath.Visibility = Visibility.Collapsed;
                c.FindPeoplePath.Visibility = Visibility.Visible;

                // Brushes are looked up by key in the application resources; a missing key or a
                // non-SolidColorBrush value yields null through the as cast.
                c.PathGrid.Background = Application.Current.Resources["VineLightGrayButtonColor"] as System.Windows.Media.SolidColorBrush;
                c.ButtonText.Foreground = Application.Current.Resources["VineProfileButtonForegroundColor"] as System.Windows.Media.SolidColorBrush;
                c.ButtonText.Text = AppResources.FindPeopleButton;

            }
        }

        /// <summary>
        /// Since the default is NotFollowing and an unchanged default fires no callback, a button
        /// that stays NotFollowing gets its look only through OnIsFollowButtonChanged.
        /// </summary>
        public static readonly DependencyProperty FollowStateProperty = DependencyProperty.Register("FollowState", typeof(VineProfilePageViewModel.FollowStateEnum), typeof(ProfileActionButton), new PropertyMetadata(VineProfilePageViewModel.FollowStateEnum.NotFollowing, OnFollowStateChanged));

        public VineProfilePageViewModel.FollowStateEnum FollowState
        {
            get
            {
                return (VineProfilePageViewModel.FollowStateEnum)GetValue(FollowStateProperty);
            }
            set
            {
                SetValue(FollowStateProperty, value);
            }
        }

        private static void OnFollowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileActionButton c = d as ProfileActionButton;
            if (c != null && c.IsFollowButton)
            {
                c.FindPeoplePath.Visibility = Visibility.Collapsed;

                // The new value comes from the change arguments, which hold the same value the
                // property now returns.
                var state = (VineProfilePageViewModel.FollowStateEnum)e.NewValue;
                SetFollowButtonAppearance(c, state);
            }
        }

        /// <summary>
        /// Each handled state shows exactly one of the three follow icons and sets the text, its
        /// colour and the background; a value not matched by any case leaves the button as it was.
        /// For example, Following gives a green background with the default background brush as
        /// text colour, while the other two use the light gray background.
        /// </summary>
        private static void SetFollowButtonAppearance(ProfileActionButton button, VineProfilePageViewModel.FollowStateEnum newState)
        {
            switch (newState)
            {
                case VineProfilePageViewModel.FollowStateEnum.Following:
                    button.FollowingPath.Visibility = Visibility.Visible;
                    button.FollowPath.Visibility = Visibility.Collapsed;
                    button.FollowPathRequested.Visibility = Visibility.Collapsed;
                    button.ButtonText.Foreground = Application.Current.Resources["VineDefaultBackgroundBrush"] as System.Windows.Media.SolidColorBrush;
                    button.PathGrid.Background = Application.Current.Resources["VineGreenBrush"] as System.Windows.Media.SolidColorBrush;

                    button.ButtonText.Text = AppResources.FollowingButton;

                    break;
                case VineProfilePageViewModel.FollowStateEnum.NotFollowing:
                    button.FollowingPath.Visibility = Visibility.Collapsed;
                    button.FollowPath.Visibility = Visibility.Visible;
                    button.FollowPathRequested.Visibility = Visibility.Collapsed;
                    button.ButtonText.Foreground = Application.Current.Resources["VineDefaultForegroundBrush"] as System.Windows.Media.SolidColorBrush;
                    button.PathGrid.Background = Application.Current.Resources["VineLightGrayButtonColor"] as System.Windows.Media.SolidColorBrush;

                    button.ButtonText.Text = AppResources.FollowButton;
                    break;
                case VineProfilePageViewModel.FollowStateEnum.FollowRequested:
                    button.FollowingPath.Visibility = Visibility.Collapsed;
                    button.FollowPath.Visibility = Visibility.Collapsed;
                    button.FollowPathRequested.Visibility = Visibility.Visible;
                    button.ButtonText.Foreground = Application.Current.Resources["VineDefaultForegroundBrush"] as System.Windows.Media.SolidColorBrush;
                    button.PathGrid.Background = Application.Current.Resources["VineLightGrayButtonColor"] as System.Windows.Media.SolidColorBrush;

                    button.ButtonText.Text = AppResources.FollowRequestedButton;

                    // Only the requested state shifts the text's left margin, by a per-language
                    // offset read from the resources; the other cases leave the margin as it is.
                    LocalizationUtilities.AdjustLeftMargin(AppResources.Z_PROFILE_FOLLOW_REQUESTED_OFFSET, button.ButtonText);
                    break;
            }
        }

        private void actionButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // With no subscriber the tap is simply dropped.
            if (ActionButtonTap != null)
                ActionButtonTap.Invoke(sender, e);
        }
    }
}
