using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using syterex.Models;
using valritec;
using Windows.Foundation;
using Windows.Phone.Media.Capture;
using MemoryDiagnostics;
using System.IO.IsolatedStorage;
using Telerik.Windows.Controls;
using valritec.Models;
using syterex.View_Models;
using Windows.Storage;
using System.IO;
using syterex.Common.Utilities;
using jallevo;
using jallevo.Resources;
using jallevo.View_Models;
using System.Windows.Media.Imaging;


namespace syterex
{
    public partial class App : Application
    {


        public static readonly Queue<string> ErrorList = new Queue<string>();

        /// <summary>
        /// A reference to frame object
        /// </summary>
        public static PhoneApplicationFrame RootFrame
        {
            get; private set;
        }

        #region Singleton Hardware Camera Device

        /// <summary>
        /// Guards _audioVideoCaptureDevice across the open, switch and release paths. Not
        /// reentrant and not tied to a thread, so it holds across the open's awaits.
        /// </summary>
        static SemaphoreSlim lockObject = new SemaphoreSlim(1, 1);
        static AudioVideoCaptureDevice _audioVideoCaptureDevice;
        public static AudioVideoCaptureDevice XLAudioVideoCaptureDevice
        {
            get
            {
                return _audioVideoCaptureDevice;
            }
        }

        /// <summary>
        /// Returns false when no device is open, and true only when the open device uses the given
        /// sensor.
        /// </summary>
        public static bool CameraLocationAllocated(CameraSensorLocation cameraSensorLocation)
        {
            try
            {
                lockObject.Wait();
                if (_audioVideoCaptureDevice == null)
                    return false;

                return _audioVideoCaptureDevice.SensorLocation == cameraSensorLocation;
            }
            finally
            {
                lockObject.Release();
            }
        }

        public static async Task<AudioVideoCaptureDevice> GetAudioVideoCaptureDevice(CameraSensorLocation? cameraSensorLocation = null)
        {
            try
            {
                await lockObject.WaitAsync();

                // The open device is disposed only when a different sensor is asked for
                // explicitly. A null argument keeps whatever sensor is already open.
                if (_audioVideoCaptureDevice != null && cameraSensorLocation.HasValue && _audioVideoCaptureDevice.SensorLocation != cameraSensorLocation.Value)
                {
                    _audioVideoCaptureDevice.Dispose();
                    _audioVideoCaptureDevice = null;
                }

                if (_audioVideoCaptureDevice == null)
                {
                    try
                    {
                        // When no sensor is given, the back camera is opened. Capture and preview
                        // both use the CaptureViewModel maximum bitmap size. The open goes on off the
                        // UI thread, so a release waiting there for the lock does not block it.
                        _audioVideoCaptureDevice = await AudioVideoCaptureDevice.OpenForVideoOnlyAsync(cameraSensorLocation ?? CameraSensorLocation.Back, new Windows.Foundation.Size(CaptureViewModel.MAX_BITMAP_WIDTH, CaptureViewModel.MAX_BITMAP_HEIGHT)).AsTask().ConfigureAwait(false);
                        await _audioVideoCaptureDevice.SetPreviewResolutionAsync(new Windows.Foundation.Size(CaptureViewModel.MAX_BITMAP_WIDTH, CaptureViewModel.MAX_BITMAP_HEIGHT)).AsTask().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // A device whose preview resolution could not be set is not handed out.
                        if (_audioVideoCaptureDevice != null)
                        {
                            _audioVideoCaptureDevice.Dispose();
                            _audioVideoCaptureDevice = null;
                        }
                    }
                }
            }
            finally
            {
                lockObject.Release();
            }

            // If opening fails, the field stays null, so callers must handle a null result.
            return _audioVideoCaptureDevice;
        }

        /// <summary>
        /// Disposes the device and clears the field so the next GetAudioVideoCaptureDevice call
        /// opens a fresh one. Does nothing when no device is open.
        /// </summary>
        public static void ReleaseAudioVideoCaptureDevice()
        {
            lockObject.Wait();

            if (_audioVideoCaptureDevice != null)
            {
                _audioVideoCaptureDevice.Dispose();
                _audioVideoCaptureDevice = null;
            }

            lockObject.Release();
        }

        #endregion Singleton Hardware Camera Device

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard XAML initialization
            InitializeComponent();

            // Must run before InitializeLanguage, which sets properties on RootFrame and would
            // find it null otherwise.
            InitializePhoneApplication();

            InitializeLanguage();

            // Writes the avatar only once. On later starts the file already exists and the method
            // returns early.
            InitializeDefaultAvatarImage();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

                // Memory use is sampled every 10 seconds, and only while a debugger is attached.
                MemoryDiagnosticsHelper.Start(TimeSpan.FromMilliseconds(10000), false);

            }

