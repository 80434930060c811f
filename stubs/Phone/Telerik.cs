// Stand-in of Telerik's RadControls for Windows Phone (not the real library): the list, the frame, the tile
// helper and the tree helpers the code calls, as plain element trees; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Telerik.Windows.Controls
{
    public enum ItemState { Realizing, Recycled }

    public class ItemStateChangedEventArgs : EventArgs
    {
        public ItemStateChangedEventArgs(object dataItem, ItemState state)
        {
            DataItem = dataItem;
            State = state;
        }

        public object DataItem { get; private set; }
        public ItemState State { get; private set; }
    }

    public class RadDataBoundListBoxItem : ContentControl
    {
    }

    /// <summary>
    /// A list of the items of ItemsSource, with a header above them. Each item's container raises
    /// ItemStateChanged when it is made (Realizing) and when it is dropped (Recycled).
    /// </summary>
    public class RadDataBoundListBox : ItemsControl
    {
        public static readonly DependencyProperty IsPullToRefreshEnabledProperty =
            DependencyProperty.Register("IsPullToRefreshEnabled", typeof(bool), typeof(RadDataBoundListBox), new PropertyMetadata(false));

        private readonly ContentPresenter _header = new ContentPresenter();
        private readonly List<RadDataBoundListBoxItem> _realized = new List<RadDataBoundListBoxItem>();

        public RadDataBoundListBox()
        {
            Adopt(_header);
        }

        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        /// <summary>What is shown above the items; an element becomes a child of the list.</summary>
        public object ListHeaderContent
        {
            get { return _header.Content == NoHeaderContent ? null : _header.Content; }
            set { _header.Content = value; }
        }

        /// <summary>The header's template shows even when the list is given no header content.</summary>
        public DataTemplate ListHeaderTemplate
        {
            get { return _header.ContentTemplate; }
            set
            {
                if (ListHeaderContent == null)
                    _header.Content = value == null ? null : NoHeaderContent;
                _header.ContentTemplate = value;
            }
        }

        private static readonly object NoHeaderContent = new object();

        public event EventHandler RefreshRequested;
        public event EventHandler DataRequested;
        public event EventHandler<ItemStateChangedEventArgs> ItemStateChanged;

        /// <summary>The container showing the item (the newest one while it is being made again), or null.</summary>
        public RadDataBoundListBoxItem GetContainerForItem(object item)
        {
            return _realized.LastOrDefault(c => Equals(c.Content, item));
        }

        public void BringIntoView(object item)
        {
        }

        public void StopPullToRefreshLoading(bool scrollToTop)
        {
        }

        /// <summary>The user pulls the list down past its top.</summary>
        public void Pull()
        {
            if (IsPullToRefreshEnabled && RefreshRequested != null)
                RefreshRequested(this, EventArgs.Empty);
        }

        /// <summary>The user scrolls the list to its last item.</summary>
        public void ScrollToEnd()
        {
            if (DataRequested != null)
                DataRequested(this, EventArgs.Empty);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadDataBoundListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            _realized.Add((RadDataBoundListBoxItem)element);
            RaiseItemStateChanged(item, ItemState.Realizing);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            RecycleDropped();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            RecycleDropped();
        }

        /// <summary>The containers no longer shown are recycled.</summary>
        private void RecycleDropped()
        {
            var shown = new HashSet<UIElement>(base.VisualChildren);
            var dropped = _realized.Where(c => !shown.Contains(c)).ToList();
            _realized.RemoveAll(c => !shown.Contains(c));
            foreach (var container in dropped)
                RaiseItemStateChanged(container.Content, ItemState.Recycled);
        }

        private void RaiseItemStateChanged(object item, ItemState state)
        {
            if (ItemStateChanged != null)
                ItemStateChanged(this, new ItemStateChangedEventArgs(item, state));
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { _header }.Concat(base.VisualChildren); }
        }
    }

    public class RadTransition
    {
    }

    public class RadSlideTransition : RadTransition
    {
    }

    /// <summary>The app's frame, with the transition its pages would change with.</summary>
    public class RadPhoneApplicationFrame : PhoneApplicationFrame
    {
        public RadTransition Transition { get; set; }
    }

    public class RadFlipTileData : FlipTileData
    {
    }

    public class RadCycleTileData : CycleTileData
    {
    }

    /// <summary>Start-screen tiles, found by the URI they open.</summary>
    public static class LiveTileHelper
    {
        public static ShellTile GetTile(Uri navigationUri)
        {
            return ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString() == navigationUri.ToString());
        }

        public static void CreateOrUpdateTile(ShellTileData tileData, Uri navigationUri, bool isTransient)
        {
            var tile = GetTile(navigationUri);
            if (tile != null)
                tile.Update(tileData);
            else
                ShellTile.Create(navigationUri, tileData, false);
        }
    }

    /// <summary>Walks the element tree.</summary>
    public static class ElementTreeHelper
    {
        /// <summary>The first element below the given one, breadth first, of the type and meeting the condition (if any).</summary>
        public static T FindVisualDescendant<T>(DependencyObject element, Predicate<DependencyObject> condition) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var found = child as T;
                    if (found != null && (condition == null || condition(child)))
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>The elements below the given one, depth first, of the type.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                    yield return (T)child;
                foreach (var descendant in child.ChildrenOfType<T>())
                    yield return descendant;
            }
        }
    }
}
