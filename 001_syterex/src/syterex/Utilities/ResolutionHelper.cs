using System.Windows;

namespace syterex.Utilities
{
    /// <summary>
    /// The device's scale against the 480x800 layout the pages are designed for (1.0 on such a
    /// phone).
    /// </summary>
    public static class ResolutionHelper
    {
        public static double ScaleFactor
        {
            get
            {
                return Application.Current.Host.Content.ScaleFactor / 100.0;
            }
        }
    }
}