            // Exceptions from unobserved tasks are marked observed so finalizing the task does not
            // end the process.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            ErrorHandling.InvalidSession += App_InvalidSession;
        }

        void App_InvalidSession(object sender, EventArgs e)
        {
            // The handler may be raised off the UI thread, and frame navigation has to run on the
            // dispatcher.
            RootFrame.Dispatcher.BeginInvoke(() =>
            {
                // Auth data and the cache are cleared before navigating, so the launch page starts
                // with no session.
                VineAuthData.ResetAuthData();
                VineNetworkControllerBase.ClearCache();
                RootFrame.Navigate(new Uri(VineConstants.URL_VINE_LAUNCH_PAGE, UriKind.Relative));
            });
        }

         private void InitializeDefaultAvatarImage()
        {

            string filename = VineConstants.DEFAULT_AVATAR_IMAGE;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The directory is created before the existence check, so it exists even when the
                // avatar file is already there.
                if (!store.DirectoryExists(VineConstants.TILE_ROOT_DIRECTORY))
                   store.CreateDirectory(VineConstants.TILE_ROOT_DIRECTORY);

                if (store.FileExists(filename))
                    return;

                using (IsolatedStorageFileStream file = store.CreateFile(filename))
                {
                    var resource = new Uri("Assets/Graphic Images/avatar_default.png", UriKind.Relative);
                    StreamResourceInfo info = Application.GetResourceStream(resource);

                    BitmapImage bitmap = new BitmapImage();
                    bitmap.SetSource(info.Stream);

                    WriteableBitmap wbitmap = new WriteableBitmap(bitmap);
                    // Re-encodes the packaged PNG as a JPEG of the same pixel size at quality 85.
                    wbitmap.SaveJpeg(file, wbitmap.PixelWidth, wbitmap.PixelHeight, 0, 85);

                    file.Close();

                }

             

            }

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            StartUp();
        }

        private void StartUp()
        {
            VineAuthData.LoadAuthData();
            DraftsManager.Instance.UpdateDrafts();
            // The job queue is restored on every launch and activation, and it is saved again in
            // ShutDown.
            syterex.Models.VideoDataManager.Instance.RestoreJobQueue();
            XLMediaPlayer.IsMuted = Settings.MUTE_STATE;


            Microsoft.Phone.Controls.TiltEffect.SetIsTiltEnabled(RootFrame, true);
            
            // The periodic agent is started on every launch and activation.
            TaskManager.StartPeriodicAgent();
        }
        private void ShutDown()
        {
            // Only the job queue is saved here. Drafts are reloaded through UpdateDrafts in
            // StartUp.
            syterex.Models.VideoDataManager.Instance.SaveJobQueue();

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            syterex.Models.VideoDataManager.Instance.RestoreJobQueue();
            StartUp();      
            // Players are reset after StartUp when the app returns to the foreground.
            XLMediaPlayer.ResetPlayers();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            ShutDown();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            ShutDown();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        #region Exception Handling

        // Code to execute on Unhandled Exceptions
        private async void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            e.Handled = await HandleExceptionAsync(e.ExceptionObject);

            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        private static async void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Prevent a crash when this argument "goes out of scope" and is finalized.
            e.SetObserved();

            // Handle the now observed ("retrieved") Exception.
            await HandleExceptionAsync(e.Exception);
        }

        public static async Task<bool> HandleExceptionAsync(Exception ex)
        {
            if (ex == null)
                return false;

            return await Task.FromResult(false);
        }

        #endregion Exception Handling

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {

            if (phoneApplicationInitialized)
                return;

            // A Telerik frame is used so page changes play a slide transition.
            RootFrame = new RadPhoneApplicationFrame { Transition = new RadSlideTransition() };

            RootFrame.Background = new SolidColorBrush(Colors.White);
            RootFrame.Margin = new Thickness(0);

            // Handle navigation failures
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.Navigating += RootFrame_Navigating;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            // This handler stays subscribed. Each Reset navigation arms the one-shot
            // ClearBackStackAfterReset for the navigation that follows.
            RootFrame.Navigated += CheckForResetNavigation;
            // Incoming URIs pass through AssociationUriMapper before they are navigated to.
            RootFrame.UriMapper = new jallevo.Utilities.AssociationUriMapper();

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // If the app has received a 'reset' navigation, then we need to check
            // on the next navigation to see if the page stack should be reset
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            // Unregister the event so it doesn't get called again
            RootFrame.Navigated -= ClearBackStackAfterReset;

            if (e.NavigationMode != NavigationMode.New && e.NavigationMode != NavigationMode.Refresh)
                return;
        }
        #endregion Phone Application Initialization

        #region Back Navigation Handling

        /// <summary>
        /// This is a substring match on each entry's Source, so a URL with a query string still
        /// counts. It returns false until RootVisual has been set to the frame.
        /// </summary>
        private bool BackstackHasPage(string url)

        {
            PhoneApplicationFrame frame = RootVisual as PhoneApplicationFrame;

            if (frame != null)
            {
                foreach (var ent in frame.BackStack)
                {
                    if (ent.Source.ToString().Contains(url))
                        return true;
                }
            }

            return false;
        }

        private void ClearBackstackToMainPage(object sender, NavigationEventArgs e)
        {
            // This is a one-shot handler and is unsubscribed first, so only the navigation right
            // after PopToMain was armed trims the stack.
            RootFrame.Navigated -= ClearBackstackToMainPage;

            // ElementAt(0) is the newest back entry. Entries are removed until the main page is
            // directly beneath the page just shown. This assumes the main page is in the back
            // stack, which RootFrame_Navigating checked through BackstackHasPage before arming
            // this handler.
            while (!RootFrame.BackStack.ElementAt(0).Source.ToString().Contains(VineConstants.URL_VINE_MAIN_PAGE))
                RootFrame.RemoveBackEntry();
        }

        private NewPageNavAction _newPageNavAction;
        /// <summary>
        /// This state is carried from a Reset navigation to the New navigation that follows it.
        /// None means the next navigation is left alone.
        /// </summary>
        enum NewPageNavAction
        {
            None = 0,
            Cancel = 1,
            PopToMain = 2
        }

        void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // A Reset navigation to the capture or share page arms Cancel, so the New navigation
            // that follows the Reset is cancelled and that page stays on screen. This check runs
            // before the main-page check, so it wins when both apply.
            if (e.NavigationMode == NavigationMode.Reset)
            {
                if (e.Uri.ToString().Contains(VineConstants.URL_VINE_CAPTURE_PAGE) || e.Uri.ToString().Contains(VineConstants.URL_VINE_CAPTURE_SHARE_PAGE))
                {
                    _newPageNavAction = NewPageNavAction.Cancel;
                    return;
                }
            }

            if (e.NavigationMode == NavigationMode.Reset && BackstackHasPage(VineConstants.URL_VINE_MAIN_PAGE))
            {
                _newPageNavAction = NewPageNavAction.PopToMain;
                return;
            }

            if (e.NavigationMode == NavigationMode.New)
            {
                if (_newPageNavAction == NewPageNavAction.Cancel)
                {
                    _newPageNavAction = NewPageNavAction.None;
                    e.Cancel = true;
                    return;
                }

                // With PopToMain armed, a New navigation to the main page is cancelled. Any other
                // target goes ahead and has its back stack trimmed down to the main page once it
                // arrives.
                if (_newPageNavAction == NewPageNavAction.PopToMain)
                {
                    _newPageNavAction = NewPageNavAction.None;
                    if (e.Uri.ToString().Contains(VineConstants.URL_VINE_MAIN_PAGE))
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        RootFrame.Navigated += ClearBackstackToMainPage;
                        return;
                    }
                }
            }

            // Any other navigation clears the pending action. Cancel and PopToMain therefore only
            // affect the navigation that comes right after the Reset.
            _newPageNavAction = NewPageNavAction.None;
        }

        #endregion Back Navigation Handling

        #region Localization

        // Initialize the app's font and flow direction as defined in its localized resource strings.
        // To ensure that the font of a page is applied after navigation to the page is completed, 
        // please set the font in the OnNavigatedTo event handler of that page.
        private void InitializeLanguage()
        {
            try
            {
                // Set the font to match the display language defined by the
                // ResourceLanguage resource string for each supported language.
                //
                // Fall back to the font of the neutral language if the Display
                // language of the phone is not supported.
                //
                // If a compiler error is hit then ResourceLanguage is missing from
                // the resource file.
                RootFrame.Language = XmlLanguage.GetLanguage(AppResources.ResourceLanguage);

                // Set the FlowDirection of all elements under the root frame based
                // on the ResourceFlowDirection resource string for each
                // supported language.
                //
                // If a compiler error is hit then ResourceFlowDirection is missing from
                // the resource file.
                FlowDirection flow = (FlowDirection)Enum.Parse(typeof(FlowDirection), AppResources.ResourceFlowDirection);
                RootFrame.FlowDirection = flow;
            }
            catch
            {
                // If an exception is caught here it is most likely due to either
                // ResourceLangauge not being correctly set to a supported language
                // code or ResourceFlowDirection is set to a value other than LeftToRight
                // or RightToLeft.

                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                // Rethrown so missing or invalid language resources stop startup instead of
                // leaving the frame half configured.
                throw;
            }
        }

        #endregion Localization
    }
}
