// Stand-in of the Windows Phone platform (not a phone): the application profile; this phone is not in Kid's Corner.
using System;

namespace Windows.Phone.ApplicationModel
{
    [Flags]
    public enum ApplicationProfileModes { Default = 0, Alternate = 1 }

    public static class ApplicationProfile
    {
        public static ApplicationProfileModes Modes
        {
            get { return ApplicationProfileModes.Default; }
        }
    }
}
