// Stand-in of the Windows Phone platform (not a phone): the phone SDK's Pivot and LongListSelector, as element
// trees that keep their values and raise their events; nothing is drawn or laid out.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Items shown one at a time: the selected one. The first item is selected when the pivot is
    /// loaded, and a tap on an item's header selects that item.
    /// </summary>
    public class Pivot : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Pivot), new PropertyMetadata(0, (d, e) => ((Pivot)d).OnSelectedIndexChanged()));

        private object _title;

        public Pivot()
        {
            Loaded += (s, e) =>
            {
                if (SelectedIndex < 0 && ShownItems.Any())
                    SelectedIndex = 0;
            };
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return ItemAt(SelectedIndex); }
        }

        /// <summary>What is shown above the headers; an element becomes a child of the pivot.</summary>
        public object Title
        {
            get { return _title; }
            set
            {
                if (_title is UIElement)
                    Release((UIElement)_title);
                _title = value;
                if (value is UIElement)
                    Adopt((UIElement)value);
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal void Select(object item)
        {
            var index = ShownItems.ToList().IndexOf(item);
            if (index >= 0)
                SelectedIndex = index;
        }

        private object ItemAt(int index)
        {
            var items = ShownItems.ToList();
            return index >= 0 && index < items.Count ? items[index] : null;
        }

        private void OnSelectedIndexChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs());
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                var title = _title as UIElement;
                return title == null ? base.VisualChildren : new[] { title }.Concat(base.VisualChildren);
            }
        }
    }

    /// <summary>An item of a pivot: its header, and its content shown when it is selected.</summary>
    public class PivotItem : ContentControl
    {
        private object _header;
        private UIElement _headerElement;

        /// <summary>
        /// The header; an element becomes a child of the item (another value shows as its text, as
        /// the default header template does), and a tap on it selects the item.
        /// </summary>
        public object Header
        {
            get { return _header; }
            set
            {
                var old = _headerElement;
                if (old != null)
                {
                    old.Tap -= Header_Tap;
                    Release(old);
                }
                _header = value;
                var element = value as UIElement ?? (value == null ? null : new TextBlock { Text = value.ToString() });
                _headerElement = element;
                if (element != null)
                {
                    Adopt(element);
                    element.Tap += Header_Tap;
                }
            }
        }

        private void Header_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var pivot = Parent as Pivot;
            if (pivot != null)
                pivot.Select(this);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                var header = _headerElement;
                return header == null ? base.VisualChildren : new[] { header }.Concat(base.VisualChildren);
            }
        }
    }

    public class ItemRealizationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A list of the items of ItemsSource, each shown by a container made from ItemTemplate (raising
    /// ItemRealized); a tap on an item selects it. Its first child is the template's root, which
    /// holds the part named VerticalScrollBar.
    /// </summary>
    public class LongListSelector : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList), typeof(LongListSelector), new PropertyMetadata(null, (d, e) => ((LongListSelector)d)._items.ItemsSource = (IList)e.NewValue));
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(LongListSelector), new PropertyMetadata(null, (d, e) => ((LongListSelector)d).OnSelectedItemChanged()));

        private readonly Grid _root = new Grid();
        private readonly ItemsHost _items;

        public LongListSelector()
        {
            _items = new ItemsHost(this);
            var scrollBar = new ScrollBar();
            _root.Children.Add(_items);
            _root.Children.Add(scrollBar);
            _root.NameScope = new Dictionary<string, object> { { "VerticalScrollBar", scrollBar } };
            Adopt(_root);
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The template of the items; the items shown are made again with it.</summary>
        public DataTemplate ItemTemplate
        {
            get { return _items.ItemTemplate; }
            set
            {
                _items.ItemTemplate = value;
                if (_items.ItemsSource != null)
                {
                    var source = _items.ItemsSource;
                    _items.ItemsSource = null;
                    _items.ItemsSource = source;
                }
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<ItemRealizationEventArgs> ItemRealized;

        private void OnSelectedItemChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs());
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { yield return _root; }
        }

        /// <summary>Makes the containers of the list's items.</summary>
        private sealed class ItemsHost : ItemsControl
        {
            private readonly LongListSelector _owner;

            internal ItemsHost(LongListSelector owner)
            {
                _owner = owner;
            }

            protected override DependencyObject GetContainerForItemOverride()
            {
                var container = new ContentPresenter();
                container.Tap += (s, e) => _owner.SelectedItem = container.Content;
                return container;
            }

            protected override bool IsItemItsOwnContainerOverride(object item)
            {
                return false;
            }

            protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
            {
                base.PrepareContainerForItemOverride(element, item);
                if (_owner.ItemRealized != null)
                    _owner.ItemRealized(_owner, new ItemRealizationEventArgs());
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>A scroll bar: a part of the lists' templates; nothing scrolls here.</summary>
    public class ScrollBar : Control
    {
    }
}
