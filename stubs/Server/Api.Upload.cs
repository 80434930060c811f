// Stand-in of the services the app talks to (not the real ones): a new post made of uploaded media, and
// the media host refusing uploads while the data file asks it to (the failure path).
using System;

namespace Server
{
    internal sealed partial class Api
    {
        /// <summary>A post of the signed-in user from the media URLs the uploads gave, with its caption and channel.</summary>
        private Tuple<int, object> CreatePost(Call call)
        {
            if (String.IsNullOrEmpty(call["videoUrl"]) || String.IsNullOrEmpty(call["thumbnailUrl"]))
                return Failed(400, 112, "A post needs a video and a thumbnail.");
            int channel;
            var shared = (call["shareToTwitter"] == "true" ? "microblog " : "") + (call["shareToFacebook"] == "true" ? "social network" : "");
            var post = new Post
            {
                Id = _store.NextId(),
                Username = call.User.Username,
                Description = call["description"] ?? "",
                VideoUrl = call["videoUrl"],
                ThumbnailUrl = call["thumbnailUrl"],
                Channel = int.TryParse(call["channelId"], out channel) ? channel : (int?)null
            };
            _store.Data.Posts.Add(post);
            _note("post created: " + post.Id + " by " + post.Username + " \"" + post.Description + "\" channel " + post.Channel
                + " video " + post.VideoUrl + " thumbnail " + post.ThumbnailUrl + (shared.Length > 0 ? " shared to " + shared.Trim() : ""));
            return Ok(new { postId = post.Id.ToString() });
        }

        /// <summary>While the data's refuseUploads counts down, an upload is refused as a busy media host does.</summary>
        private int RefuseUpload(Call call)
        {
            _store.Data.RefuseUploads--;
            _note("upload refused: " + call.Host + call.Path + " (" + call.Body.Length + " bytes)");
            return 503;
        }
    }
}
