// Stand-in of the Windows Phone platform (not a phone): the map services' result types; this phone has no map service to query.
using System;
using System.ComponentModel;

namespace Microsoft.Phone.Maps.Services
{
    public sealed class QueryCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        internal QueryCompletedEventArgs(T result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Result = result;
        }

        public T Result { get; private set; }
    }

    public sealed class MapLocation
    {
        public LocationInformation Information { get; internal set; }
    }

    public sealed class LocationInformation
    {
        public MapAddress Address { get; internal set; }
    }

    public sealed class MapAddress
    {
    }
}
