/*
 * A row of action buttons under a timeline item. Each button tap is forwarded, with its original
 * sender and args, to a public event (RevineTap, CommentTap, LikeTap or MenuTap), so the host page
 * carries out the action. The menu button also opens a ContextMenu that the host supplies through
 * a dependency property.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using jallevo;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace syterex.Controls
{
    public partial class TimelineButtonsUserControl : UserControl
    {
        public ContextMenu ContextMenu
        {
            get { return (ContextMenu)GetValue(ContextMenuProperty); }
            set { SetValue(ContextMenuProperty, value); }
        }

        /// <summary>
        /// Registered with a change callback, so a menu assigned from XAML or from code gets
        /// attached to MenuButton.
        /// </summary>
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.Register("ContextMenu",
            typeof(ContextMenu), typeof(TimelineButtonsUserControl), new PropertyMetadata(null, OnContextMenuChanged));

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttons = d as TimelineButtonsUserControl;
            var menu = e.NewValue as ContextMenu;

            // A new value that is null or not a ContextMenu is ignored, and any menu already
            // attached stays on the button.
            if (buttons != null && menu != null)
                ContextMenuService.SetContextMenu(buttons.MenuButton, menu);
        }

        public event EventHandler<GestureEventArgs> RevineTap;
        public event EventHandler<GestureEventArgs> CommentTap;
        public event EventHandler<GestureEventArgs> LikeTap;
        public event EventHandler<GestureEventArgs> MenuTap;

        public TimelineButtonsUserControl()
        {
            InitializeComponent();
        }

        private void MenuButton_Tap(object sender, GestureEventArgs e)
        {
            // The menu is opened before MenuTap is raised, so subscribers run after it is already
            // open.
            ContextMenu.IsOpen = true;
            // The null-conditional invoke means a tap with no subscriber does nothing beyond the
            // handler itself.
            MenuTap?.Invoke(sender, e);
        }

        private void Tap_RevineButton(object sender, GestureEventArgs e)
        {
            RevineTap?.Invoke(sender, e);
        }

        private void Tap_CommentButton(object sender, GestureEventArgs e)
        {
            CommentTap?.Invoke(sender, e);
        }

        private void Tap_LikeButton(object sender, GestureEventArgs e)
        {
            LikeTap?.Invoke(sender, e);
        }
    }
}
