/*
 * Event data for social sign-in and posting: token, secret and user id on success, a reply text on
 * failure, and Hammock REST responses of user lookups and posts.
 */
using System;
using Hammock;

namespace windows_phone.Social
{
    public class UserAuthorizedEventArgs : EventArgs
    {
        public string oAuthToken { get; set; }
        public string oAuthTokenSecret { get; set; }
        public string UserId { get; set; }
    }

    public class InvalidLoginEventArgs : EventArgs
    {
        public string Response { get; set; }
    }

    public class GetUserEventArgs : EventArgs
    {
        public RestResponse GetUserResponse { get; set; }
    }

    public class PostedEventArgs : EventArgs
    {
        public RestResponse PostResponse { get; set; }
    }
}
