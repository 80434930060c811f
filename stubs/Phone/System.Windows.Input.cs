// Stand-in of the Windows Phone platform (not a phone): touch and key input, raised by the host.
namespace System.Windows.Input
{
    public enum Key { Enter = 3 }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>Where the finger is on the element it touches; there is no layout, so that is the point for any element.</summary>
        internal Point Position { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            // The platform measures the position from the element passed in, or from the content
            // root when it is null. This stub returns the stored point whatever relativeTo is.
            return Position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public class ManipulationVelocities
    {
        public Point ExpansionVelocity { get; set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta();
        public ManipulationDelta CumulativeManipulation { get; set; } = new ManipulationDelta();
        public bool Handled { get; set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; set; } = new ManipulationDelta();
        public ManipulationVelocities FinalVelocities { get; set; } = new ManipulationVelocities();
        public bool Handled { get; set; }
    }

    public sealed class Cursor
    {
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor();
    }
}
