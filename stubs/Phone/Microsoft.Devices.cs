// Stand-in of the Windows Phone platform (not a phone): which cameras the phone has, and the viewfinder brush's source.
using System.Linq;
using System.Windows.Media;
using Windows.Phone.Media.Capture;

namespace Microsoft.Devices
{
    public enum CameraType { FrontFacing = 1 }

    public abstract class Camera
    {
        public static bool IsCameraTypeSupported(CameraType type)
        {
            var sensor = type == CameraType.FrontFacing ? CameraSensorLocation.Front : CameraSensorLocation.Back;
            return AudioVideoCaptureDevice.AvailableSensorLocations.Contains(sensor);
        }
    }

    public static class CameraVideoBrushExtensions
    {
        /// <summary>Nothing is drawn.</summary>
        public static void SetSource(this VideoBrush brush, object source)
        {
        }
    }
}
