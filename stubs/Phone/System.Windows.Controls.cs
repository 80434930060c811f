// Stand-in of the Windows Phone platform (not a phone): the controls the code creates, as plain element trees.
using System.Collections.ObjectModel;
using System.Windows.Media;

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
            var fe = item as FrameworkElement;
            if (fe != null)
                fe.Parent = _owner;
        }

        protected override void RemoveItem(int index)
        {
            var fe = this[index] as FrameworkElement;
            if (fe != null)
                fe.Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Panel : FrameworkElement
    {
        private UIElementCollection _children;

        public UIElementCollection Children
        {
            get { return _children ?? (_children = new UIElementCollection(this)); }
        }

        public Brush Background { get; set; }
    }

    public class Grid : Panel
    {
    }

    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                var old = _content as FrameworkElement;
                if (old != null)
                    old.Parent = null;
                _content = value;
                var element = value as FrameworkElement;
                if (element != null)
                    element.Parent = this;
            }
        }
    }

    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set
            {
                var old = _content as FrameworkElement;
                if (old != null)
                    old.Parent = null;
                _content = value;
                var element = value as FrameworkElement;
                if (element != null)
                    element.Parent = this;
            }
        }
    }

    public class Page : UserControl
    {
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public Brush Foreground { get; set; }
    }
}

namespace System.Windows.Documents
{
    public class Inline : DependencyObject
    {
        public FontWeight FontWeight { get; set; }
    }

    public class Run : Inline
    {
        public string Text { get; set; }
    }
}
