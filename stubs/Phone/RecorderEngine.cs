// Stand-in of the product's native video encoder (not a codec): it writes what it is given into its output file.
using System;
using System.IO;

namespace RecorderEngine
{
    public enum ArcVideoFormat { VIDEO_FORMAT_NV12 }

    /// <summary>
    /// Init opens the output file; each Process*Frame call appends the bytes it gets; Uninit
    /// closes it. Results are 0 for success and negative error codes otherwise.
    /// </summary>
    public sealed class ArcRecorder
    {
        private const int ErrorNotInitialized = -1;
        private const int ErrorBadArgument = -2;
        private const int ErrorIO = -3;

        private readonly object _lock = new object();
        private FileStream _output;
        private int _frameSize;

        /// <summary>The path may use the phone's backslashes; the output's folder is created if missing.</summary>
        public int Init(int width, int height, ArcVideoFormat format, bool hasAudio, int audioSampleRate, string outputPath)
        {
            if (width <= 0 || height <= 0 || string.IsNullOrEmpty(outputPath) || (hasAudio && audioSampleRate <= 0))
                return ErrorBadArgument;
            lock (_lock)
            {
                Close();
                try
                {
                    string path = outputPath.Replace('\\', '/');
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    _output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                catch (IOException)
                {
                    return ErrorIO;
                }
                catch (UnauthorizedAccessException)
                {
                    return ErrorIO;
                }
                _frameSize = width * height * 3 / 2;
                return 0;
            }
        }

        public int ProcessAudioFrame(byte[] data)
        {
            return Append(data, false);
        }

        /// <summary>One NV12 frame of the size given to Init.</summary>
        public int ProcessVideoFrame(byte[] data)
        {
            return Append(data, true);
        }

        /// <summary>The timestamp (ms from the clip's start) is not written: the file holds the frames as given.</summary>
        public int ProcessVideoFrameWithTimestamp(byte[] data, int timestampMs)
        {
            return Append(data, true);
        }

        public int Uninit()
        {
            lock (_lock)
            {
                Close();
                return 0;
            }
        }

        private int Append(byte[] data, bool isVideoFrame)
        {
            lock (_lock)
            {
                if (_output == null)
                    return ErrorNotInitialized;
                if (data == null || (isVideoFrame && data.Length != _frameSize))
                    return ErrorBadArgument;
                try
                {
                    _output.Write(data, 0, data.Length);
                    return 0;
                }
                catch (IOException)
                {
                    return ErrorIO;
                }
            }
        }

        private void Close()
        {
            if (_output != null)
            {
                _output.Dispose();
                _output = null;
            }
        }
    }
}
