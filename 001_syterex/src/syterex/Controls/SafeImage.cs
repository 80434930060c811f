using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace syterex.Controls
{
    /// <summary>
    /// An image whose Source may be an image, a Uri or a URI text. A source that is not a valid
    /// URI, or that fails to load, leaves the image empty instead of failing.
    /// </summary>
    public class SafeImage : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(object), typeof(SafeImage), new PropertyMetadata(null, OnSourceChanged));

        private readonly Image _image = new Image();

        public SafeImage()
        {
            Content = _image;
        }

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var safeImage = (SafeImage)d;
            var imageSource = e.NewValue as ImageSource;
            var uri = e.NewValue as Uri;
            var text = e.NewValue as string;

            if (!String.IsNullOrEmpty(text))
                Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out uri);

            if (uri != null)
            {
                var bitmap = new BitmapImage(uri);
                bitmap.ImageFailed += (s, args) => safeImage._image.Source = null;
                imageSource = bitmap;
            }

            safeImage._image.Source = imageSource;
        }
    }
}
