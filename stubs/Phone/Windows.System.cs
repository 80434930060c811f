// Stand-in of the Windows Phone platform (not a phone): launching a URI records it, like the tasks, for the host to read.
using System;
using Microsoft.Phone.Tasks;
using Windows.Foundation;

namespace Windows.System
{
    public static class Launcher
    {
        /// <summary>Adds the URI to ShownTasks.All; the phone has an app for every scheme.</summary>
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            ShownTasks.Add(uri);
            return AsyncInfo.FromResult(true);
        }
    }
}
