// Stand-in of the Windows Phone platform (not a phone): colours, brushes and bitmaps as plain data, nothing is drawn.
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation, IgnoreImageCache, BackgroundCreation }

    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Keeps the encoded bytes; no decoding is done.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }

        internal byte[] Data { get; set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        internal void RaiseImageOpened()
        {
            if (ImageOpened != null)
                ImageOpened(this, new RoutedEventArgs());
        }

        internal void RaiseImageFailed(Exception ex)
        {
            if (ImageFailed != null)
                ImageFailed(this, new ExceptionRoutedEventArgs(ex));
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            Data = source.Data;
        }

        public WriteableBitmap(UIElement element, Transform transform)
            : this(Size(element, "Width"), Size(element, "Height"))
        {
        }

        private static int Size(UIElement element, string which)
        {
            var fe = element as FrameworkElement;
            var value = fe == null ? double.NaN : which == "Width" ? fe.Width : fe.Height;
            return double.IsNaN(value) ? 1 : (int)value;
        }

        public int[] Pixels { get; private set; }

        public void Invalidate()
        {
        }
    }

    /// <summary>The phone's JPEG helpers: the bitmap's bytes are written and read as they are.</summary>
    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var data = bitmap.Data ?? new byte[0];
            targetStream.Write(data, 0, data.Length);
        }

        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            bitmap.SetSource(sourceStream);
        }
    }

    /// <summary>Stand-in of the WriteableBitmapEx extensions the code calls; no pixels are blended.</summary>
    public static class WriteableBitmapExtensions
    {
        public enum BlendMode { Alpha, Additive, Subtractive, Mask, Multiply, ColorKeying, None }

        public static void Blit(this WriteableBitmap bmp, Point destPosition, WriteableBitmap source, Rect sourceRect, Color color, BlendMode blendMode)
        {
        }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>An animation runs no frames here: Begin completes it at once.</summary>
    public class Storyboard : DependencyObject
    {
        public event EventHandler Completed;

        public void Begin()
        {
            if (Completed != null)
                Dispatcher.BeginInvoke(() => Completed(this, EventArgs.Empty));
        }

        public void Stop()
        {
        }
    }
}
