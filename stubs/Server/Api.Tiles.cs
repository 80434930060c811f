// Stand-in of the services the app talks to (not the real ones): the timelines of a channel and of a
// tag, as the live tiles' background agent and the channel and tag pages ask for them.
using System;
using System.Linq;

namespace Server
{
    internal sealed partial class Api
    {
        /// <summary>The posts put in the channel: popular ones by their likes, reposts and comments, latest ones newest first.</summary>
        private Tuple<int, object> ChannelTimeline(Call call)
        {
            var channel = int.Parse(call.Route.Groups[1].Value);
            if (!_store.Data.Channels.Any(c => c.Id == channel))
                return Failed(404, 112, "No such channel.");
            var posts = _store.Data.Posts.Where(p => p.Channel == channel);
            if (call.Route.Groups[2].Value == "popular")
                return Paged(call, ByPopularity(posts), 20, p => Record(p, call.User));
            return Timeline(call, posts);
        }

        /// <summary>The posts whose description names the tag (#tag, in any case).</summary>
        private Tuple<int, object> TagTimeline(Call call)
        {
            var tag = Uri.UnescapeDataString(call.Route.Groups[1].Value).ToLowerInvariant();
            return Timeline(call, _store.Data.Posts.Where(p => Tags(p.Description).Contains(tag)));
        }
    }
}
