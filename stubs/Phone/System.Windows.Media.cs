// Stand-in of the Windows Phone platform (not a phone): colours, brushes and bitmaps as plain data, nothing is drawn.
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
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
        /// <summary>
        /// The family name is dropped here, while the platform's FontFamily keeps it and returns it
        /// as Source.
        /// </summary>
        public FontFamily(string familyName)
        {
        }
    }

    /// <summary>
    /// Only two of the platform's four Stretch values are defined, so the numbers differ: Fill is 0
    /// here, but 1 on the platform, where None comes first and Uniform lies between.
    /// </summary>
    public enum Stretch { Fill, UniformToFill }

    public class Transform : DependencyObject
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double Y { get; set; }
    }

    public sealed class CompositeTransform : Transform
    {
        public double Rotation { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    /// <summary>Walks the element tree the containers keep.</summary>
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, BackgroundCreation }
    public enum DecodePixelType { Logical }

    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Keeps the encoded bytes; no decoding is done.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            // PixelWidth and PixelHeight are left as they were, whereas the platform decodes the
            // stream and sets them from the image.
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }

        internal virtual byte[] Data { get; set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        /// <summary>The bytes given, or those of the app's file the URI names.</summary>
        internal override byte[] Data
        {
            get
            {
                if (base.Data == null && UriSource != null && !UriSource.IsAbsoluteUri)
                {
                    var file = Application.GetResourceStream(UriSource);
                    if (file != null)
                        using (file.Stream)
                            SetSource(file.Stream);
                }
                return base.Data;
            }
            set { base.Data = value; }
        }

        /// <summary>None loads the image at once: ImageOpened or ImageFailed follows on the UI thread.</summary>
        public BitmapCreateOptions CreateOptions
        {
            get { return _createOptions; }
            set
            {
                _createOptions = value;
                if (value == BitmapCreateOptions.None && UriSource != null)
                    Load();
            }
        }

        private BitmapCreateOptions _createOptions = BitmapCreateOptions.BackgroundCreation;
        private static readonly global::System.Net.Http.HttpClient Client = new global::System.Net.Http.HttpClient();

        /// <summary>The app's file, or the network's reply for an absolute URI.</summary>
        private void Load()
        {
            var dispatcher = Deployment.Current.Dispatcher;
            var uri = UriSource;
            global::System.Threading.Tasks.Task.Run(async () =>
            {
                byte[] bytes = null;
                try
                {
                    bytes = uri.IsAbsoluteUri ? await Client.GetByteArrayAsync(Microsoft.Phone.StandIn.PhoneNetwork.Map(uri)) : Data;
                }
                catch (Exception)
                {
                }
                dispatcher.BeginInvoke(() =>
                {
                    if (bytes != null)
                        Data = bytes;
                    if (bytes != null && ImageOpened != null)
                        ImageOpened(this, new RoutedEventArgs());
                    else if (bytes == null && ImageFailed != null)
                        ImageFailed(this, new ExceptionRoutedEventArgs());
                });
            });
        }

        public DecodePixelType DecodePixelType { get; set; }
        public int DecodePixelHeight { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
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

        /// <summary>What the element shows: an image gives its bitmap; nothing else is drawn.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this(Size(element, "Width"), Size(element, "Height"))
        {
            // The transform is ignored here; the platform applies it while rendering the element
            // into the bitmap.
            var image = element as Controls.Image;
            var source = image == null ? null : image.Source as BitmapSource;
            if (source != null)
                Data = source.Data;
        }

        private static int Size(UIElement element, string which)
        {
            var fe = element as FrameworkElement;
            var value = fe == null ? double.NaN : which == "Width" ? fe.Width : fe.Height;
            return double.IsNaN(value) || value < 1 ? 1 : (int)value;
        }

        public int[] Pixels { get; private set; }
    }

    /// <summary>The phone's JPEG helpers: a bitmap made from encoded bytes writes them as they are, one drawn into is encoded.</summary>
    public static class Extensions
    {
        /// <summary>
        /// Target width, height and orientation are ignored here, and stored encoded bytes are
        /// written out unchanged, so quality is also ignored for them; the platform scales and
        /// re-encodes to the size and quality asked for.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (bitmap.Data == null)
            {
                var rows = new BitMiracle.LibJpeg.SampleRow[bitmap.PixelHeight];
                for (var y = 0; y < rows.Length; y++)
                {
                    var row = new byte[bitmap.PixelWidth * 3];
                    for (var x = 0; x < bitmap.PixelWidth; x++)
                    {
                        var argb = bitmap.Pixels[y * bitmap.PixelWidth + x];
                        row[x * 3] = (byte)(argb >> 16);
                        row[x * 3 + 1] = (byte)(argb >> 8);
                        row[x * 3 + 2] = (byte)argb;
                    }
                    rows[y] = new BitMiracle.LibJpeg.SampleRow(row, bitmap.PixelWidth, 8, 3);
                }
                new BitMiracle.LibJpeg.JpegImage(rows, BitMiracle.LibJpeg.Colorspace.RGB).WriteJpeg(targetStream, new BitMiracle.LibJpeg.CompressionParameters { Quality = quality });
                return;
            }
            targetStream.Write(bitmap.Data, 0, bitmap.Data.Length);
        }

        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            // The bytes are only stored, and Pixels and the pixel size stay unchanged; the
            // platform decodes the JPEG into the bitmap's pixels.
            bitmap.SetSource(sourceStream);
        }
    }

    /// <summary>Stand-in of the WriteableBitmapEx extensions the code calls; no pixels are blended.</summary>
    public static class WriteableBitmapExtensions
    {
        public enum BlendMode { Alpha }

        /// <summary>
        /// This overload does nothing here, while WriteableBitmapEx draws the source rectangle,
        /// tinted by the colour and blended by the mode.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Point destPosition, WriteableBitmap source, Rect sourceRect, Color color, BlendMode blendMode)
        {
        }

        /// <summary>Copies the source rectangle's pixels into the destination rectangle (nearest pixel).</summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            for (var y = 0; y < (int)destRect.Height; y++)
                for (var x = 0; x < (int)destRect.Width; x++)
                {
                    int dx = (int)destRect.X + x, dy = (int)destRect.Y + y;
                    int sx = (int)(sourceRect.X + x * sourceRect.Width / destRect.Width), sy = (int)(sourceRect.Y + y * sourceRect.Height / destRect.Height);
                    if (dx < bmp.PixelWidth && dy < bmp.PixelHeight && sx < source.PixelWidth && sy < source.PixelHeight)
                        bmp.Pixels[dy * bmp.PixelWidth + dx] = source.Pixels[sy * source.PixelWidth + sx];
                }
        }

        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            var argb = color.A << 24 | color.R << 16 | color.G << 8 | color.B;
            for (var y = Math.Max(0, y1); y < Math.Min(y2, bmp.PixelHeight); y++)
                for (var x = Math.Max(0, x1); x < Math.Min(x2, bmp.PixelWidth); x++)
                    bmp.Pixels[y * bmp.PixelWidth + x] = argb;
        }

        /// <summary>A new bitmap with the pixels turned clockwise by 90, 180 or 270 degrees; the encoded bytes go along as they are.</summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            angle = (angle % 360 + 360) % 360;
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var result = angle == 90 || angle == 270 ? new WriteableBitmap(h, w) : new WriteableBitmap(w, h);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int target = angle == 90 ? x * h + (h - 1 - y) : angle == 180 ? (h - 1 - y) * w + (w - 1 - x) : angle == 270 ? (w - 1 - x) * h + y : y * w + x;
                    result.Pixels[target] = bmp.Pixels[y * w + x];
                }
            }
            result.Data = bmp.Data;
            return result;
        }

        /// <summary>A new bitmap of the given part (what lies outside the source stays empty); the encoded bytes go along as they are.</summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            var result = new WriteableBitmap(width, height);
            for (int row = 0; row < height && y + row < bmp.PixelHeight; row++)
            {
                for (int column = 0; column < width && x + column < bmp.PixelWidth; column++)
                    result.Pixels[row * width + column] = bmp.Pixels[(y + row) * bmp.PixelWidth + x + column];
            }
            result.Data = bmp.Data;
            return result;
        }
    }
}
