// Stand-in of the Windows Phone platform (not a phone): the media player element and the video brush; no media is decoded or drawn.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public enum MediaElementState { Closed, Opening, Playing, Paused, Stopped }

    /// <summary>A source of media samples written by an app; nothing here reads one.</summary>
    public abstract class MediaStreamSource
    {
    }

    public sealed class VideoBrush : Brush
    {
        public Transform RelativeTransform { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Fill;
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// Plays nothing: a source opens (or fails when it is a file that does not exist) and the
    /// state follows Play, Pause and Stop; the position moves only when it is set.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private Uri _source;
        private bool _playWhenOpened;

        public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;
        public TimeSpan Position { get; set; }
        public bool AutoPlay { get; set; } = true;
        public bool IsMuted { get; set; }
        public TimeSpan BufferingTime { get; set; } = TimeSpan.FromSeconds(5);

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event RoutedEventHandler CurrentStateChanged;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                Position = TimeSpan.Zero;
                _playWhenOpened = AutoPlay;
                if (value == null)
                {
                    SetState(MediaElementState.Closed);
                    return;
                }
                SetState(MediaElementState.Opening);
                Dispatcher.BeginInvoke(() => Open(value));
            }
        }

        public void Play()
        {
            if (CurrentState == MediaElementState.Opening)
                _playWhenOpened = true;
            else if (_source != null && CurrentState != MediaElementState.Closed)
                SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            if (CurrentState == MediaElementState.Opening)
                _playWhenOpened = false;
            else if (CurrentState == MediaElementState.Playing)
                SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            if (CurrentState == MediaElementState.Opening)
                _playWhenOpened = false;
            else if (_source != null && CurrentState != MediaElementState.Closed)
            {
                Position = TimeSpan.Zero;
                SetState(MediaElementState.Stopped);
            }
        }

        private void Open(Uri source)
        {
            if (source != _source)
                return;
            string missing = MissingFile(source);
            if (missing != null)
            {
                SetState(MediaElementState.Closed);
                if (MediaFailed != null)
                    MediaFailed(this, new ExceptionRoutedEventArgs());
                return;
            }
            if (MediaOpened != null)
                MediaOpened(this, new RoutedEventArgs());
            if (source == _source && CurrentState == MediaElementState.Opening)
                SetState(_playWhenOpened ? MediaElementState.Playing : MediaElementState.Stopped);
        }

        /// <summary>The path of a file source (relative ones are in the app's folder) that does not exist; null otherwise.</summary>
        private static string MissingFile(Uri source)
        {
            string path;
            if (!source.IsAbsoluteUri)
                path = Path.Combine(Application.AppFolder, source.OriginalString.TrimStart('/', '\\'));
            else if (source.IsFile)
                path = Uri.UnescapeDataString(source.AbsolutePath);
            else
                return null;
            path = path.Replace('\\', '/');
            // A file of the store given by its full path is relative to .NET when it starts with "/".
            if (!File.Exists(path) && !source.IsAbsoluteUri && File.Exists(source.OriginalString.Replace('\\', '/')))
                return null;
            return File.Exists(path) ? null : path;
        }

        private void SetState(MediaElementState state)
        {
            if (state == CurrentState)
                return;
            CurrentState = state;
            Dispatcher.BeginInvoke(() =>
            {
                if (CurrentStateChanged != null)
                    CurrentStateChanged(this, new RoutedEventArgs());
            });
        }
    }
}
