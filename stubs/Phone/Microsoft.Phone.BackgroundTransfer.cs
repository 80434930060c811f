// Stand-in of the Windows Phone platform (not a phone): the background transfer types; this phone runs no background transfers.
using System;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus { None, Transferring, Waiting, WaitingForWiFi, WaitingForExternalPower, WaitingForExternalPowerDueToBatterySaverMode, WaitingForNonVoiceBlockingNetwork, Paused, Completed, Unknown }

    public sealed class BackgroundTransferRequest
    {
        public BackgroundTransferRequest(Uri requestUri)
        {
            RequestUri = requestUri;
        }

        public Uri RequestUri { get; private set; }
        public TransferStatus TransferStatus { get; internal set; }
    }

    public sealed class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }
}
