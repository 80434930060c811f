using System.IO;
using System.Windows.Media.Imaging;
using Windows.Phone.Media.Capture;
using jallevo.View_Models;

namespace syterex.Utilities
{
    /// <summary>
    /// JPEG and display copies of bitmaps and captured preview frames.
    /// </summary>
    public static class ImageUtilities
    {
        /// <summary>
        /// The stream is returned at position 0.
        /// </summary>
        public static Stream ConvertToJpeg(WriteableBitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// The frame's 640x480 preview bitmap is turned upright for its sensor and cut to the
        /// 480x480 square the clip shows.
        /// </summary>
        public static Stream ConvertToJpeg(VideoFrame frame)
        {
            return ConvertToJpeg(Upright(frame));
        }

        public static BitmapImage ConvertToBitmap(VideoFrame frame)
        {
            BitmapImage image = new BitmapImage();
            using (Stream stream = ConvertToJpeg(frame))
            {
                image.SetSource(stream);
            }
            return image;
        }

        /// <summary>
        /// Back frames turn 90 and front frames 270, as the drafts save them; the square starts 80
        /// rows down, like the clip's crop.
        /// </summary>
        private static WriteableBitmap Upright(VideoFrame frame)
        {
            WriteableBitmap bitmap;
            if (frame._cameraSensorLocation == CameraSensorLocation.Back)
            {
                bitmap = frame._bitmap.Rotate(90);
            }
            else
            {
                bitmap = frame._bitmap.Rotate(270);
            }
            return bitmap.Crop(0, 80, 480, 480);
        }
    }
}
