// Stand-in of the Windows Phone platform (not a phone): the JPEG encoder behind SaveJpeg. Baseline JPEG,
// YCbCr without subsampling, the standard quantization table scaled by the quality, and Huffman tables of
// fixed-length codes (valid, not optimized).
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media.Imaging
{
    internal static class JpegEncoder
    {
        private static readonly int[] Quantization =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56,
            14, 17, 22, 29, 51, 87, 80, 62, 18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] ZigZag = MakeZigZag();
        private static readonly byte[] AcSymbols = MakeAcSymbols();

        /// <summary>Writes the ARGB pixels (width x height) as a JPEG of the given quality (1-100).</summary>
        internal static void Encode(int[] pixels, int width, int height, int quality, Stream target)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var table = new int[64];
            for (int i = 0; i < 64; i++)
                table[i] = Math.Max(1, Math.Min(255, (Quantization[i] * scale + 50) / 100));

            var header = new MemoryStream();
            Marker(header, 0xD8, null);
            var dqt = new byte[65];
            for (int i = 0; i < 64; i++)
                dqt[1 + i] = (byte)table[ZigZag[i]];
            Marker(header, 0xDB, dqt);
            Marker(header, 0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
            var dht = new List<byte> { 0x00, 0, 0, 0, 12, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            for (byte v = 0; v < 12; v++)
                dht.Add(v);
            dht.AddRange(new byte[] { 0x10, 0, 0, 0, 0, 0, 0, 0, (byte)AcSymbols.Length, 0, 0, 0, 0, 0, 0, 0, 0 });
            dht.AddRange(AcSymbols);
            Marker(header, 0xC4, dht.ToArray());
            Marker(header, 0xDA, new byte[] { 3, 1, 0, 2, 0, 3, 0, 0, 63, 0 });
            header.WriteTo(target);

            var bits = new BitWriter(target);
            var previousDc = new int[3];
            var block = new double[64];
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int component = 0; component < 3; component++)
                    {
                        for (int y = 0; y < 8; y++)
                        {
                            for (int x = 0; x < 8; x++)
                            {
                                int p = pixels[Math.Min(by + y, height - 1) * width + Math.Min(bx + x, width - 1)];
                                double r = p >> 16 & 0xFF, g = p >> 8 & 0xFF, b = p & 0xFF;
                                block[y * 8 + x] = component == 0 ? 0.299 * r + 0.587 * g + 0.114 * b - 128
                                    : component == 1 ? -0.168736 * r - 0.331264 * g + 0.5 * b : 0.5 * r - 0.418688 * g - 0.081312 * b;
                            }
                        }
                        previousDc[component] = EncodeBlock(bits, Transform(block), table, previousDc[component]);
                    }
                }
            }
            bits.Flush();
            target.WriteByte(0xFF);
            target.WriteByte(0xD9);
        }

        private static double[] Transform(double[] block)
        {
            var result = new double[64];
            for (int u = 0; u < 8; u++)
            {
                for (int v = 0; v < 8; v++)
                {
                    double sum = 0;
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                            sum += block[y * 8 + x] * Math.Cos((2 * x + 1) * v * Math.PI / 16) * Math.Cos((2 * y + 1) * u * Math.PI / 16);
                    result[u * 8 + v] = sum / 4 * (u == 0 ? Math.Sqrt(0.5) : 1) * (v == 0 ? Math.Sqrt(0.5) : 1);
                }
            }
            return result;
        }

        /// <summary>DC difference (4-bit codes of its size), then runs of zeros and AC values (8-bit codes); returns the DC.</summary>
        private static int EncodeBlock(BitWriter bits, double[] coefficients, int[] table, int previousDc)
        {
            var q = new int[64];
            for (int i = 0; i < 64; i++)
                q[i] = (int)Math.Round(coefficients[ZigZag[i]] / table[ZigZag[i]]);
            int size = Size(q[0] - previousDc);
            bits.Write(size, 4);
            bits.Write(Amplitude(q[0] - previousDc, size), size);
            int run = 0;
            for (int i = 1; i < 64; i++)
            {
                if (q[i] == 0)
                {
                    run++;
                    continue;
                }
                for (; run > 15; run -= 16)
                    bits.Write(Array.IndexOf(AcSymbols, (byte)0xF0), 8);
                size = Math.Min(Size(q[i]), 10);
                bits.Write(Array.IndexOf(AcSymbols, (byte)(run << 4 | size)), 8);
                bits.Write(Amplitude(Math.Max(-1023, Math.Min(1023, q[i])), size), size);
                run = 0;
            }
            if (run > 0)
                bits.Write(Array.IndexOf(AcSymbols, (byte)0x00), 8);
            return q[0];
        }

        private static int Size(int value)
        {
            int size = 0;
            for (value = Math.Abs(value); value > 0; value >>= 1)
                size++;
            return size;
        }

        private static int Amplitude(int value, int size)
        {
            return value >= 0 ? value : value + (1 << size) - 1;
        }

        private static void Marker(Stream stream, int marker, byte[] data)
        {
            stream.WriteByte(0xFF);
            stream.WriteByte((byte)marker);
            if (data == null)
                return;
            stream.WriteByte((byte)((data.Length + 2) >> 8));
            stream.WriteByte((byte)(data.Length + 2));
            stream.Write(data, 0, data.Length);
        }

        private static int[] MakeZigZag()
        {
            var order = new List<int>();
            for (int s = 0; s < 15; s++)
            {
                for (int i = 0; i <= s; i++)
                {
                    int row = s % 2 == 0 ? s - i : i;
                    if (row < 8 && s - row < 8)
                        order.Add(row * 8 + s - row);
                }
            }
            return order.ToArray();
        }

        private static byte[] MakeAcSymbols()
        {
            var symbols = new List<byte> { 0x00, 0xF0 };
            for (int run = 0; run < 16; run++)
                for (int size = 1; size <= 10; size++)
                    symbols.Add((byte)(run << 4 | size));
            return symbols.ToArray();
        }

        private sealed class BitWriter
        {
            private readonly Stream _stream;
            private int _buffer;
            private int _count;

            internal BitWriter(Stream stream)
            {
                _stream = stream;
            }

            internal void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    _buffer = _buffer << 1 | (value >> i & 1);
                    if (++_count == 8)
                        Emit();
                }
            }

            /// <summary>The last byte is padded with ones.</summary>
            internal void Flush()
            {
                while (_count != 0)
                    Write(1, 1);
            }

            private void Emit()
            {
                _stream.WriteByte((byte)_buffer);
                if (_buffer == 0xFF)
                    _stream.WriteByte(0);
                _buffer = 0;
                _count = 0;
            }
        }
    }
}
