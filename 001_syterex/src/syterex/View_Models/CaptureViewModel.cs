/*
 * Drives a camera screen that records a short video in stop-and-go segments and then encodes it.
 * Preview frames from the shared capture device arrive in
 * audioVideoCaptureDevice_PreviewFrameAvailable, which starts and stops the microphone for each
 * segment and hands frames to AddBitmap. AddBitmap keeps each frame in memory or appends it to a
 * frames file, and audio builds up in the capture data. StopRecording(false) sets a flag, so the
 * next preview frame closes the segment and queues SaveBitmapsAndAudio, which rotates and encodes
 * everything on a BackgroundWorker. PrepareAVResources must run before capture and
 * ReleaseAVResources tears it down, and an optional tutorial state machine rides on the same frame
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Devices;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Audio;
using RecorderEngine;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using Windows.Foundation;
using syterex.Models;
using syterex.Utilities;
using Microsoft.Xna.Framework;
using jallevo;
using Windows.Phone.Media.Capture;
using System.Threading.Tasks;
using System.Windows.Shapes;

using jallevo.View_Models;

using jallevo.Resources;
using Windows.Storage;


namespace syterex.View_Models
{
    /// <summary>
    /// Bound properties are set through the page's dispatcher, while frame handling and encoding
    /// run in device callbacks and the background worker. Fields such as _captureData and
    /// _performingEncode are read and written from both sides.
    /// </summary>
    public class CaptureViewModel : ViewModelBase
    {
        /// <summary>
        /// Marks where the next stored frame falls within a segment. First re-bases timestamps in
        /// RelativeTimestamp, and Last closes the segment and is turned back into First once its
        /// frame is stamped.
        /// </summary>
        private enum FrameType
        {
            First, Last, Middle
        }
        /// <summary>
        /// Declaration order is the tutorial's sequence. AdvanceState steps forward with ++, so
        /// inserting or reordering members changes the flow.
        /// </summary>
        private enum TutorialState
        {
            NotRunning,
            FirstCapture,
            FirstCaptureRunning,
            FirstCaptureDone,
            SecondCapture,
            SecondCaptureRunning,
            SecondCaptureDone,
            ThirdCapture,
            ThirdCaptureRunning,
            ThirdCaptureDone,
            Encoding,
            FinalMessage
        }
        private TutorialState _tutorialState = TutorialState.NotRunning;
        /// <summary>
        /// Total captured length in milliseconds at which the current tutorial segment stops. It is
        /// set 2000 beyond _totalExpectedLength when a tutorial segment begins.
        /// </summary>
        private int _tutorialCaptureTarget;

        /// <summary>
        /// Local file that holds raw preview frames when _useDiskForVideo is set. It is appended to
        /// across segments and read back in frame order by RotateAndEncodeFromDisk.
        /// </summary>
        public const string VIDEO_FRAMES_FILENAME = "frames.bin";
        /// <summary>
        /// Size of the thumbnail and ghost bitmaps. SetFocusArea also clamps the focus rectangle
        /// inside these bounds.
        /// </summary>
        public static int MAX_BITMAP_WIDTH = 640;
        public static int MAX_BITMAP_HEIGHT = 480;

        /// <summary>
        /// Limits measured on the relative frame clock. UpdateProgress sets ReachedMaxFrames from
        /// 6000 ms, and outside the tutorial it clears NeedMoreFrames from 2000 ms.
        /// </summary>
        private static int MAX_CAPTURE_LENGTH_MS = 6000;
        private static int MIN_CAPTURE_LENGTH_MS = 2000;

        /// <summary>
        /// Side lengths of the focus rectangle that SetFocusArea centres on a tap.
        /// </summary>
        private static int DEFAULT_FOCUS_WIDTH = 40;
        private static int DEFAULT_FOCUS_HEIGHT = 40;

        /// <summary>
        /// Draft the just-encoded video came from. encodeWorker_DoWork records it before clearing
        /// _captureData, so RemoveAssociatedDraft can still delete that draft.
        /// </summary>
        private int _draftIndexForCompletedVine = DraftsManager.NO_DRAFT_SELECTED;

        /// <summary>
        /// Runs encodeWorker_DoWork; SaveBitmapsAndAudio starts it with a copy of the frame list.
        /// </summary>
        private readonly BackgroundWorker _encodeWorker = new BackgroundWorker();

        private CapturePage _page;
        private VineCaptureData _captureData;
        private Dispatcher _dispatcher;

        private Microphone _microphone;

        /// <summary>
        /// Native encoder for the output file, initialised in PrepareAVResources for each new
        /// capture. ReleaseAVResources sets the field to null before finishing the encoder, and the
        /// encode loops and OnEncodingCompleted check for that null.
        /// </summary>
        private ArcRecorder _arcEncoder;
        /// <summary>
        /// Relative timestamps in milliseconds that bound the current segment. The start takes the
        /// previous stop when the microphone starts, and the stop becomes the closing frame's
        /// timestamp.
        /// </summary>
        private int _segmentStartTime;
        private int _segmentStopTime;
        /// <summary>
        /// Sum of all closed segment lengths in milliseconds. Audio is padded and capped against
        /// this value so the sound and video lengths stay matched.
        /// </summary>
        private int _totalExpectedLength;
        /// <summary>
        /// Reused buffer for every microphone read, sized for one buffer duration.
        /// </summary>
        private byte[] _audioBuffer;

        /// <summary>
        /// Pumps FrameworkDispatcher.Update every 50 ms while the microphone is in use.
        /// </summary>
        private DispatcherTimer _dispatchTimer;
        
        /// <summary>
        /// Tick count that maps to relative time zero. RelativeTimestamp subtracts it from each
        /// frame's tick count.
        /// </summary>
        private int _videoSyncTimestamp;

        /// <summary>
        /// Set in the constructor when the app's memory limit is at most 200 MB. In that mode
        /// frames pass through one shared buffer into the frames file instead of each getting its
        /// own array.
        /// </summary>
        private bool _useDiskForVideo;
        
        // Frame buffer and stream used when saving frames to disk
        private byte[] _videoFrame;
        private Stream _videoStream;

        // Position of the next frame, used to keep track of initial timestamp
        private FrameType _nextFrame = FrameType.First;

        // Set once a frame of the current segment is captured
        private bool _capturedAFrame = false;

        // Start encoding when capture has been
        // stopped and the last preview frame
        // has been handled.
        private bool _startEncodingWhenReady = false;

        /// <summary>
        /// Milliseconds of audio stored so far, estimated in SaveAudioBuffer from the bytes read.
        /// </summary>
        private int _totalAudioLength = 0;

        /// <summary>
        /// Media element that plays the encoded video once OnEncodingCompleted sets its source.
        /// </summary>
        private MediaElement _videoPreview;

        // Notify ui
        private bool _needMoreFrames = true;
        private string _tutorialMessage;
        private VerticalAlignment _tutorialMessagePlacement = VerticalAlignment.Center;
        private bool _isRecordingMode = false;
        private VideoBrush _videoPreviewBrush;
        private int _progress;
        private bool _isCaptureState = true;
        private bool _unsavedWork = false;
        private bool _frontFacingCameraSupported = Camera.IsCameraTypeSupported(CameraType.FrontFacing);
        private bool _isGridDisplayed = false;
        /// <summary>
        /// Derived from InTargetMode and IsFrontCamera by UpdateManualFocusModeState, with target
        /// mode taking precedence.
        /// </summary>
        private int _manualFocusModeState;
        // Manual focus mode state values
        // 0 - auto focus
        // 1 - target
        // 2 - front camera
        private bool _inTargetMode = false;
        private bool _isFrontCamera = false;
        private bool _frontCameraIsAvailable = false;
        private bool _ghostButtonPressed = false;
        private bool _reachedMaxFrames = false;
        
        private Visibility _viewfinderPanelVisibility = Visibility.Visible;
        private double _captureProgressPercent;
        private BitmapImage _ghostImage;
        private MediaStreamSource _previewStreamSource;
        private bool _performingEncode;
        private Uri _previewSourceUri;
        private int _flashState;
        private bool _phoneHasFlash;
        /// <summary>
        /// Set while InitializeVideoRecorder runs, so ToggleCameraBetweenFrontAndBack ignores taps
        /// that would start a second switch at the same time.
        /// </summary>
        private bool _isInitializingVideoRecorder = false;
        private bool _supportsFlash = true;
        /// <summary>
        /// Collects frame gaps above 33 ms as space-separated numbers while encoding runs.
        /// </summary>
        private string _frameTimingMessage = "";

        public string TutorialMessage
        {
            get { return _tutorialMessage; }
            set
            {
                _tutorialMessage = value;
                RaisePropertyChanged("TutorialMessage");
            }
        }

        public bool IsTutorialRunning
        {
            get { return _tutorialState != TutorialState.NotRunning; }
        }

        public VerticalAlignment TutorialMessagePlacement
        {
            get { return _tutorialMessagePlacement; }
            set
            {
                // Notifies only on a real change.
                if (_tutorialMessagePlacement != value)
                {
                    _tutorialMessagePlacement = value;
                    RaisePropertyChanged("TutorialMessagePlacement");
                }
            }
        }

        public bool IsRecordingMode
        {
            get { return _isRecordingMode; }
            set
            {
                _isRecordingMode = value;
                RaisePropertyChanged("IsRecordingMode");
            }
        }

        public VideoBrush VideoPreviewBrush
        {
            get { return _videoPreviewBrush; }
            set
            {
                _videoPreviewBrush = value;
                RaisePropertyChanged("VideoPreviewBrush");
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public bool UnsavedWork
        {
            get { return _unsavedWork; }
            set
            {
                if (value != _unsavedWork)
                {
                    _unsavedWork = value;
                    RaisePropertyChanged("UnsavedWork");
                }
            }
        }

        public bool IsGridDisplayed
        {
            get { return _isGridDisplayed; }
            set
            {
                _isGridDisplayed = value;
                RaisePropertyChanged("IsGridDisplayed");
            }
        }

        public int ManualFocusModeState
        {
            get { return _manualFocusModeState; }
            set
            {
                if (value != _manualFocusModeState)
                {
                    _manualFocusModeState = value;
                    RaisePropertyChanged("ManualFocusModeState");
                }
            }
        }

        /// <summary>
        /// Folds the two flags into one value. Target mode gives 1 even on the front camera;
        /// otherwise the front camera gives 2 and the back camera 0.
        /// </summary>
        private void UpdateManualFocusModeState()
        {
            if (InTargetMode)
            {
                ManualFocusModeState = 1;
                return;
            }
            ManualFocusModeState = IsFrontCamera ? 2 : 0;
        }

        public bool InTargetMode
        {
            get { return _inTargetMode; }
            set
            {
                if (_inTargetMode != value)
                {
                    _inTargetMode = value;
                    RaisePropertyChanged("InTargetMode");
                }
                // Runs even when the value is unchanged, so every assignment re-derives
                // ManualFocusModeState.
                UpdateManualFocusModeState();
            }
        }

        public bool IsFrontCamera
        {
            get { return _isFrontCamera; }
            set
            {
                if (value != _isFrontCamera)
                {
                    _isFrontCamera = value;
                    RaisePropertyChanged("IsFrontCamera");
                    // Any camera switch leaves target mode, which also recomputes
                    // ManualFocusModeState.
                    InTargetMode = false;
                }
            }
        }

        public bool FrontCameraIsAvailable
        {
            get { return _frontCameraIsAvailable; }
            set
            {
                _frontCameraIsAvailable = value;
                RaisePropertyChanged("FrontCameraIsAvailable");
            }
        }

        public bool IsGhostButtonPressed
        {
            get { return _ghostButtonPressed; }
            set
            {
                _ghostButtonPressed = value;
                RaisePropertyChanged("IsGhostButtonPressed");
            }
        }

        public bool NeedMoreFrames
        {
            get { return _needMoreFrames; }
            set
            {
                if (_needMoreFrames != value)
                {
                    _needMoreFrames = value;
                    RaisePropertyChanged("NeedMoreFrames");
                }
            }
        }

        public bool ReachedMaxFrames
        {
            get { return _reachedMaxFrames; }
            set
            {
                if (_reachedMaxFrames != value)
                {
                    _reachedMaxFrames = value;
                    RaisePropertyChanged("ReachedMaxFrames");
                }
            }
        }

        public Visibility ViewfinderPanelVisibility
        {
            get { return _viewfinderPanelVisibility; }
            set
            {
                _viewfinderPanelVisibility = value;
                RaisePropertyChanged("ViewfinderPanelVisibility");
                // PreviewPanelVisibility is derived from this value, so its binding must be
                // refreshed too.
                RaisePropertyChanged("PreviewPanelVisibility");
            }
        }

        public Visibility PreviewPanelVisibility
        {
            get
            {
                // Acts as the inverse of the viewfinder: the preview is visible whenever the
                // viewfinder is not Visible.
                if (_viewfinderPanelVisibility != Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public bool IsCaptureState
        {
            get { return _isCaptureState; }
            set
            {
                _isCaptureState = value;
                RaisePropertyChanged("IsCaptureState");
                // ReadyToSubmit depends on this value.
                RaisePropertyChanged("ReadyToSubmit");
            }
        }

        public double CaptureProgressPercent
        {
            get { return _captureProgressPercent; }
            set
            {
                _captureProgressPercent = value;
                RaisePropertyChanged("CaptureProgressPercent");
            }
        }

        public bool ReadyToSubmit
        {
            // True only once capture has ended and no encode is running.
            get { return !IsCaptureState && !PerformingEncode; }
        }

        public BitmapImage GhostImage
        {
            get { return _ghostImage; }
            set
            {
                _ghostImage = value;
                RaisePropertyChanged("GhostImage");
            }
        }

        public bool FrontFacingCameraSupported
        {
            // Queries the camera API on every read.
            get { return Camera.IsCameraTypeSupported(CameraType.FrontFacing); }
        }

        public MediaStreamSource PreviewStreamSource
        {
            get { return _previewStreamSource; }
            set
            {
                _previewStreamSource = value;
                RaisePropertyChanged("PreviewStreamSource");
            }
        }

        public bool PerformingEncode
        {
            get { return _performingEncode; }
            set
            {
                _performingEncode = value;
                RaisePropertyChanged("PerformingEncode");
                // ReadyToSubmit depends on this value as well.
                RaisePropertyChanged("ReadyToSubmit");
            }
        }

        public Uri PreviewSourceUri
        {
            get { return _previewSourceUri; }
            private set
            {
                _previewSourceUri = value;
                RaisePropertyChanged("PreviewSourceUri");
            }
        }

        public int FlashState
        {
            get { return _flashState; }
            set
            {
                _flashState = value;
                RaisePropertyChanged("FlashState");
            }
        }

        public bool SupportsFlash
        {
            get { return _supportsFlash; }
            set
            {
                _supportsFlash = value;
                // A supported flash resets FlashState to 0 and an unsupported one forces 2, so
                // this setter overrides any torch state.
                FlashState = value ? 0 : 2;
                RaisePropertyChanged("SupportsFlash");
            }
        }

        public bool PhoneHasFlash
        {
            get { return _phoneHasFlash; }
            // Raises no change notification.
            set { _phoneHasFlash = value; }
        }

        public RelayCommand StartRecordingCommand { get; private set; }

        public RelayCommand StopRecordingCommand { get; private set; }

        /// <summary>
        /// Set when DismissPage navigates back, which makes ReleaseAVResources cancel the upload
        /// job; PrepareAVResources clears it.
        /// </summary>
        public bool VideoCancelled { get; set; }

        public CaptureViewModel(CapturePage page, MediaElement videoPreview)
        {
            // For example, a 180 MB limit selects disk mode and a 300 MB limit keeps frames in
            // memory.
            _useDiskForVideo = DeviceStatus.ApplicationMemoryUsageLimit <= 200L * 1024 * 1024;
            _page = page;
            _dispatcher = _page.Dispatcher;
            _videoPreview = videoPreview;
            _encodeWorker.DoWork += encodeWorker_DoWork;
            InitializeCommands();
            // Checking torch support for the back camera also sets SupportsFlash and FlashState.
            PhoneHasFlash = UpdateSupportsFlash(CameraSensorLocation.Back);
        }

        public void DismissPage()
        {
            // With the capture data dropped, the next PrepareAVResources starts a new capture.
            _captureData = null;
            if (_page.NavigationService.CanGoBack)
            {
                _page.NavigationService.GoBack();
                PreviewSourceUri = null;
                _videoPreview.Stop();
                _videoPreview.Source = null;
                // Marks the job for cancellation in ReleaseAVResources.
                VideoCancelled = true;
                return;
            }
            // With no page to go back to, the app exits instead.
            Application.Current.Terminate();
        }

        /// <summary>
        /// Only a null _captureData counts as a new capture. When data survives, such as after a
        /// suspend release, the camera and microphone are reattached, but the encoder, lengths and
        /// frames file are left untouched.
        /// </summary>
        public async Task PrepareAVResources(bool willRestoreDraft)
        {
            bool newCapture = _captureData == null;
            if (newCapture)
            {
                _captureData = new VineCaptureData();
            }
            VideoCancelled = false;

            await InitializeVideoRecorder(CameraSensorLocation.Back);
            // Passing !newCapture keeps the existing audio buffer when resuming.
            InitializeAudioRecorder(!newCapture);

            if (newCapture)
            {
                _videoSyncTimestamp = 0;
                // When a draft is about to be restored, RestoreDraft opens the frames file itself
                // in append mode, so it must not be truncated here.
                if (_useDiskForVideo && !willRestoreDraft)
                {
                    await OpenVideoStream(CreationCollisionOption.ReplaceExisting);
                }
                _totalExpectedLength = 0;
                _totalAudioLength = 0;

                // A reused encoder is finished before Init starts a new output.
                if (_arcEncoder == null)
                {
                    _arcEncoder = new ArcRecorder();
                }
                else
                {
                    _arcEncoder.Uninit();
                }

                VideoDataManager.Instance.PrepareNewUploadJob();

                // 16000 is used only when there is no microphone; otherwise the encoder gets the
                // rate the audio is actually recorded at.
                int sampleRate = 16000;
                if (_microphone != null)
                {
                    sampleRate = _microphone.SampleRate;
                }
                // The output goes to the current upload job's video file in the local folder, so
                // PrepareNewUploadJob must run first.
                _arcEncoder.Init(480, 480, ArcVideoFormat.VIDEO_FORMAT_NV12, true, sampleRate,
                    ApplicationData.Current.LocalFolder.Path + "\\" + VideoDataManager.Instance.CurrentJob.VideoFilename);
            }
        }

        /// <summary>
        /// With suspend true, only the camera, microphone and timer are released. The capture data,
        /// frames file and encoder stay for a later PrepareAVResources.
        /// </summary>
        public void ReleaseAVResources(bool suspend)
        {
            // Cancels any running segment first; microphone data not yet read is dropped.
            StopRecording(true);

            if (App.XLAudioVideoCaptureDevice != null)
            {
                // Unhooks the handler before the device is released, so no further frames reach
                // this view model.
                App.XLAudioVideoCaptureDevice.PreviewFrameAvailable -= audioVideoCaptureDevice_PreviewFrameAvailable;
            }
            App.ReleaseAudioVideoCaptureDevice();

            if (_microphone != null)
            {
                _microphone.BufferReady -= microphone_BufferReady;
                _microphone = null;
                _dispatchTimer.Stop();
                _dispatchTimer = null;
            }

            if (!suspend)
            {
                if (_videoStream != null)
                {
                    _videoStream.Dispose();
                    _videoStream = null;
                }

                ArcRecorder encoder = _arcEncoder;
                if (encoder != null)
                {
                    // The field is cleared before waiting. OnEncodingCompleted then finds no
                    // encoder and skips preview and upload.
                    _arcEncoder = null;
                    // Blocks the calling thread in 200 ms steps until encodeWorker_DoWork clears
                    // the flag, so Uninit does not run under an encode that is still going.
                    while (PerformingEncode)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    encoder.Uninit();
                    // The job is dropped only when the page was dismissed; a normal release keeps
                    // it.
                    if (VideoCancelled)
                    {
                        VideoDataManager.Instance.CancelCurrentJob();
                    }
                }
            }
        }

        /// <summary>
        /// ReplaceExisting starts an empty frames file for a new capture. OpenIfExists, used after
        /// restoring a draft, seeks to the end so new frames follow the restored ones. The method
        /// also allocates _videoFrame, the single buffer AddBitmap fills and
        /// RotateAndEncodeFromDisk reads into, so disk mode needs this call before either of them
        /// runs.
        /// </summary>
        private async Task OpenVideoStream(CreationCollisionOption creationOption)
        {
            StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(VIDEO_FRAMES_FILENAME, creationOption);
            _videoStream = await file.OpenStreamForWriteAsync();
            if (creationOption == CreationCollisionOption.OpenIfExists)
            {
                _videoStream.Position = _videoStream.Length;
            }
            _videoFrame = new byte[460800];
        }

        private async Task InitializeVideoRecorder(CameraSensorLocation cameraSensorLocation)
        {
            _isInitializingVideoRecorder = true;
            try
            {
                // Checked before fetching the device. An already allocated device keeps its
                // PreviewFrameAvailable handler, so adding the handler again would deliver each
                // frame twice.
                bool alreadyAllocated = App.CameraLocationAllocated(cameraSensorLocation);
                AudioVideoCaptureDevice device = await App.GetAudioVideoCaptureDevice(cameraSensorLocation);
                if (device != null)
                {
                    if (!alreadyAllocated)
                    {
                        device.PreviewFrameAvailable += audioVideoCaptureDevice_PreviewFrameAvailable;
                    }

                    VideoPreviewBrush = new VideoBrush();
                    VideoPreviewBrush.SetSource(device);

                    // The back sensor is turned 90 degrees and the front sensor -90. The same
                    // angle goes to the device's capture orientation and to the brush, which
                    // rotates about its centre.
                    int rotation = cameraSensorLocation == CameraSensorLocation.Back ? 90 : -90;
                    device.SetProperty(KnownCameraGeneralProperties.SpecifiedCaptureOrientation, rotation);
                    VideoPreviewBrush.RelativeTransform = new CompositeTransform
                    {
                        CenterX = 0.5,
                        CenterY = 0.5,
                        Rotation = rotation
                    };
                    VideoPreviewBrush.Stretch = Stretch.UniformToFill;
                }

                // The first frame recorded after a (re)initialisation starts a new timestamp base
                // in RelativeTimestamp.
                _nextFrame = FrameType.First;
                // Setting this also leaves target mode.
                IsFrontCamera = cameraSensorLocation == CameraSensorLocation.Front;
                UpdateSupportsFlash(cameraSensorLocation);
            }
            finally
            {
                // Cleared even if getting the device throws, so camera switching is not locked
                // out.
                _isInitializingVideoRecorder = false;
            }
        }

        public void InitializeCommands()
        {
            // The commands only flip IsRecordingMode. The next preview frame sees the change and
            // opens or closes a segment.
            StartRecordingCommand = new RelayCommand(() =>
            {
                IsRecordingMode = true;
                UnsavedWork = true;
            });
            StopRecordingCommand = new RelayCommand(() =>
            {
                IsRecordingMode = false;
            });
        }

        public void InitializeAudioRecorder(bool resume)
        {
            // XNA's Microphone raises BufferReady only while FrameworkDispatcher.Update is pumped,
            // so this timer drives it every 50 ms and ignores any exception from the pump.
            _dispatchTimer = new DispatcherTimer();
            _dispatchTimer.Interval = TimeSpan.FromMilliseconds(50);
            _dispatchTimer.Tick += (s, e) =>
            {
                try
                {
                    FrameworkDispatcher.Update();
                }
                catch
                {
                }
            };
            _dispatchTimer.Start();

            _microphone = Microphone.Default;
            _microphone.BufferReady += microphone_BufferReady;
            // The buffer duration comes from Settings when audio is kept in a memory stream;
            // otherwise it is fixed at 100 ms.
            if (Settings.UseMemoryStreamForAudio)
            {
                _microphone.BufferDuration = TimeSpan.FromMilliseconds(Settings.MicrophoneBufferDuration);
            }
            else
            {
                _microphone.BufferDuration = TimeSpan.FromMilliseconds(100);
            }

            // A resumed capture keeps its old buffer; a new capture sizes one to hold a full
            // buffer duration at the microphone's rate.
            if (!resume)
            {
                _audioBuffer = new byte[_microphone.GetSampleSizeInBytes(_microphone.BufferDuration)];
            }
        }

        /// <summary>
        /// Called for each camera preview frame. While recording, it opens a segment if the
        /// microphone is stopped, stores the frame and checks the tutorial. The first frame after
        /// recording stops closes the segment: it stores a final frame, extends
        /// _totalExpectedLength, pads the audio and stops the microphone. A pending encode request
        /// is queued only after that, so encoding always sees a closed segment.
        /// </summary>
        protected void audioVideoCaptureDevice_PreviewFrameAvailable(ICameraCaptureDevice device, object sender)
        {
            // A null microphone means resources are released or not yet prepared.
            if (_microphone == null)
            {
                return;
            }

            if (IsRecordingMode)
            {
                _capturedAFrame = true;
                if (_microphone.State == MicrophoneState.Stopped)
                {
                    // A new segment starts where the last one ended on the relative clock; for
                    // example, a stop at 2500 ms makes the start 2500.
                    _segmentStartTime = _segmentStopTime;
                    _microphone.Start();
                }
                AddBitmap();
                DetermineWhetherToAdvanceTutorial();
                return;
            }

            if (_microphone.State == MicrophoneState.Started)
            {
                if (_capturedAFrame)
                {
                    // Marks this frame as the segment's last, so AddBitmap stores it even though
                    // recording is off and also snapshots it for the ghost image.
                    _nextFrame = FrameType.Last;
                    AddBitmap();
                    _segmentStopTime = _captureData.LastTimestamp;
                    // For example, a start of 2500 and a last timestamp of 4100 add 1600 ms.
                    _totalExpectedLength += _segmentStopTime - _segmentStartTime;
                    _dispatcher.BeginInvoke(() =>
                    {
                        if (IsGhostButtonPressed)
                        {
                            GhostImage = GetGhostImage();
                        }
                    });
                }
                // Reads the remaining audio but caps it at the shortfall, so audio does not run
                // past the video. For example, 4100 ms expected against 4000 ms of audio allows
                // 100 ms more.
                if (_totalExpectedLength > _totalAudioLength)
                {
                    SaveAudioBuffer(_totalExpectedLength - _totalAudioLength);
                }
                _microphone.Stop();
            }
            // A segment stopped before any frame arrived adds no length.
            _capturedAFrame = false;

            // Encoding is requested only here, after the segment above has been closed.
            if (_startEncodingWhenReady)
            {
                _startEncodingWhenReady = false;
                _dispatcher.BeginInvoke(() =>
                {
                    SaveBitmapsAndAudio();
                });
            }
        }

        /// <summary>
        /// An async void method, so failures are caught here; any exception while switching
        /// dismisses the page.
        /// </summary>
        public async void ToggleCameraBetweenFrontAndBack()
        {
            if (_isInitializingVideoRecorder)
            {
                return;
            }

            try
            {
                // Switches to the front camera only when the back camera currently holds the
                // device and the phone has a front camera; in every other case it opens the back
                // camera.
                if (App.CameraLocationAllocated(CameraSensorLocation.Back) && Camera.IsCameraTypeSupported(CameraType.FrontFacing))
                {
                    await InitializeVideoRecorder(CameraSensorLocation.Front);
                    ManualFocusModeState = 0;
                    InTargetMode = false;
                }
                else
                {
                    await InitializeVideoRecorder(CameraSensorLocation.Back);
                }
            }
            catch (Exception)
            {
                DismissPage();
            }
        }

        protected void microphone_BufferReady(object sender, EventArgs e)
        {
            // A cap of 0 reads the whole buffer.
            SaveAudioBuffer(0);
        }

        /// <summary>
        /// Reads whatever the microphone holds into _audioBuffer. A positive maxTime caps the bytes
        /// at 32 per millisecond, so maxTime 100 allows at most 3200 bytes. The time added is the
        /// filled fraction of the buffer times Settings.MicrophoneBufferDuration, truncated: half a
        /// buffer at 100 adds 50 ms. Reads made while there is no capture data are dropped.
        /// </summary>
        private void SaveAudioBuffer(int maxTime)
        {
            if (_microphone == null)
            {
                return;
            }

            int bytesRead = _microphone.GetData(_audioBuffer);
            if (maxTime > 0)
            {
                int maxBytes = 32 * maxTime;
                bytesRead = Math.Min(maxBytes, bytesRead);
            }

            if (_captureData != null && bytesRead > 0)
            {
                _totalAudioLength += (int)((double)bytesRead / _audioBuffer.Length * Settings.MicrophoneBufferDuration);
                _captureData.AddAudio(_audioBuffer, bytesRead);
            }
        }

        /// <summary>
        /// Stores one preview frame while recording, or the closing frame when _nextFrame is Last,
        /// as long as the maximum length is not reached. It also queues a thumbnail on a capture's
        /// first frame and a ghost snapshot on a closing frame. Both are read from the device when
        /// the dispatcher runs them, so they show the preview at that later moment. If the maximum
        /// is reached during recording, it stops recording instead.
        /// </summary>
        private void AddBitmap()
        {
            if (App.XLAudioVideoCaptureDevice == null)
            {
                return;
            }

            if (!ReachedMaxFrames && (IsRecordingMode || _nextFrame == FrameType.Last))
            {
                // Only a capture with no frames yet gets a thumbnail.
                if (!_captureData.HasFrames)
                {
                    _dispatcher.BeginInvoke(() =>
                    {
                        WriteableBitmap thumbnail = new WriteableBitmap(MAX_BITMAP_WIDTH, MAX_BITMAP_HEIGHT);
                        App.XLAudioVideoCaptureDevice.GetPreviewBufferArgb(thumbnail.Pixels);
                        _captureData.ThumbnailImage = new VideoFrame
                        {
                            _bitmap = thumbnail,
                            _cameraSensorLocation = App.XLAudioVideoCaptureDevice.SensorLocation
                        };
                    });
                }

                if (_nextFrame == FrameType.Last)
                {
                    _dispatcher.BeginInvoke(() =>
                    {
                        WriteableBitmap lastBitmap = new WriteableBitmap(MAX_BITMAP_WIDTH, MAX_BITMAP_HEIGHT);
                        App.XLAudioVideoCaptureDevice.GetPreviewBufferArgb(lastBitmap.Pixels);
                        _captureData.LastCapturedBitmap = new VideoFrame
                        {
                            _bitmap = lastBitmap,
                            _cameraSensorLocation = App.XLAudioVideoCaptureDevice.SensorLocation
                        };
                    });
                }

                VideoFrame frame = new VideoFrame();
                frame._cameraSensorLocation = App.XLAudioVideoCaptureDevice.SensorLocation;
                int timestamp;
                if (_useDiskForVideo)
                {
                    timestamp = Environment.TickCount;
                    App.XLAudioVideoCaptureDevice.GetPreviewBufferYCbCr(_videoFrame);
                    // Every frame reuses the same buffer and the file is read back in frame order,
                    // so the file order must match the order in _captureData.Frames. The write
                    // ends before the next frame refills the buffer.
                    _videoStream.Write(_videoFrame, 0, _videoFrame.Length);
                }
                else
                {
                    byte[] raw = new byte[460800];
                    timestamp = Environment.TickCount;
                    App.XLAudioVideoCaptureDevice.GetPreviewBufferYCbCr(raw);
                    frame._raw = raw;
                }
                // RelativeTimestamp must run before AddFrame, because on a First frame it reads
                // HasFrames and LastTimestamp from the earlier segments.
                frame._timestamp = RelativeTimestamp(timestamp);
                _captureData.AddFrame(frame);
                // Progress properties are bound, so they are set on the dispatcher.
                _dispatcher.BeginInvoke(() =>
                {
                    UpdateProgress(frame._timestamp);
                });
                return;
            }

            if (IsRecordingMode)
            {
                // In the tutorial, a running segment moves on to its Done state, ThirdCaptureDone
                // is left as it is, and recording stops through the command rather than by
                // starting an encode.
                if (_tutorialState != TutorialState.NotRunning)
                {
                    if (_tutorialState != TutorialState.ThirdCaptureDone)
                    {
                        AdvanceState();
                    }
                    _dispatcher.BeginInvoke(() =>
                    {
                        StopRecordingCommand.Execute(null);
                    });
                    return;
                }
                _dispatcher.BeginInvoke(() =>
                {
                    // Outside the tutorial, hitting the maximum length requests encoding.
                    StopRecording(false);
                });
            }
        }

        /// <summary>
        /// Progress uses a 0 to 480 scale of the maximum, so 3000 ms gives 240 and 6000 ms gives
        /// 480. During the tutorial NeedMoreFrames stays true.
        /// </summary>
        private void UpdateProgress(int lastTimestamp)
        {
            Progress = lastTimestamp * 480 / MAX_CAPTURE_LENGTH_MS;
            if (_tutorialState == TutorialState.NotRunning)
            {
                NeedMoreFrames = lastTimestamp < MIN_CAPTURE_LENGTH_MS;
            }
            else
            {
                NeedMoreFrames = true;
            }
            ReachedMaxFrames = lastTimestamp >= MAX_CAPTURE_LENGTH_MS;
        }

        /// <summary>
        /// Turns a tick count into capture time. On a First frame it sets the base so that, for an
        /// existing capture, time carries on from the earlier segments: under
        /// TimestampBasedOnPreviousVideo the frame lands 33 ms after the last frame, otherwise it
        /// lands at the audio length so far. For example, ticks 50000 with a last timestamp of 2000
        /// give a base of 47967 and a frame time of 2033. A Last frame keeps the base and resets to
        /// First for the next segment.
        /// </summary>
        private int RelativeTimestamp(int absTimestamp)
        {
            if (_nextFrame == FrameType.First)
            {
                _videoSyncTimestamp = absTimestamp;
                if (_captureData.HasFrames)
                {
                    if (Settings.Sync == AVSyncTimestamp.TimestampBasedOnPreviousVideo)
                    {
                        _videoSyncTimestamp -= _captureData.LastTimestamp + 33;
                    }
                    else
                    {
                        _videoSyncTimestamp -= _totalAudioLength;
                    }
                }
                _nextFrame = FrameType.Middle;
            }
            else if (_nextFrame == FrameType.Last)
            {
                _nextFrame = FrameType.First;
            }
            return absTimestamp - _videoSyncTimestamp;
        }

        /// <summary>
        /// With cancel, recording ends and a running microphone stops at once without its pending
        /// audio being read. Without cancel, recording ends and _startEncodingWhenReady makes the
        /// next preview frame close the segment and queue SaveBitmapsAndAudio. A lit torch is
        /// turned off either way, and exceptions are swallowed.
        /// </summary>
        public void StopRecording(bool cancel)
        {
            if (_flashState == CameraFlash.Torch)
            {
                ToggleFlash();
            }

            try
            {
                if (cancel)
                {
                    IsRecordingMode = false;
                    if (_microphone != null && _microphone.State == MicrophoneState.Started)
                    {
                        _microphone.Stop();
                    }
                }
                else
                {
                    _startEncodingWhenReady = true;
                    IsRecordingMode = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The image is loaded or cleared before the flag flips, and the method returns the new
        /// state.
        /// </summary>
        public bool ToggleGhostButton()
        {
            if (IsGhostButtonPressed)
            {
                GhostImage = null;
            }
            else
            {
                GhostImage = GetGhostImage();
            }
            IsGhostButtonPressed = !IsGhostButtonPressed;
            return IsGhostButtonPressed;
        }

        public BitmapImage GetGhostImage()
        {
            // There is no ghost image until a segment has closed and its snapshot has been taken.
            if (_captureData.LastCapturedBitmap == null || _captureData.LastCapturedBitmap._bitmap == null)
            {
                return null;
            }
            return ImageUtilities.ConvertToBitmap(_captureData.LastCapturedBitmap);
        }

        /// <summary>
        /// A second request while an encode is running only marks unsaved work.
        /// </summary>
        private void SaveBitmapsAndAudio()
        {
            UnsavedWork = true;
            if (PerformingEncode)
            {
                return;
            }

            VideoDataManager.Instance.ThumbnailImage = _captureData.ThumbnailImage;
            // Takes a copy, so frames stored later do not change the list being encoded.
            List<VideoFrame> frames = new List<VideoFrame>(_captureData.Frames);
            StartingEncoding();

            // Closing the frames file completes it before the worker reads it back.
            if (_videoStream != null)
            {
                _videoStream.Close();
                _videoStream = null;
            }

            _encodeWorker.RunWorkerAsync(frames);
        }

        /// <summary>
        /// Reads frames back from the frames file in list order, one buffer-sized block per frame,
        /// so the file's blocks must match frameList one to one, and frameList must not be empty.
        /// Each block is rotated clockwise for the back sensor and counter-clockwise otherwise,
        /// then encoded. The first failure returns false without finishing the encoder; success
        /// finishes it.
        /// </summary>
        private async Task<bool> RotateAndEncodeFromDisk(List<VideoFrame> frameList)
        {
            byte[] output = new byte[345600];
            int lastTimestamp = frameList[0]._timestamp;

            StorageFile file = await ApplicationData.Current.LocalFolder.GetFileAsync(VIDEO_FRAMES_FILENAME);
            using (Stream frameStream = await file.OpenStreamForReadAsync())
            {
                for (int nFrame = 0; nFrame < frameList.Count; nFrame++)
                {
                    App.RootFrame.Dispatcher.BeginInvoke(() =>
                    {
                        // For example, frame 45 of 180 reports 25 percent.
                        CaptureProgressPercent = nFrame * 100 / frameList.Count;
                    });

                    VideoFrame frame = frameList[nFrame];
                    await frameStream.ReadAsync(_videoFrame, 0, _videoFrame.Length);

                    // Gaps above 33 ms are logged; timestamps of 100 then 170 append "70 ".
                    int frameDelta = frame._timestamp - lastTimestamp;
                    lastTimestamp = frame._timestamp;
                    if (frameDelta > 33)
                    {
                        _frameTimingMessage = _frameTimingMessage + frameDelta.ToString() + " ";
                    }

                    if (frame._cameraSensorLocation == CameraSensorLocation.Back)
                    {
                        jallevo.Utilities.YUVImageUtilities.RotateCW(_videoFrame, output);
                    }
                    else
                    {
                        jallevo.Utilities.YUVImageUtilities.RotateCCW(_videoFrame, output);
                    }

                    // A null encoder means ReleaseAVResources has taken it, so encoding stops.
                    if (_arcEncoder == null || !EncodeVideoFrame(frame, nFrame, output))
                    {
                        return false;
                    }
                }
            }

            if (_arcEncoder != null)
            {
                _arcEncoder.Uninit();
            }
            return true;
        }

        /// <summary>
        /// Works like the disk version, but each frame's pixels come from its own _raw array, so no
        /// file is read.
        /// </summary>
        private bool RotateAndEncode(List<VideoFrame> frameList)
        {
            byte[] output = new byte[345600];
            int lastTimestamp = frameList[0]._timestamp;

            for (int nFrame = 0; nFrame < frameList.Count; nFrame++)
            {
                App.RootFrame.Dispatcher.BeginInvoke(() =>
                {
                    CaptureProgressPercent = nFrame * 100 / frameList.Count;
                });

                VideoFrame frame = frameList[nFrame];
                int frameDelta = frame._timestamp - lastTimestamp;
                lastTimestamp = frame._timestamp;
                if (frameDelta > 33)
                {
                    _frameTimingMessage = _frameTimingMessage + frameDelta.ToString() + " ";
                }

                if (frame._cameraSensorLocation == CameraSensorLocation.Back)
                {
                    jallevo.Utilities.YUVImageUtilities.RotateCW(frame._raw, output);
                }
                else
                {
                    jallevo.Utilities.YUVImageUtilities.RotateCCW(frame._raw, output);
                }

                // Stops at the first frame that fails to encode, leaving the encoder unfinished.
                if (_arcEncoder == null || !EncodeVideoFrame(frame, nFrame, output))
                {
                    return false;
                }
            }

            // Finishing the encoder completes the output file.
            if (_arcEncoder != null)
            {
                _arcEncoder.Uninit();
            }
            return true;
        }

        /// <summary>
        /// Feeds one rotated frame to the encoder. With NoTimestamp the encoder gets no timing;
        /// otherwise it gets the frame's relative timestamp. A nonzero result shows the code and
        /// closes the page, while an exception shows its HResult and leaves the page open. Both
        /// return false.
        /// </summary>
        private bool EncodeVideoFrame(VideoFrame frame, int frameNumber, byte[] output)
        {
            try
            {
                int returnValue;
                if (Settings.Sync == AVSyncTimestamp.NoTimestamp)
                {
                    returnValue = _arcEncoder.ProcessVideoFrame(output);
                }
                else
                {
                    returnValue = _arcEncoder.ProcessVideoFrameWithTimestamp(output, frame._timestamp);
                }

                if (returnValue != 0)
                {
                    _dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(string.Format(AppResources.EncoderError, returnValue), VineConstants.APP_NAME, MessageBoxButton.OK);
                        DismissPage();
                    });
                    return false;
                }
            }
            catch (Exception ex)
            {
                _dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format(AppResources.EncoderError, ex.HResult), VineConstants.APP_NAME, MessageBoxButton.OK);
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Streams all recorded audio from the start in 2048-byte chunks. A short read is copied
        /// into an array of exact size, so no stale bytes from an earlier chunk reach the encoder.
        /// For example, 5000 bytes go in as 2048, 2048 and 904.
        /// </summary>
        private void EncodeAudioStream()
        {
            byte[] buffer = new byte[2048];
            _captureData.AudioStream.Position = 0;
            int bytesRead;
            do
            {
                bytesRead = _captureData.AudioStream.Read(buffer, 0, buffer.Length);
                if (bytesRead < buffer.Length)
                {
                    byte[] partial = new byte[bytesRead];
                    Buffer.BlockCopy(buffer, 0, partial, 0, bytesRead);
                    _arcEncoder.ProcessAudioFrame(partial);
                }
                else
                {
                    _arcEncoder.ProcessAudioFrame(buffer);
                }
            } while (bytesRead > 0);
        }

        /// <summary>
        /// Audio goes to the encoder before video when it is kept in a memory stream. Afterwards
        /// _captureData is cleared, so the next PrepareAVResources starts a new capture, and its
        /// draft index is kept for RemoveAssociatedDraft.
        /// </summary>
        private async void encodeWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            List<VideoFrame> frameList = args.Argument as List<VideoFrame>;

            if (Settings.UseMemoryStreamForAudio)
            {
                EncodeAudioStream();
            }

            bool success = false;
            if (_useDiskForVideo)
            {
                success = await RotateAndEncodeFromDisk(frameList);
            }
            else
            {
                success = RotateAndEncode(frameList);
            }

            if (success)
            {
                // Cleared here too, as on failure: a release on the UI thread waits for this flag
                // and would block the queued OnEncodingCompleted.
                _performingEncode = false;
                _dispatcher.BeginInvoke(OnEncodingCompleted);
            }
            else
            {
                _performingEncode = false;
                _dispatcher.BeginInvoke(OnEncodingFailed);
            }

            // A tutorial waiting in Encoding moves on to its final message.
            if (_tutorialState == TutorialState.Encoding)
            {
                _tutorialState = TutorialState.FinalMessage;
                DetermineTutorialMessage();
            }

            _draftIndexForCompletedVine = _captureData.DraftIndex;
            _captureData = null;
        }

        /// <summary>
        /// Hides the viewfinder, leaves capture state and marks encoding, which keeps ReadyToSubmit
        /// false until the encode ends.
        /// </summary>
        private void StartingEncoding()
        {
            ViewfinderPanelVisibility = Visibility.Collapsed;
            IsCaptureState = false;
            PerformingEncode = true;
        }

        /// <summary>
        /// Maps a tap to a 40 by 40 focus rectangle clamped inside 640 by 480, with the axes
        /// swapped as 80 + Y and 480 - X. For example, a tap at (10, 100) centres at (180, 470), so
        /// X gives 160 and Y clamps to 440. The front camera skips focusing. Focusing waits at most
        /// 2 seconds before it is cancelled, and errors are ignored.
        /// </summary>
        public async Task SetFocusArea(System.Windows.Point point)
        {
            double focusX;
            double focusY;
            double centerX = 80 + point.Y;
            double centerY = 480 - point.X;

            // DEFAULT_FOCUS_WIDTH / 2 is integer division and gives 20.
            if (centerX - DEFAULT_FOCUS_WIDTH / 2 < 0)
            {
                focusX = 0;
            }
            else if (centerX + DEFAULT_FOCUS_WIDTH / 2 > MAX_BITMAP_WIDTH)
            {
                focusX = MAX_BITMAP_WIDTH - DEFAULT_FOCUS_WIDTH;
            }
            else
            {
                focusX = centerX - DEFAULT_FOCUS_WIDTH / 2;
            }

            if (centerY - DEFAULT_FOCUS_HEIGHT / 2 < 0)
            {
                focusY = 0;
            }
            else if (centerY + DEFAULT_FOCUS_HEIGHT / 2 > MAX_BITMAP_HEIGHT)
            {
                focusY = MAX_BITMAP_HEIGHT - DEFAULT_FOCUS_HEIGHT;
            }
            else
            {
                focusY = centerY - DEFAULT_FOCUS_HEIGHT / 2;
            }

            Windows.Foundation.Rect focusRegion = new Windows.Foundation.Rect(focusX, focusY, DEFAULT_FOCUS_WIDTH, DEFAULT_FOCUS_HEIGHT);

            if (IsFrontCamera)
            {
                return;
            }

            App.XLAudioVideoCaptureDevice.FocusRegion = focusRegion;
            try
            {
                IAsyncOperation<CameraFocusStatus> focusOperation = App.XLAudioVideoCaptureDevice.FocusAsync();
                Task<CameraFocusStatus> focusTask = focusOperation.AsTask();
                // Races the focus against a 2-second delay; if the delay wins, the operation is
                // cancelled.
                await Task.WhenAny(focusTask, Task.Delay(2000));
                if (focusTask.IsCompleted)
                {
                    await focusTask;
                }
                else
                {
                    focusOperation.Cancel();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the encoded video from isolated storage into a new Camera Roll file chunk by
        /// chunk, and shows a message if anything fails. It returns early when the job has no video
        /// file name.
        /// </summary>
        public async void SaveVideoToCameraRoll()
        {
            if (VideoDataManager.Instance.CurrentJob.VideoFilename == null)
            {
                return;
            }

            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream source = store.OpenFile(VideoDataManager.Instance.CurrentJob.VideoFilename, FileMode.Open, FileAccess.Read))
                {
                    StorageFolder cameraRoll = KnownFolders.CameraRoll;
                    // The file name comes from the local time with a 24-hour clock, and a file
                    // with the same name is replaced.
                    StorageFile file = await cameraRoll.CreateFileAsync("vine-" + DateTime.Now.ToString("ddMMyy_HHmmss") + ".mp4", CreationCollisionOption.ReplaceExisting);
                    using (Windows.Storage.Streams.IRandomAccessStream output = await file.OpenAsync(FileAccessMode.ReadWrite))
                    {
                        Stream outputStream = output.AsStreamForWrite();
                        byte[] buffer = new byte[1024000];
                        int bytesRead;
                        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Each chunk extends the file length, writes, and then flushes both
                            // the stream wrapper and the underlying random access stream.
                            outputStream.SetLength(outputStream.Length + bytesRead);
                            await outputStream.WriteAsync(buffer, 0, bytesRead);
                            await outputStream.FlushAsync();
                            await output.FlushAsync();
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(AppResources.SaveToCameraRollFailed, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Clears UnsavedWork only on success. TooMany asks the user to delete a draft, and any
        /// other result returns false without a message.
        /// </summary>
        internal async Task<bool> SaveDraft()
        {
            DraftsManager.SaveDraftResult result = await DraftsManager.Instance.SaveDraft(_captureData, _useDiskForVideo);
            if (result == DraftsManager.SaveDraftResult.Success)
            {
                UnsavedWork = false;
            }
            else if (result == DraftsManager.SaveDraftResult.TooMany)
            {
                MessageBox.Show(AppResources.PleaseDeleteADraft, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            return result == DraftsManager.SaveDraftResult.Success;
        }

        /// <summary>
        /// Replaces the capture with a saved draft. The open frames file is closed first and then
        /// reopened in append mode, so new segments follow the draft's frames. All three timing
        /// counters take the draft's last timestamp, so the next segment starts there with audio
        /// treated as matched. For example, a 3200 ms draft resumes at 3200 with progress 256.
        /// </summary>
        internal async Task RestoreDraft(int selectedDraft)
        {
            if (IsGhostButtonPressed)
            {
                GhostImage = null;
            }

            if (_videoStream != null)
            {
                _videoStream.Dispose();
                _videoStream = null;
            }

            _captureData = await DraftsManager.Instance.RestoreDraft(_useDiskForVideo, selectedDraft);

            if (_useDiskForVideo)
            {
                await OpenVideoStream(CreationCollisionOption.OpenIfExists);
            }

            if (_captureData != null)
            {
                _segmentStopTime = _captureData.LastTimestamp;
                _totalExpectedLength = _captureData.LastTimestamp;
                _totalAudioLength = _captureData.LastTimestamp;
                UpdateProgress(_captureData.LastTimestamp);
            }

            // The next recorded frame re-bases timestamps onto the restored capture.
            _nextFrame = FrameType.First;
            UnsavedWork = false;

            if (IsGhostButtonPressed)
            {
                GhostImage = GetGhostImage();
            }
        }

        /// <summary>
        /// Reads the device's current torch mode and flips it, with FlashState following as
        /// CameraFlash.Torch or 0. Without a device it does nothing, and errors are ignored.
        /// </summary>
        public void ToggleFlash()
        {
            AudioVideoCaptureDevice device = App.XLAudioVideoCaptureDevice;
            if (device == null)
            {
                return;
            }

            try
            {
                VideoTorchMode torchMode = (VideoTorchMode)Convert.ToInt32(device.GetProperty(KnownCameraAudioVideoProperties.VideoTorchMode));
                if (torchMode == VideoTorchMode.Off)
                {
                    device.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.On);
                    FlashState = CameraFlash.Torch;
                }
                else
                {
                    device.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.Off);
                    FlashState = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True when the sensor lists VideoTorchMode.On among its supported torch values. The
        /// SupportsFlash setter also resets FlashState.
        /// </summary>
        private bool UpdateSupportsFlash(CameraSensorLocation location)
        {
            if (AudioVideoCaptureDevice.GetSupportedPropertyValues(location, KnownCameraAudioVideoProperties.VideoTorchMode)
                .Any(propertyValue => (int)VideoTorchMode.On == Convert.ToInt32(propertyValue)))
            {
                SupportsFlash = true;
            }
            else
            {
                SupportsFlash = false;
            }
            return SupportsFlash;
        }

        /// <summary>
        /// Deletes the draft a finished video came from; nothing happens while the index is
        /// NO_DRAFT_SELECTED.
        /// </summary>
        public void RemoveAssociatedDraft()
        {
            if (_draftIndexForCompletedVine != DraftsManager.NO_DRAFT_SELECTED)
            {
                DraftsManager.Instance.DeleteDraft(_draftIndexForCompletedVine);
            }
        }

        /// <summary>
        /// Starts the tutorial at FirstCapture with no capture target yet.
        /// </summary>
        public void StartTutorial()
        {
            _tutorialState = TutorialState.FirstCapture;
            _tutorialCaptureTarget = 0;
            DetermineTutorialMessage();
        }

        /// <summary>
        /// Records the first run as done and clears the message.
        /// </summary>
        public void StopTutorial()
        {
            _tutorialState = TutorialState.NotRunning;
            Settings.DoneFirstRun();
            DetermineTutorialMessage();
        }

        /// <summary>
        /// Queued on the dispatcher, so it reads _tutorialState when it runs, not when it is
        /// called. Placement is Top in every state except FinalMessage, which moves it to Bottom.
        /// </summary>
        private void DetermineTutorialMessage()
        {
            _dispatcher.BeginInvoke(() =>
            {
                TutorialMessagePlacement = VerticalAlignment.Top;
                switch (_tutorialState)
                {
                    case TutorialState.FirstCapture:
                        TutorialMessage = AppResources.TutorialFirstMessage;
                        break;
                    case TutorialState.SecondCapture:
                        TutorialMessage = AppResources.TutorialSecondMessage;
                        break;
                    case TutorialState.ThirdCapture:
                        TutorialMessage = AppResources.TutorialThirdMessage;
                        break;
                    case TutorialState.FirstCaptureRunning:
                    case TutorialState.SecondCaptureRunning:
                    case TutorialState.ThirdCaptureRunning:
                        TutorialMessage = AppResources.TutorialRunning;
                        break;
                    case TutorialState.FirstCaptureDone:
                        TutorialMessage = AppResources.TutorialFirstDone;
                        break;
                    case TutorialState.SecondCaptureDone:
                        TutorialMessage = AppResources.TutorialSecondDone;
                        break;
                    case TutorialState.ThirdCaptureDone:
                        TutorialMessage = AppResources.TutorialThirdDone;
                        break;
                    case TutorialState.Encoding:
                        TutorialMessage = null;
                        break;
                    case TutorialState.FinalMessage:
                        TutorialMessagePlacement = VerticalAlignment.Bottom;
                        TutorialMessage = AppResources.TutorialFinalMessage;
                        break;
                    case TutorialState.NotRunning:
                    default:
                        TutorialMessage = null;
                        break;
                }
            });
        }

        /// <summary>
        /// Moves one step along TutorialState. Encoding holds until encodeWorker_DoWork sets
        /// FinalMessage, and FinalMessage ends the tutorial and records the first run on the
        /// dispatcher. Every state except NotRunning then refreshes the message.
        /// </summary>
        private void AdvanceState()
        {
            if (_tutorialState == TutorialState.NotRunning)
            {
                return;
            }

            if (_tutorialState == TutorialState.FinalMessage)
            {
                _dispatcher.BeginInvoke(() =>
                {
                    Settings.DoneFirstRun();
                });
                _tutorialState = TutorialState.NotRunning;
            }
            else if (_tutorialState != TutorialState.Encoding)
            {
                _tutorialState++;
            }
            DetermineTutorialMessage();
        }

        /// <summary>
        /// Called for each recorded frame. A Capture state sets a target 2000 ms past the length so
        /// far and moves to Running. The first two running states stop recording once that target
        /// is reached. ThirdCaptureRunning is not listed, so the third segment ends when AddBitmap
        /// reaches the maximum length or when recording is stopped elsewhere.
        /// </summary>
        private void DetermineWhetherToAdvanceTutorial()
        {
            switch (_tutorialState)
            {
                case TutorialState.FirstCapture:
                case TutorialState.SecondCapture:
                case TutorialState.ThirdCapture:
                    _tutorialCaptureTarget = _totalExpectedLength + 2000;
                    AdvanceState();
                    break;
                case TutorialState.FirstCaptureRunning:
                case TutorialState.SecondCaptureRunning:
                    {
                        // For example, a total of 2000, a segment start of 2000 and a last
                        // timestamp of 3500 give 3500, which is still short of a 4000 target.
                        int capturedLength = _totalExpectedLength + (_captureData.LastTimestamp - _segmentStartTime);
                        if (capturedLength >= _tutorialCaptureTarget)
                        {
                            StopRecordingCommand.Execute(null);
                            AdvanceState();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// From a Done state after the first or second segment, it moves to the next Capture state.
        /// After the third segment, it requests encoding unless an encode is already running, then
        /// advances; ThirdCaptureDone becomes Encoding.
        /// </summary>
        public void AdvanceTutorialIfDoneSegment()
        {
            if (_tutorialState == TutorialState.FirstCaptureDone || _tutorialState == TutorialState.SecondCaptureDone)
            {
                AdvanceState();
                return;
            }

            if (_tutorialState == TutorialState.ThirdCaptureDone || _tutorialState == TutorialState.Encoding)
            {
                if (!PerformingEncode)
                {
                    StopRecording(false);
                }
                AdvanceState();
            }
        }

        /// <summary>
        /// Shows the encoded file in the preview and starts its upload.
        /// </summary>
        private void OnEncodingCompleted()
        {
            PerformingEncode = false;
            // A release that tore the capture down (the encoder is gone) leaves nothing to show
            // or upload.
            if (_arcEncoder == null)
                return;
            string videoPath = ApplicationData.Current.LocalFolder.Path + "\\" + VideoDataManager.Instance.CurrentJob.VideoFilename;
            PreviewSourceUri = new Uri(videoPath);
            _videoPreview.Source = PreviewSourceUri;
            VideoDataManager.Instance.StartUploadJob();
        }

        /// <summary>
        /// Only clears the encoding flag; the screen stays out of capture state.
        /// </summary>
        private void OnEncodingFailed()
        {
            PerformingEncode = false;
        }
    }
}
