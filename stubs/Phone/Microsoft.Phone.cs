// Stand-in of the Windows Phone platform (not a phone): the picture decoder reads a JPEG's size and keeps its bytes; no pixels are decoded.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            var copy = new MemoryStream();
            source.CopyTo(copy);
            byte[] data = copy.ToArray();
            int width, height;
            if (!TryReadSize(data, out width, out height))
                throw new ArgumentException("The stream is not a JPEG image.", "source");
            var bitmap = new WriteableBitmap(width, height);
            bitmap.Data = data;
            return bitmap;
        }

        /// <summary>Walks the JPEG's segments to its start-of-frame, which holds the height and width.</summary>
        private static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                return false;
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                    return false;
                byte marker = data[i + 1];
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += marker == 0xFF ? 1 : 2;
                    continue;
                }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = data[i + 5] << 8 | data[i + 6];
                    width = data[i + 7] << 8 | data[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + (data[i + 2] << 8 | data[i + 3]);
            }
            return false;
        }
    }
}
