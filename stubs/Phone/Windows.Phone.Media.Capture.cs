// Stand-in of the Windows Phone platform (not a phone): the camera gives generated preview frames and keeps its properties as values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Phone.Media.Capture
{
    public enum CameraSensorLocation { Back = 0, Front = 1 }

    public enum CameraFocusStatus { Locked = 1 }

    public enum VideoTorchMode { Off = 0, Auto = 1, On = 2 }

    public static class KnownCameraGeneralProperties
    {
        private static readonly Guid _specifiedCaptureOrientation = new Guid("4445263b-d826-4d69-975b-68214e70b6e3");

        public static Guid SpecifiedCaptureOrientation
        {
            get { return _specifiedCaptureOrientation; }
        }
    }

    public static class KnownCameraAudioVideoProperties
    {
        private static readonly Guid _videoTorchMode = new Guid("e90d6869-ea47-4158-8b51-02d11dcc4170");

        public static Guid VideoTorchMode
        {
            get { return _videoTorchMode; }
        }
    }

    public interface ICameraCaptureDevice
    {
    }

    /// <summary>
    /// A camera of the phone. While anyone listens, it raises PreviewFrameAvailable every 33 ms
    /// on a pool thread; the preview buffers then hold a generated frame (a grey diagonal
    /// gradient that moves with each frame; the front sensor's is shifted by half a turn).
    /// </summary>
    public sealed class AudioVideoCaptureDevice : ICameraCaptureDevice, IDisposable
    {
        private const int FrameInterval = 33;

        private static readonly CameraSensorLocation[] _sensors = { CameraSensorLocation.Back, CameraSensorLocation.Front };

        private readonly object _lock = new object();
        private readonly Dictionary<Guid, object> _properties = new Dictionary<Guid, object>();
        private TypedEventHandler<ICameraCaptureDevice, object> _previewFrameAvailable;
        private Timer _frameTimer;
        private int _raising;
        private int _frameNumber;
        private bool _disposed;

        private AudioVideoCaptureDevice(CameraSensorLocation sensorLocation, Size captureResolution)
        {
            SensorLocation = sensorLocation;
            PreviewResolution = captureResolution;
            _properties[KnownCameraAudioVideoProperties.VideoTorchMode] = (uint)VideoTorchMode.Off;
        }

        public static IReadOnlyList<CameraSensorLocation> AvailableSensorLocations
        {
            get { return _sensors; }
        }

        /// <summary>Completes at once, so a caller holding a lock resumes on its own thread.</summary>
        public static IAsyncOperation<AudioVideoCaptureDevice> OpenForVideoOnlyAsync(CameraSensorLocation sensorLocation, Size initialResolution)
        {
            return AsyncInfo.Run(token =>
            {
                if (!_sensors.Contains(sensorLocation))
                    return Task.FromException<AudioVideoCaptureDevice>(new ArgumentException("The phone has no such camera.", "sensorLocation"));
                return Task.FromResult(new AudioVideoCaptureDevice(sensorLocation, initialResolution));
            });
        }

        public static IReadOnlyList<object> GetSupportedPropertyValues(CameraSensorLocation sensor, Guid propertyId)
        {
            if (propertyId == KnownCameraAudioVideoProperties.VideoTorchMode)
            {
                if (sensor == CameraSensorLocation.Back)
                    return new object[] { (uint)VideoTorchMode.Off, (uint)VideoTorchMode.Auto, (uint)VideoTorchMode.On };
                return new object[] { (uint)VideoTorchMode.Off };
            }
            return new object[0];
        }

        public CameraSensorLocation SensorLocation { get; private set; }
        public Size PreviewResolution { get; private set; }
        /// <summary>
        /// In this stub the region is only stored and FocusAsync ignores it, whereas on a phone the
        /// focus is taken on the region set here.
        /// </summary>
        public Rect? FocusRegion { get; set; }

        public event TypedEventHandler<ICameraCaptureDevice, object> PreviewFrameAvailable
        {
            add
            {
                lock (_lock)
                {
                    _previewFrameAvailable += value;
                    StartOrStopFrames();
                }
            }
            remove
            {
                lock (_lock)
                {
                    _previewFrameAvailable -= value;
                    StartOrStopFrames();
                }
            }
        }

        public IAsyncAction SetPreviewResolutionAsync(Size value)
        {
            return AsyncInfo.Run(token =>
            {
                PreviewResolution = value;
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// In this stub focusing always reports Locked at once and nothing moves, whereas on a
        /// phone focusing can fail and report NotLocked, a status this stub's enum lacks.
        /// </summary>
        public IAsyncOperation<CameraFocusStatus> FocusAsync()
        {
            return AsyncInfo.FromResult(CameraFocusStatus.Locked);
        }

        public void GetPreviewBufferArgb(int[] pixels)
        {
            int width = (int)PreviewResolution.Width;
            int height = (int)PreviewResolution.Height;
            CheckLength(pixels, width * height);
            int shift = FrameShift();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // The cast to byte wraps the sum, so the gradient repeats every 256 steps:
                    // with x + y = 300 and shift 0 the pixel's luma is 44, where a phone's buffer
                    // holds the camera's picture.
                    int luma = (byte)(x + y + shift);
                    pixels[y * width + x] = unchecked((int)0xFF000000) | luma << 16 | luma << 8 | luma;
                }
            }
        }

        /// <summary>NV12: the Y plane, then the Cb and Cr samples interleaved at half resolution.</summary>
        public void GetPreviewBufferYCbCr(byte[] pixels)
        {
            int width = (int)PreviewResolution.Width;
            int height = (int)PreviewResolution.Height;
            int lumaSize = width * height;
            CheckLength(pixels, lumaSize * 3 / 2);
            int shift = FrameShift();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = (byte)(x + y + shift);
            }
            // Every Cb and Cr byte is 128, the neutral value, so these frames have no colour,
            // whereas a phone's camera fills this chroma half of the buffer from the picture.
            for (int i = lumaSize; i < lumaSize * 3 / 2; i++)
                pixels[i] = 128;
        }

        public object GetProperty(Guid propertyId)
        {
            lock (_lock)
            {
                object value;
                return _properties.TryGetValue(propertyId, out value) ? value : null;
            }
        }

        public void SetProperty(Guid propertyId, object value)
        {
            var supported = GetSupportedPropertyValues(SensorLocation, propertyId);
            if (supported.Count > 0 && !supported.Any(v => Convert.ToInt64(v) == Convert.ToInt64(value)))
                throw new ArgumentException("This camera does not support the value.", "value");
            lock (_lock)
                _properties[propertyId] = value;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                StartOrStopFrames();
            }
        }

        private static void CheckLength(Array pixels, int needed)
        {
            if (pixels == null)
                throw new ArgumentNullException("pixels");
            if (pixels.Length < needed)
                throw new ArgumentException("The buffer is smaller than a preview frame.", "pixels");
        }

        private int FrameShift()
        {
            return Volatile.Read(ref _frameNumber) * 4 + (SensorLocation == CameraSensorLocation.Front ? 128 : 0);
        }

        private void StartOrStopFrames()
        {
            bool wanted = _previewFrameAvailable != null && !_disposed;
            if (wanted && _frameTimer == null)
            {
                _frameTimer = new Timer(OnFrame, null, FrameInterval, FrameInterval);
            }
            else if (!wanted && _frameTimer != null)
            {
                _frameTimer.Dispose();
                _frameTimer = null;
            }
        }

        private void OnFrame(object state)
        {
            // A frame still being handled makes the next ones drop, as a busy camera thread does.
            if (Interlocked.Exchange(ref _raising, 1) == 1)
                return;
            try
            {
                TypedEventHandler<ICameraCaptureDevice, object> handler;
                lock (_lock)
                {
                    if (_frameTimer == null)
                        return;
                    handler = _previewFrameAvailable;
                    _frameNumber++;
                }
                if (handler != null)
                    handler(this, null);
            }
            catch (Exception ex)
            {
                Microsoft.Phone.StandIn.DeviceThread.Report(ex);
            }
            finally
            {
                Volatile.Write(ref _raising, 0);
            }
        }
    }
}

namespace Microsoft.Phone.StandIn
{
    /// <summary>An exception thrown by the app in a device's callback reaches the UI thread's unhandled-exception path.</summary>
    internal static class DeviceThread
    {
        internal static void Report(Exception ex)
        {
            var captured = ExceptionDispatchInfo.Capture(ex);
            global::System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => captured.Throw());
        }
    }
}
