// Replacement of the Hammock library, written for this project.
using System;

namespace Hammock.Web
{
    public class WebQueryResponseEventArgs : EventArgs
    {
        public WebQueryResponseEventArgs(string response, object userState)
        {
            Response = response;
            UserState = userState;
        }

        // The response body; empty when no reply was received.
        public string Response { get; }

        public object UserState { get; }
    }
}
