/*
 * Broadcasts an invalid-session signal to any subscribers through one static event, raised on
 * demand.
 */
using System;

namespace valritec.Models
{
    public static class ErrorHandling
    {
        public static event EventHandler InvalidSession;

        public static void RaiseInvalidSessionKeyEvent()
        {
            // Copying to a local keeps the check and the call on the same delegate; handlers
            // receive a null sender and null args.
            var handler = InvalidSession;
            if (handler != null)
                handler(null, null);
        }
    }
}
