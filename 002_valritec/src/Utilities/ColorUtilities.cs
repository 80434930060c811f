using System;
using System.Globalization;
using System.Windows.Media;

namespace valritec.Utilities
{
    public static class ColorUtilities
    {
        /// <summary>
        /// Converts a hex color value
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static Color ConvertStringToColor(string hex)
        {
            //remove the # at the front
            hex = hex.Replace("#", "");

            byte alpha = 255;
            byte r = 255;
            byte g = 255;
            byte b = 255;
            int start = 0;

            //handle ARGB strings (8 characters long)
            if (hex.Length == 8)
            {
                alpha = byte.Parse(hex.Substring(0, 2),
                    NumberStyles.HexNumber);
                start = 2;
            }

            //convert RGB characters to bytes
            r = byte.Parse(hex.Substring(start, 2),
                NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2),
                NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2),
                NumberStyles.HexNumber);

            return Color.FromArgb(alpha, r, g, b);
        }
    }
}
