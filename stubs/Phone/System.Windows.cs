// Stand-in of the Windows Phone platform (not a phone): System.Windows basics, no drawing and no layout.
using System.Collections.Generic;
using System.IO;
using System.Windows.Resources;

namespace System.Windows
{
    /// <summary>
    /// Imitates the System.Windows core for a host with no screen: elements keep property values,
    /// get their parents from containers, inherit the data context and raise Loaded, touch, key and
    /// focus events only when code calls them, while sizes, the screen, the message box and app
    /// files come from fixed values, a host callback or the app folder on disk.
    /// </summary>
    public enum Visibility { Visible, Collapsed }
    public enum TextTrimming { None, WordEllipsis }
    /// <summary>
    /// Only LeftToRight exists here, while the platform enum also has RightToLeft.
    /// </summary>
    public enum FlowDirection { LeftToRight }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }

        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Empty here, so it holds no weight, while the platform's FontWeight carries a weight value
    /// picked through FontWeights.
    /// </summary>
    public struct FontWeight
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// An element of the tree: the touch, key and focus events the host raises bubble up through
    /// the parents until one marks them handled.
    /// </summary>
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Media.Transform RenderTransform { get; set; }
        public bool UseOptimizedManipulationRouting { get; set; } = true;

        public event EventHandler<Input.GestureEventArgs> Tap;
        public event Input.KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event Input.MouseButtonEventHandler MouseLeftButtonDown;
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;
        public event Input.MouseEventHandler MouseLeave;
        public event EventHandler<Input.ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<Input.ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>The element that holds this one in the tree.</summary>
        internal virtual UIElement VisualParent
        {
            get { return null; }
        }

        /// <summary>The elements this one holds, in order.</summary>
        internal virtual Collections.Generic.IEnumerable<UIElement> VisualChildren
        {
            get { yield break; }
        }

        /// <summary>A touch on this element: the press, the release and the tap, each bubbling.</summary>
        public void RaiseTap()
        {
            Bubble(new Input.MouseButtonEventArgs(), e => e.MouseLeftButtonDown, a => a.Handled);
            Bubble(new Input.MouseButtonEventArgs(), e => e.MouseLeftButtonUp, a => a.Handled);
            for (var element = this; element != null && !element.OnTap(); element = element.VisualParent)
            {
            }
            Bubble(new Input.GestureEventArgs(), e => e.Tap, a => a.Handled);
        }

        /// <summary>A finger put down on this element at a point of it, bubbling.</summary>
        public void RaisePress(Point position)
        {
            Bubble(new Input.MouseButtonEventArgs { Position = position }, e => e.MouseLeftButtonDown, a => a.Handled);
        }

        /// <summary>The finger lifted from this element, bubbling.</summary>
        public void RaiseRelease()
        {
            Bubble(new Input.MouseButtonEventArgs(), e => e.MouseLeftButtonUp, a => a.Handled);
        }

        /// <summary>A key pressed while this element has the focus.</summary>
        public void RaiseKey(Input.Key key)
        {
            // Every element up the parent chain gets KeyUp, because the handled test here is
            // always false, while on the platform setting Handled on the key arguments stops the
            // bubbling.
            Bubble(new Input.KeyEventArgs(key), e => e.KeyUp, a => false);
        }

        /// <summary>What the control itself does on a tap on it or inside it, before the Tap handlers (a button's click); true when it took the tap.</summary>
        internal virtual bool OnTap()
        {
            return false;
        }

        internal void RaiseGotFocus()
        {
            Bubble(new RoutedEventArgs(), e => e.GotFocus, a => false);
        }

        internal void RaiseLostFocus()
        {
            Bubble(new RoutedEventArgs(), e => e.LostFocus, a => false);
        }

        private void Bubble<T>(T args, Func<UIElement, Delegate> handler, Func<T, bool> handled)
        {
            for (var element = this; element != null && !handled(args); element = element.VisualParent)
            {
                var h = handler(element);
                if (h != null)
                    h.DynamicInvoke(element, args);
            }
        }

        /// <summary>
        /// Empty here, so no layout pass runs, while the platform queues a new arrange of the
        /// element.
        /// </summary>
        public void InvalidateArrange()
        {
        }
    }

    /// <summary>
    /// An element with a name, a data context inherited from its parent, bindings, resources and
    /// the Loaded/Unloaded events of joining and leaving the shown tree.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        private readonly Collections.Generic.Dictionary<DependencyProperty, Data.BindingExpression> _bindings = new Collections.Generic.Dictionary<DependencyProperty, Data.BindingExpression>();
        private ResourceDictionary _resources;
        private DependencyObject _parent;

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(null));

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>The names of the XAML this element is the root of.</summary>
        internal Collections.Generic.Dictionary<string, object> NameScope { get; set; }

        public bool IsLoaded { get; private set; }

        /// <summary>The element that holds this one; set by the containers.</summary>
        public DependencyObject Parent
        {
            get { return _parent; }
            internal set
            {
                if (_parent == value)
                    return;
                var wasLoaded = IsLoaded;
                _parent = value;
                OnInheritedDataContextChanged();
                var parent = value as FrameworkElement;
                if (wasLoaded && (parent == null || !parent.IsLoaded))
                    RaiseUnloaded();
                else if (!wasLoaded && parent != null && parent.IsLoaded)
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (Parent == parent && parent.IsLoaded)
                            RaiseLoaded();
                    });
            }
        }

        internal override UIElement VisualParent
        {
            get { return _parent as UIElement; }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double ActualHeight
        {
            // Not measured here: an element without a set Height reports 800, and one with Height
            // 120 reports 120, while the platform gives the height found by layout.
            get { return double.IsNaN(Height) ? 800 : Height; }
        }

        public FlowDirection FlowDirection { get; set; }
        public Markup.XmlLanguage Language { get; set; }
        public Input.Cursor Cursor { get; set; }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent as FrameworkElement)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        public Data.BindingExpression SetBinding(DependencyProperty dp, Data.Binding binding)
        {
            Data.BindingExpression old;
            if (_bindings.TryGetValue(dp, out old))
                old.Detach();
            var expression = new Data.BindingExpression(this, dp, binding);
            _bindings[dp] = expression;
            expression.UpdateTarget();
            return expression;
        }

        public Data.BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            Data.BindingExpression expression;
            return _bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        /// <summary>Whether a two-way binding of this property waits for the focus to leave (a text box's text).</summary>
        internal virtual bool UpdatesSourceOnLostFocus(DependencyProperty dp)
        {
            return false;
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            Data.BindingExpression expression;
            if (_bindings.TryGetValue(e.Property, out expression))
            {
                if (expression.ParentBinding.Mode != Data.BindingMode.TwoWay && !expression.IsUpdatingTarget)
                {
                    expression.Detach();
                    _bindings.Remove(e.Property);
                }
                else
                    expression.TargetChanged(UpdatesSourceOnLostFocus(e.Property));
            }
            if (e.Property == DataContextProperty)
                OnDataContextChanged();
            base.OnPropertyChanged(e);
        }

        /// <summary>The data context seen here changed: bindings read it again, and so do the children that inherit it (and the attached menu).</summary>
        private void OnDataContextChanged()
        {
            foreach (var pair in new Collections.Generic.List<Collections.Generic.KeyValuePair<DependencyProperty, Data.BindingExpression>>(_bindings))
                if (pair.Key != DataContextProperty)
                    pair.Value.UpdateTarget();
            foreach (var child in System.Linq.Enumerable.Concat(VisualChildren, new[] { (UIElement)Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(this) }))
            {
                var element = child as FrameworkElement;
                if (element != null)
                    element.OnInheritedDataContextChanged();
            }
        }

        internal void OnInheritedDataContextChanged()
        {
            Data.BindingExpression own;
            if (_bindings.TryGetValue(DataContextProperty, out own))
                own.UpdateTarget();
            else if (!HasLocalValue(DataContextProperty))
                OnDataContextChanged();
        }

        internal override object GetInheritedOrDefault(DependencyProperty dp)
        {
            if (dp == DataContextProperty && _parent != null)
                return _parent.GetValue(dp);
            return base.GetInheritedOrDefault(dp);
        }

        /// <summary>Joins the shown tree: Loaded for this element, then for its children.</summary>
        internal void RaiseLoaded()
        {
            if (IsLoaded)
                return;
            IsLoaded = true;
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
            foreach (var child in new Collections.Generic.List<UIElement>(VisualChildren))
            {
                var element = child as FrameworkElement;
                if (element != null)
                    element.RaiseLoaded();
            }
            // SizeChanged comes once for each load, right after the children are loaded, while the
            // platform raises it whenever layout gives the element a new size.
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs());
        }

        internal void RaiseUnloaded()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            foreach (var child in new Collections.Generic.List<UIElement>(VisualChildren))
            {
                var element = child as FrameworkElement;
                if (element != null)
                    element.RaiseUnloaded();
            }
            if (Unloaded != null)
                Unloaded(this, new RoutedEventArgs());
        }

        /// <summary>Makes an element a child of this one (containers call it).</summary>
        internal void Adopt(UIElement child)
        {
            var element = child as FrameworkElement;
            if (element != null)
                element.Parent = this;
        }

        internal static void Release(UIElement child)
        {
            var element = child as FrameworkElement;
            if (element != null)
                element.Parent = null;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>The app's dictionary: the phone theme's resources are read through it too.</summary>
        internal bool Theme { get; set; }

        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : Theme && key is string ? Markup.ThemeResources.Get((string)key) : null;
            }
            set { base[key] = value; }
        }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { OK = 1, Cancel = 2 }

    /// <summary>A modal message: Show waits for the host's answer (OK when no host answers).</summary>
    public static class MessageBox
    {
        /// <summary>How the host answers: it gets the text, the caption and the buttons.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Host { get; set; }

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var host = Host;
            // With no Host set, Show returns OK at once and nothing is shown, while the platform
            // waits on a modal dialog until the user answers.
            return host == null ? MessageBoxResult.OK : host(messageBoxText, caption, button);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private ResourceDictionary _resources = new ResourceDictionary { Theme = true };

        public Application()
        {
            Current = this;
            Microsoft.Phone.StandIn.PhoneNetwork.Start();
        }

        public static Application Current { get; private set; }

        /// <summary>The folder of the app's files (its content and assets).</summary>
        public static string AppFolder { get; set; } = AppContext.BaseDirectory;

        public ResourceDictionary Resources
        {
            get { return _resources; }
            set { _resources = value; }
        }

        public UIElement RootVisual { get; set; }

        /// <summary>The objects in App.xaml's lifetime list (the phone application service).</summary>
        public Collections.IList ApplicationLifetimeObjects { get; } = new Collections.ArrayList();

        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();

        /// <summary>Reads the XAML of a component: a page, a control or the application itself.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlReader.LoadComponent(component, resourceLocator);
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Empty here, so the app keeps running, while on the platform Terminate ends the app.
        /// </summary>
        public void Terminate()
        {
        }

        /// <summary>Raises UnhandledException; true when a handler marked it handled.</summary>
        internal static bool RaiseUnhandledException(Exception ex)
        {
            var app = Current;
            if (app == null || app.UnhandledException == null)
                return false;
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            app.UnhandledException(app, args);
            return args.Handled;
        }

        /// <summary>Opens a file of the app's folder; a relative URI names it from that folder.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = uriResource.IsAbsoluteUri ? uriResource.LocalPath : uriResource.OriginalString;
            // Files come from AppFolder on disk rather than from the app package: a leading slash
            // is dropped and backslashes become slashes, so "/Assets/logo.png" opens AppFolder
            // joined with "Assets/logo.png", and a missing file gives null.
            var full = Path.Combine(AppFolder, path.TrimStart('/', '\\').Replace('\\', '/'));
            if (!File.Exists(full))
                return null;
            return new StreamResourceInfo(File.OpenRead(full));
        }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream)
        {
            Stream = stream;
        }

        public IO.Stream Stream { get; private set; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
        public Content Content { get; } = new Content();
    }

    /// <summary>The screen: a 480x800 phone (scale 100).</summary>
    public class Content
    {
        public double ActualWidth { get { return 480; } }
        public int ScaleFactor { get { return 100; } }
    }

    public class Settings
    {
        /// <summary>
        /// Only stored here, so no frame-rate counter appears, while the platform overlays one when
        /// this is true.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}
