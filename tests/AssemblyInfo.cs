using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The phone is one: its UI thread, network and store are shared, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class FreshPhone
    {
        /// <summary>The parts used in this process keep their store in a fresh folder, not in this machine's phone store.</summary>
        [ModuleInitializer]
        internal static void UseOwnStore()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("phone-").FullName);
        }
    }
}
