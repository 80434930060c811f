// Stand-in of the services the app talks to (not the real ones): what a profile page and the
// settings ask of the API server (a user's likes, blocking, reporting a user) and the service's
// web pages the settings open.
using System;
using System.Linq;
using System.Text;

namespace Server
{
    internal sealed partial class Api
    {
        /// <summary>The posts the user liked, newest first.</summary>
        private Tuple<int, object> UserLikes(Call call)
        {
            var user = call.Route.Groups["id"].Value == "me" ? call.User : _store.FindUser(long.Parse(call.Route.Groups["id"].Value));
            if (user == null)
                return Failed(404, 110, "No such user.");
            return Timeline(call, _store.Data.Posts.Where(p => p.Likes.Contains(user.Username)));
        }

        /// <summary>Blocking a user (who then no longer follows the blocker), or unblocking.</summary>
        private Tuple<int, object> Block(Call call)
        {
            var user = _store.FindUser(long.Parse(call.Route.Groups["id"].Value));
            var me = call.User;
            if (call.Route.Groups["me"].Value != me.Id.ToString())
                return Failed(403, 111, "Only your own account can be changed.");
            if (user == null || user == me)
                return Failed(404, 110, "No such user.");
            me.Blocked.Remove(user.Username);
            if (call.Method == "POST")
            {
                me.Blocked.Add(user.Username);
                user.Following.Remove(me.Username);
                me.FollowRequests.Remove(user.Username);
            }
            _note((call.Method == "POST" ? "blocked: " : "unblocked: ") + me.Username + " -> " + user.Username);
            return Ok(null);
        }

        private Tuple<int, object> ReportUser(Call call)
        {
            var user = _store.FindUser(long.Parse(call.Route.Groups["id"].Value));
            if (user == null)
                return Failed(404, 110, "No such user.");
            _note("user reported: " + user.Username + " by " + call.User.Username);
            return Ok(null);
        }

        /// <summary>The service's web site: a page named after its path (the terms, the privacy policy).</summary>
        private int Site(Call call, out object reply)
        {
            reply = null;
            var name = call.Path.Trim('/');
            if (call.Method != "GET" || name.Length == 0)
                return 404;
            call.ContentType = "text/html";
            reply = Encoding.UTF8.GetBytes("<html><head><title>" + name + "</title></head><body><h1>" + name + "</h1><p>" + call.Host + "</p></body></html>");
            return 200;
        }
    }
}
