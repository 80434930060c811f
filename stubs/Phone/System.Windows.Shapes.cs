// Stand-in of the Windows Phone platform (not a phone): shapes keep their values; nothing is drawn.
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), new PropertyMetadata(null));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }

    public sealed class Rectangle : Shape
    {
    }

    public sealed class Path : Shape
    {
    }

    public sealed class Polygon : Shape
    {
    }
}
