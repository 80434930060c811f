/*
 * Rotates a 640-wide frame by 90 degrees and crops it to the centre 480 columns. The frame is a
 * luma plane followed by a half-height plane of interleaved chroma pairs. The output is 480x480 in
 * the same layout, with luma first and chroma from offset 230400 (480*480).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace jallevo.Utilities
{
    static class YUVImageUtilities
    {
        public static void RotateCW(byte[] input, byte[] output)
        {
            int copyIndex = 0;
            // Copy Y
            int yIndex;
            for (int x = 0; x < 480; x++)
            {
                // 306560 is 479*640, the start of the bottom source row. Each output row walks one
                // source column (x+80, skipping 80 columns on the left) upward, which gives the
                // clockwise turn.
                yIndex = 306560; // start at first row of last 480x480 block
                for (int y = 479; y >= 0; y--)
                {
                    output[copyIndex] = input[yIndex + x + 80];
                    copyIndex++;
                    yIndex = yIndex - 640;
                }
            }
            // Copy UV
            int uvIndex;
            int uIndex = 230400, vIndex = 230401;
            for (int x = 0; x < 480; x += 2)
            {
                // 152960 is 239*640, the bottom chroma row. 307200 (640*480) skips the luma plane,
                // and because 80 is even each read starts on a U/V pair.
                uvIndex = 152960; // start at first row of last 480x240 block
                for (int y = 239; y >= 0; y--)
                {
                    output[uIndex] = input[307200 + uvIndex + x + 80];
                    output[vIndex] = input[307201 + uvIndex + x + 80];
                    uIndex += 2;
                    vIndex += 2;
                    uvIndex = uvIndex - 640;
                }
            }
        }

        public static void RotateCCW(byte[] input, byte[] output)
        {
            int copyIndex = 0;
            // Copy Y
            int yIndex;
            for (int x = 479; x >= 0; x--)
            {
                // Reading source columns right to left, each from top to bottom, gives the
                // counterclockwise turn. The input must hold 460800 bytes and the output 345600.
                yIndex = 0; // start at first row of first 480x480 block
                for (int y = 0; y < 480; y++)
                {
                    output[copyIndex] = input[yIndex + x + 80];
                    copyIndex++;
                    yIndex = yIndex + 640;
                }
            }
            // Copy UV
            int uvIndex;
            int uIndex = 230400, vIndex = 230401;
            for (int x = 478; x >= 0; x -= 2)
            {
                uvIndex = 0; // start at first row of first 480x240 block
                for (int y = 0; y < 240; y++)
                {
                    output[uIndex] = input[307200 + uvIndex + x + 80];
                    output[vIndex] = input[307201 + uvIndex + x + 80];
                    uIndex += 2;
                    vIndex += 2;
                    uvIndex = uvIndex + 640;
                }
            }
        }
    }
}
