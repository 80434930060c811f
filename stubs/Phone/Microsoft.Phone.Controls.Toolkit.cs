// Stand-in of the Windows Phone Toolkit (not the real library): its controls as element trees that keep
// their values and raise their events; nothing is drawn.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    using System;

    /// <summary>A switch: a tap turns it over; each change raises Checked or Unchecked.</summary>
    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false, (d, e) => ((ToggleSwitch)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        internal override bool OnTap()
        {
            if (IsEnabled)
                IsChecked = IsChecked != true;
            return true;
        }

        private void OnIsCheckedChanged(bool? value)
        {
            var handler = value == true ? Checked : value == false ? Unchecked : null;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }
    }

    public class PhoneTextBox : TextBox
    {
    }

    /// <summary>The tilt on touch, attached to elements; kept as values, nothing tilts.</summary>
    public class TiltEffect : DependencyObject
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));
        public static readonly DependencyProperty SuppressTiltProperty =
            DependencyProperty.RegisterAttached("SuppressTilt", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));

        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            source.SetValue(IsTiltEnabledProperty, value);
        }

        public static void SetSuppressTilt(DependencyObject source, bool value)
        {
            source.SetValue(SuppressTiltProperty, value);
        }
    }

    /// <summary>
    /// A menu attached to an element: a tap on one of its items closes it and raises the item's
    /// Click. While closed it has no parent; its data context is the element's.
    /// </summary>
    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(false));

        private UIElement _owner;

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>The element the menu is attached to.</summary>
        internal UIElement Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                OnInheritedDataContextChanged();
            }
        }

        internal override object GetInheritedOrDefault(DependencyProperty dp)
        {
            if (dp == DataContextProperty && Parent == null && _owner != null)
                return _owner.GetValue(dp);
            return base.GetInheritedOrDefault(dp);
        }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }

        public event RoutedEventHandler Click;

        internal override bool OnTap()
        {
            if (!IsEnabled)
                return true;
            var menu = Parent as ContextMenu;
            if (menu != null)
                menu.IsOpen = false;
            if (Click != null)
                Click(this, new RoutedEventArgs());
            return true;
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null, OnContextMenuChanged));

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        private static void OnContextMenuChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as ContextMenu;
            if (old != null)
                old.Owner = null;
            var menu = e.NewValue as ContextMenu;
            if (menu != null)
                menu.Owner = o as UIElement;
        }
    }
}
