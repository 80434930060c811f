// Stand-in of the Windows Phone platform (not a phone): the background transfer types; this phone runs no background transfers.
using System;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus { None, Completed }

    public sealed class BackgroundTransferRequest
    {
        public TransferStatus TransferStatus { get; internal set; }
    }

    public sealed class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferRequest Request { get; private set; }
    }
}
