// Stand-in of the Windows Phone platform (not a phone): the controls, as plain element trees that keep
// their values and raise their events; nothing is drawn or laid out.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    /// <summary>Children that know their parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        public UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.Release(this[index]);
            base.SetItem(index, item);
            _owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            FrameworkElement.Release(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                FrameworkElement.Release(item);
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private UIElementCollection _children;

        public UIElementCollection Children
        {
            get { return _children ?? (_children = new UIElementCollection(this)); }
        }

        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _children ?? Enumerable.Empty<UIElement>(); }
        }
    }

    public class RowDefinition : DependencyObject
    {
    }

    public class ColumnDefinition : DependencyObject
    {
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class StackPanel : Panel
    {
    }

    /// <summary>An element with one child.</summary>
    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set
            {
                Release(_child);
                _child = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _child == null ? Enumerable.Empty<UIElement>() : new[] { _child }; }
        }
    }

    public class Viewbox : Border
    {
    }

    /// <summary>
    /// A control; focus moves between controls, and the one that loses it raises LostFocus.
    /// </summary>
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        private static Control _focused;

        /// <summary>
        /// IsEnabled is only the control's own value here. On the platform, a control inside a
        /// disabled control is disabled too.
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Background { get; set; }

        /// <summary>
        /// Focus always succeeds here, even for a disabled control or one that is on no page, and
        /// one static field holds the focus for every tree. The platform's Control.Focus returns
        /// false when the control cannot take focus.
        /// </summary>
        public bool Focus()
        {
            if (_focused == this)
                return true;
            var old = _focused;
            _focused = this;
            if (old != null)
            {
                old.OnLostFocus();
                old.RaiseLostFocus();
            }
            RaiseGotFocus();
            return true;
        }

        internal virtual void OnLostFocus()
        {
        }

        protected virtual void OnKeyUp(Input.KeyEventArgs e)
        {
        }
    }

    /// <summary>
    /// The XAML of a template, kept as it was read; each LoadContent builds a new element tree,
    /// with its handlers wired to the page or control the template was read with.
    /// </summary>
    public class DataTemplate : DependencyObject
    {
        private readonly XElement _xaml;
        private readonly object _component;
        private readonly ResourceDictionary[] _resources;

        internal DataTemplate(XElement xaml, object component, ResourceDictionary[] resources)
        {
            _xaml = xaml;
            _component = component;
            _resources = resources;
        }

        public DependencyObject LoadContent()
        {
            var root = _xaml == null ? null : _xaml.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
            if (root == null)
                return null;
            var builder = new XamlBuilder(_component, _resources);
            var element = builder.BuildChild(root);
            var fe = element as FrameworkElement;
            if (fe != null)
                fe.NameScope = builder.Names;
            return (DependencyObject)element;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));

        private UIElement _contentElement;
        private DataTemplate _contentTemplate;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return _contentTemplate; }
            set
            {
                _contentTemplate = value;
                Present();
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            Present();
        }

        /// <summary>The element shown: the content itself, or the template filled with it.</summary>
        private void Present()
        {
            Release(_contentElement);
            _contentElement = Content as UIElement;
            if (_contentElement == null && Content != null && _contentTemplate != null)
            {
                var element = _contentTemplate.LoadContent() as FrameworkElement;
                if (element != null)
                    element.DataContext = Content;
                _contentElement = element;
            }
            Adopt(_contentElement);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _contentElement == null ? Enumerable.Empty<UIElement>() : new[] { _contentElement }; }
        }
    }

    public class ContentPresenter : ContentControl
    {
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set
            {
                Release(_content);
                _content = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _content == null ? Enumerable.Empty<UIElement>() : new[] { _content }; }
        }
    }

    public class Page : UserControl
    {
        public Navigation.NavigationService NavigationService { get; internal set; }
        public Navigation.NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(Navigation.NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatingFrom(Navigation.NavigatingCancelEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(Navigation.NavigationEventArgs e)
        {
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override bool OnTap()
        {
            if (IsEnabled)
                OnClick();
            return true;
        }

        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    /// <summary>A button that, when it has a NavigateUri, navigates the page it is on on a click.</summary>
    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), new PropertyMetadata(null));

        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null)
                return;
            for (var element = Parent as FrameworkElement; element != null; element = element.Parent as FrameworkElement)
            {
                var page = element as Page;
                if (page != null && page.NavigationService != null)
                {
                    page.NavigationService.Navigate(NavigateUri);
                    return;
                }
            }
        }
    }

    [ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));

        private InlineCollection _inlines;

        /// <summary>The text: set directly, or made of the runs.</summary>
        public string Text
        {
            get
            {
                var text = (string)GetValue(TextProperty);
                return String.IsNullOrEmpty(text) && _inlines != null && _inlines.Count > 0 ? _inlines.Text : text;
            }
            // Setting Text leaves the runs in place in this stub, and they show again once Text is
            // empty. The platform's text block replaces its inlines with the new text.
            set { SetValue(TextProperty, value); }
        }

        public InlineCollection Inlines
        {
            get { return _inlines ?? (_inlines = new InlineCollection()); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).RaiseTextChanged()));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Select does nothing in this stub, whereas the platform's text box selects that range of
        /// its text.
        /// </summary>
        public void Select(int start, int length)
        {
        }

        private void RaiseTextChanged()
        {
            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs());
        }

        internal override bool UpdatesSourceOnLostFocus(DependencyProperty dp)
        {
            return dp == TextProperty;
        }

        internal override void OnLostFocus()
        {
            var binding = GetBindingExpression(TextProperty);
            if (binding != null)
                binding.UpdateSource();
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", (d, e) => ((PasswordBox)d).RaisePasswordChanged()));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? ""); }
        }

        public event RoutedEventHandler PasswordChanged;

        private void RaisePasswordChanged()
        {
            if (PasswordChanged != null)
                PasswordChanged(this, new RoutedEventArgs());
        }

        internal override bool UpdatesSourceOnLostFocus(DependencyProperty dp)
        {
            return dp == PasswordProperty;
        }

        internal override void OnLostFocus()
        {
            var binding = GetBindingExpression(PasswordProperty);
            if (binding != null)
                binding.UpdateSource();
        }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }

    public class ProgressBar : Control
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgressBar), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ProgressBar), new PropertyMetadata(100.0));

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        /// <summary>
        /// Value is kept as given, with no Minimum and no clamping to Maximum. The platform's
        /// progress bar keeps Value within its range.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        /// <summary>
        /// The offset is stored as given, with no layout and no clamping to a scrollable range. The
        /// platform's scroll viewer clamps it.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }
    }

    /// <summary>
    /// A list of items, given or bound; each item is shown by a container made from the item
    /// template, with the item as its data context.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        private readonly ObservableCollection<object> _items = new ObservableCollection<object>();
        private readonly List<UIElement> _containers = new List<UIElement>();
        private DataTemplate _itemTemplate;

        public ItemsControl()
        {
            _items.CollectionChanged += (s, e) => Generate();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The items shown: the source's when one is set, else the ones added.</summary>
        public IList Items
        {
            // While ItemsSource is set, items added here are kept but not shown. The platform's
            // items control throws InvalidOperationException on a change to Items in that case.
            get { return _items; }
        }

        public DataTemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set
            {
                _itemTemplate = value;
                Generate();
            }
        }

        internal IEnumerable<object> ShownItems
        {
            get { return ItemsSource != null ? ItemsSource.Cast<object>() : _items; }
        }

        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            var oldNotifier = oldValue as INotifyCollectionChanged;
            if (oldNotifier != null)
                oldNotifier.CollectionChanged -= Source_CollectionChanged;
            var newNotifier = newValue as INotifyCollectionChanged;
            if (newNotifier != null)
                newNotifier.CollectionChanged += Source_CollectionChanged;
            Generate();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Generate();
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = element as ContentControl;
            if (container == null)
                return;
            container.ContentTemplate = ItemTemplate;
            container.Content = item;
        }

        /// <summary>Makes a container for each item again.</summary>
        private void Generate()
        {
            foreach (var old in _containers)
                Release(old);
            _containers.Clear();
            foreach (var item in ShownItems.ToList())
            {
                UIElement container;
                if (IsItemItsOwnContainerOverride(item))
                    container = (UIElement)item;
                else
                {
                    container = (UIElement)GetContainerForItemOverride();
                    PrepareContainerForItemOverride(container, item);
                }
                _containers.Add(container);
                Adopt(container);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _containers; }
        }
    }

    /// <summary>An item of a list box: it takes a tap on it.</summary>
    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// A tap is taken but selects nothing, since this stub's list box has no selection. The
        /// platform's list box selects the tapped item and raises SelectionChanged.
        /// </summary>
        internal override bool OnTap()
        {
            return true;
        }
    }

    public class ListBox : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }
    }
}

namespace System.Windows.Documents
{
    public class Inline : DependencyObject
    {
        public FontWeight FontWeight { get; set; }
    }

    public sealed class TextDecorationCollection
    {
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }

    public class Run : Inline
    {
        public string Text { get; set; }
    }

    /// <summary>The runs of a text block; their texts make its text.</summary>
    public sealed class InlineCollection : Collection<Inline>
    {
        internal string Text
        {
            get { return String.Join(" ", this.Select(i => i is Run ? ((Run)i).Text : "")).Replace(" \n ", "\n"); }
        }
    }
}
