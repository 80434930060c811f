// Stand-in of the MemoryDiagnostics sample helper (not a phone): it samples the app's memory use and writes it to the debug output.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Phone.Info;

namespace MemoryDiagnostics
{
    public static class MemoryDiagnosticsHelper
    {
        private static Timer _timer;

        public static void Start(TimeSpan timespan, bool forceGc)
        {
            if (_timer != null)
                throw new InvalidOperationException("The memory diagnostics are already running.");
            _timer = new Timer(state =>
            {
                if (forceGc)
                    GC.Collect();
                Debug.WriteLine("Memory: " + DeviceStatus.ApplicationCurrentMemoryUsage / 1024 + " KB of " + DeviceStatus.ApplicationMemoryUsageLimit / 1024 + " KB");
            }, null, TimeSpan.Zero, timespan);
        }
    }
}
