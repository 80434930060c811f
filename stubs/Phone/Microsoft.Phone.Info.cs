// Stand-in of the Windows Phone platform (not a phone): device facts read from this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static long ApplicationMemoryUsageLimit
        {
            // A fixed 300 MB here; on a phone this limit depends on the device and its memory.
            get { return 300L * 1024 * 1024; }
        }

        public static long ApplicationCurrentMemoryUsage
        {
            get { return GC.GetTotalMemory(false); }
        }
    }

    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value))
                throw new ArgumentOutOfRangeException("propertyName");
            return value;
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            if (propertyName == "DeviceUniqueId")
                propertyValue = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
            else if (propertyName == "DeviceName")
                propertyValue = Environment.MachineName;
            return propertyValue != null;
        }
    }
}
