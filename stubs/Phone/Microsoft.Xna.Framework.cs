// Stand-in of the Windows Phone platform (not a phone): XNA's dispatcher and the microphone, which hears a steady 440 Hz tone.
using System;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        /// <summary>The microphone raises its events on its own timer here, so there is nothing to pump.</summary>
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum MicrophoneState { Started, Stopped }

    /// <summary>
    /// 16-bit mono PCM at 16 kHz. Once started, the samples recorded so far are the elapsed time's
    /// worth of a 440 Hz sine tone; BufferReady is raised every BufferDuration on a pool thread.
    /// </summary>
    public sealed class Microphone
    {
        private static readonly Microphone _default = new Microphone();

        private readonly object _lock = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private TimeSpan _bufferDuration = TimeSpan.FromSeconds(1);
        private Timer _timer;
        private long _bytesRead;

        private Microphone()
        {
            State = MicrophoneState.Stopped;
        }

        public static Microphone Default
        {
            get { return _default; }
        }

        public int SampleRate
        {
            get { return 16000; }
        }

        public MicrophoneState State { get; private set; }

        /// <summary>From 100 ms to 1 s, in steps of 10 ms.</summary>
        public TimeSpan BufferDuration
        {
            get { return _bufferDuration; }
            set
            {
                long ms = (long)value.TotalMilliseconds;
                if (ms < 100 || ms > 1000 || ms % 10 != 0)
                    throw new ArgumentOutOfRangeException("value", "BufferDuration must be 100 to 1000 ms, in steps of 10 ms.");
                _bufferDuration = value;
            }
        }

        public event EventHandler<EventArgs> BufferReady;

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.TotalMilliseconds * SampleRate / 1000) * 2;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (State == MicrophoneState.Started)
                    return;
                State = MicrophoneState.Started;
                _bytesRead = 0;
                _clock.Restart();
                _timer = new Timer(OnBuffer, null, _bufferDuration, _bufferDuration);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (State == MicrophoneState.Stopped)
                    return;
                State = MicrophoneState.Stopped;
                _clock.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>Fills the buffer with the samples recorded and not yet read (little-endian); returns their byte count.</summary>
        public int GetData(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            lock (_lock)
            {
                long recorded = GetSampleSizeInBytes(_clock.Elapsed);
                int count = (int)Math.Min(buffer.Length, Math.Max(0, recorded - _bytesRead)) & ~1;
                for (int i = 0; i < count; i += 2)
                {
                    long sample = (_bytesRead + i) / 2;
                    short value = (short)(8000 * Math.Sin(2 * Math.PI * 440 * sample / SampleRate));
                    buffer[i] = (byte)value;
                    buffer[i + 1] = (byte)(value >> 8);
                }
                _bytesRead += count;
                return count;
            }
        }

        private void OnBuffer(object state)
        {
            lock (_lock)
            {
                if (_timer == null)
                    return;
            }
            try
            {
                if (BufferReady != null)
                    BufferReady(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Microsoft.Phone.StandIn.DeviceThread.Report(ex);
            }
        }
    }
}
