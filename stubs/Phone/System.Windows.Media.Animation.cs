// Stand-in of the Windows Phone platform (not a phone): storyboards and animations as plain data; no frames are run.
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
    }

    public class TimelineCollection : Collection<Timeline>
    {
    }

    /// <summary>An animation runs no frames here: Begin completes it on the UI thread once its last key frame's time has passed.</summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private readonly TimelineCollection _children = new TimelineCollection();

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public event EventHandler Completed;

        public void Begin()
        {
            var duration = Children.OfType<DoubleAnimationUsingKeyFrames>().SelectMany(a => a.KeyFrames).Select(f => f.KeyTime).DefaultIfEmpty().Max();
            Task.Delay(duration).ContinueWith(_ => Dispatcher.BeginInvoke(() =>
            {
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }));
        }
    }

    public abstract class EasingFunctionBase : DependencyObject
    {
    }

    public class CubicEase : EasingFunctionBase
    {
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
        public TimeSpan KeyTime { get; set; }
    }

    public class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public EasingFunctionBase EasingFunction { get; set; }
    }

    public class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly DoubleKeyFrameCollection _keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }
    }
}
