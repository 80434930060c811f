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
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum ClickMode { Release, Press, Hover }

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
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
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
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }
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

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public CornerRadius CornerRadius { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _child == null ? Enumerable.Empty<UIElement>() : new[] { _child }; }
        }
    }

    public class Viewbox : Border
    {
        public Stretch Stretch { get; set; }
    }

    /// <summary>
    /// A control; focus moves between controls, and the one that loses it raises LostFocus.
    /// </summary>
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));

        private static Control _focused;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public bool IsTabStop { get; set; } = true;
        public int TabIndex { get; set; }
        public ControlTemplate Template { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }

        /// <summary>The control that has the focus.</summary>
        public static Control Focused
        {
            get { return _focused; }
        }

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

        public bool ApplyTemplate()
        {
            return false;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return FindName(childName) as DependencyObject;
        }
    }

    public class ControlTemplate : DependencyObject
    {
        public Type TargetType { get; set; }
    }

    /// <summary>
    /// The XAML of a template, kept as it was read; each LoadContent builds a new element tree,
    /// with its handlers wired to the page or control the template was read with.
    /// </summary>
    [ContentProperty("Content")]
    public class DataTemplate : DependencyObject
    {
        private readonly XElement _xaml;
        private readonly object _component;
        private readonly ResourceDictionary[] _resources;

        public DataTemplate() { }

        internal DataTemplate(XElement xaml, object component, ResourceDictionary[] resources)
        {
            _xaml = xaml;
            _component = component;
            _resources = resources;
        }

        public object Content { get; set; }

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

    public class ItemsPanelTemplate : DataTemplate
    {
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

        public string Title { get; set; }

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

        public ClickMode ClickMode { get; set; }
        public Input.ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        internal override bool OnTap()
        {
            if (IsEnabled)
                OnClick();
            return true;
        }

        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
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

        public string TargetName { get; set; }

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
        public FontWeight FontWeight { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Thickness Padding { get; set; }
        public double LineHeight { get; set; }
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

        public int MaxLength { get; set; }
        public bool AcceptsReturn { get; set; }
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Input.InputScope InputScope { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        public string SelectedText
        {
            get { return Text.Substring(SelectionStart, SelectionLength); }
        }

        public void Select(int start, int length)
        {
            SelectionStart = Math.Min(start, Text.Length);
            SelectionLength = Math.Min(length, Text.Length - SelectionStart);
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        private void RaiseTextChanged()
        {
            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
        }

        internal override bool UpdatesSourceOnLostFocus(DependencyProperty dp)
        {
            return dp == TextProperty;
        }

        internal override void OnLostFocus()
        {
            var binding = GetBindingExpression(TextProperty);
            if (binding != null && binding.ParentBinding.UpdateSourceTrigger == Data.UpdateSourceTrigger.Default)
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

        public int MaxLength { get; set; }
        public char PasswordChar { get; set; } = '*';

        public event RoutedEventHandler PasswordChanged;

        public void SelectAll()
        {
        }

        private void RaisePasswordChanged()
        {
            if (PasswordChanged != null)
                PasswordChanged(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal override bool UpdatesSourceOnLostFocus(DependencyProperty dp)
        {
            return dp == PasswordProperty;
        }

        internal override void OnLostFocus()
        {
            var binding = GetBindingExpression(PasswordProperty);
            if (binding != null && binding.ParentBinding.UpdateSourceTrigger == Data.UpdateSourceTrigger.Default)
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

        public Stretch Stretch { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public class ProgressBar : Control
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgressBar), new PropertyMetadata(0.0));

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 100;
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public double VerticalOffset { get; private set; }
        public double HorizontalOffset { get; private set; }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = offset;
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

        public ItemsPanelTemplate ItemsPanel { get; set; }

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

        /// <summary>The container that shows the item, or null.</summary>
        public DependencyObject ContainerFromItem(object item)
        {
            var index = ShownItems.ToList().IndexOf(item);
            return index < 0 || index >= _containers.Count ? null : _containers[index];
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

    /// <summary>A list whose items can be selected; a tap on an item's container selects it.</summary>
    public class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => ((Selector)d).OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, (d, e) => ((Selector)d).OnSelectedItemChanged(e.NewValue)));

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        private void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            var items = ShownItems.ToList();
            var oldItem = oldIndex >= 0 && oldIndex < items.Count ? items[oldIndex] : null;
            var newItem = newIndex >= 0 && newIndex < items.Count ? items[newIndex] : null;
            if (SelectedItem != newItem)
                SelectedItem = newItem;
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(oldItem == null ? new object[0] : new[] { oldItem }, newItem == null ? new object[0] : new[] { newItem }));
        }

        private void OnSelectedItemChanged(object item)
        {
            var index = item == null ? -1 : ShownItems.ToList().IndexOf(item);
            if (SelectedIndex != index)
                SelectedIndex = index;
        }
    }

    public class ListBoxItem : ContentControl
    {
        internal override bool OnTap()
        {
            var list = Parent as Selector;
            if (list != null)
                list.SelectedItem = Content;
            return true;
        }
    }

    public class ListBox : Selector
    {
        public SelectionMode SelectionMode { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        public void ScrollIntoView(object item)
        {
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }

        private void OnIsCheckedChanged(bool? value)
        {
            var handler = value == true ? Checked : Unchecked;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }
    }
}

namespace System.Windows.Documents
{
    public class Inline : DependencyObject
    {
        public FontWeight FontWeight { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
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

    public sealed class LineBreak : Inline
    {
    }

    /// <summary>The runs of a text block; their texts make its text.</summary>
    public sealed class InlineCollection : Collection<Inline>
    {
        internal string Text
        {
            get { return String.Join(" ", this.Select(i => i is Run ? ((Run)i).Text : i is LineBreak ? "\n" : "")).Replace(" \n ", "\n"); }
        }
    }
}

namespace System.Windows.Input
{
    public class InputScope
    {
        public List<InputScopeName> Names { get; } = new List<InputScopeName>();
    }

    public class InputScopeName
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public enum InputScopeNameValue { Default, Url, EmailSmtpAddress, Number, TelephoneNumber, Text, Chat, Search, NameOrPhoneNumber, EmailNameOrAddress }
}
