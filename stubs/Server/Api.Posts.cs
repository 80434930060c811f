// Stand-in of the services the app talks to (not the real ones): what is done to posts (likes,
// reposts, comments, reports, shares, deleting one) and between users (follows, the user lists).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    internal sealed partial class Api
    {
        private Post FindPost(Call call)
        {
            var id = long.Parse(call.Route.Groups["id"].Value);
            return _store.Data.Posts.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>One page of a list, as every paged answer has it; nextPage is left out on the last one.</summary>
        private static Tuple<int, object> Paged<T>(Call call, IEnumerable<T> items, int size, Func<T, object> record)
        {
            var page = Math.Max(1, int.Parse(call["page"] ?? "1"));
            size = int.Parse(call["size"] ?? size.ToString());
            var all = items.ToList();
            var records = all.Skip((page - 1) * size).Take(size).Select(record).ToList();
            return Ok(new { count = all.Count, size = size, nextPage = all.Count > page * size ? page + 1 : (int?)null, previousPage = page > 1 ? page - 1 : (int?)null, records = records });
        }

        private Tuple<int, object> SinglePost(Call call)
        {
            var post = FindPost(call);
            if (post == null)
                return Failed(404, 120, "That post does not exist.");
            return Ok(new { count = 1, records = new[] { Record(post, call.User) } });
        }

        private Tuple<int, object> Like(Call call)
        {
            var post = FindPost(call);
            if (post == null)
                return Failed(404, 120, "That post does not exist.");
            post.Likes.Remove(call.User.Username);
            if (call.Method == "POST")
                post.Likes.Add(call.User.Username);
            _note((call.Method == "POST" ? "liked: " : "unliked: ") + call.User.Username + " post " + post.Id);
            return Ok(new { postId = post.Id });
        }

        private Tuple<int, object> Repost(Call call)
        {
            var post = FindPost(call);
            if (post == null)
                return Failed(404, 120, "That post does not exist.");
            if (call.Method == "DELETE")
            {
                post.Reposts.RemoveAll(r => r.Id.ToString() == call.Route.Groups["sub"].Value && r.Username == call.User.Username);
                _note("repost undone: " + call.User.Username + " post " + post.Id);
                return Ok(new { postId = post.Id });
            }
            var author = _store.FindUser(post.Username);
            if (author == call.User || author != null && author.Private)
                return Failed(400, 121, "This post can't be reposted.");
            var repost = post.Reposts.FirstOrDefault(r => r.Username == call.User.Username);
            if (repost == null)
                post.Reposts.Add(repost = new Reply { Id = _store.NextId(), Username = call.User.Username });
            _note("reposted: " + call.User.Username + " post " + post.Id);
            return Ok(new { postId = post.Id, repostId = repost.Id });
        }

        private Tuple<int, object> DeletePost(Call call)
        {
            var post = FindPost(call);
            if (post == null || post.Username != call.User.Username)
                return Failed(403, 122, "Only your own posts can be deleted.");
            _store.Data.Posts.Remove(post);
            _note("post deleted: " + post.Id + " by " + post.Username);
            return Ok(null);
        }

        private Tuple<int, object> ReportPost(Call call)
        {
            var post = FindPost(call);
            if (post == null)
                return Failed(404, 120, "That post does not exist.");
            _note("post reported: " + post.Id + " by " + call.User.Username);
            return Ok(new { postId = post.Id });
        }

        /// <summary>Comments, newest first; a new one, or deleting one of one's own.</summary>
        private Tuple<int, object> Comments(Call call)
        {
            var post = FindPost(call);
            if (post == null)
                return Failed(404, 120, "That post does not exist.");
            if (call.Method == "GET")
                return Paged(call, post.Comments.OrderByDescending(c => c.Created).ThenByDescending(c => c.Id), 20, Comment);
            if (call.Method == "DELETE")
            {
                var removed = post.Comments.RemoveAll(c => c.Id.ToString() == call.Route.Groups["sub"].Value && c.Username == call.User.Username);
                if (removed == 0)
                    return Failed(403, 123, "Only your own comments can be deleted.");
                _note("comment deleted: post " + post.Id + " by " + call.User.Username);
                return Ok(null);
            }
            var text = (call["comment"] ?? "").Trim();
            if (text.Length == 0)
                return Failed(400, 124, "A comment needs some text.");
            var comment = new Reply { Id = _store.NextId(), Username = call.User.Username, Text = text };
            post.Comments.Add(comment);
            _note("comment on post " + post.Id + " by " + call.User.Username + ": " + text);
            return Ok(new { records = new[] { Comment(comment) } });
        }

        private object Comment(Reply comment)
        {
            var author = _store.FindUser(comment.Username);
            return new
            {
                commentid = comment.Id.ToString(),
                comment = comment.Text,
                username = comment.Username,
                userId = author == null ? (long?)null : author.Id,
                avatarUrl = author == null || author.AvatarUrl == null ? Store.DefaultAvatar : author.AvatarUrl,
                created = comment.Created,
                entities = new object[0]
            };
        }

        /// <summary>The message goes out through the account the user linked: the microblog's status or the social network's wall.</summary>
        private Tuple<int, object> Share(Call call)
        {
            var post = FindPost(call);
            if (post == null)
                return Failed(404, 120, "That post does not exist.");
            var microblog = call.Route.Groups["kind"].Value == "twitter";
            var account = microblog ? _store.Data.Microblog.FirstOrDefault(a => a.Id == call.User.MicroblogId) : null;
            if (microblog ? account == null : call.User.FacebookId == null)
                return Failed(400, 125, "No account of that network is linked.");
            _note(microblog ? "microblog status by @" + account.ScreenName + ": " + call["message"] + " (post " + post.Id + ")"
                : "social network post by " + call.User.FacebookId + ": " + call["message"] + " (post " + post.Id + ")");
            return Ok(null);
        }

        /// <summary>A user in a list, with the signed-in user's follow state (flat and as its "user" object).</summary>
        private object Person(User user, User viewer)
        {
            // A pending request reads as following and requested together, as the app's models take it.
            var requested = user.FollowRequests.Contains(viewer.Username) ? 1 : 0;
            var following = viewer.Following.Contains(user.Username) ? 1 : requested;
            var avatar = user.AvatarUrl ?? Store.DefaultAvatar;
            return new
            {
                userId = user.Id,
                username = user.Username,
                avatarUrl = avatar,
                description = user.Description,
                location = user.Location,
                verified = 0,
                following = following,
                followRequested = requested,
                user = new { userId = user.Id, username = user.Username, avatarUrl = avatar, @private = user.Private ? 1 : 0, following = following, followRequested = requested }
            };
        }

        /// <summary>A post's likers or reposters, or a user's followers or followed.</summary>
        private Tuple<int, object> People(Call call)
        {
            IEnumerable<string> names;
            var kind = call.Route.Groups["kind"].Value;
            if (call.Route.Groups["of"].Value == "posts")
            {
                var post = _store.Data.Posts.FirstOrDefault(p => p.Id.ToString() == call.Route.Groups["id"].Value);
                if (post == null)
                    return Failed(404, 120, "That post does not exist.");
                names = kind == "likes" ? post.Likes : post.Reposts.Select(r => r.Username);
            }
            else
            {
                var user = _store.FindUser(long.Parse(call.Route.Groups["id"].Value));
                if (user == null)
                    return Failed(404, 110, "No such user.");
                names = kind == "following" ? user.Following : _store.Data.Users.Where(u => u.Following.Contains(user.Username)).Select(u => u.Username);
            }
            return Paged(call, names.Select(n => _store.FindUser(n)).Where(u => u != null).ToList(), 20, u => Person(u, call.User));
        }

        /// <summary>Following a user (a request when the account is private), or no longer following.</summary>
        private Tuple<int, object> Follow(Call call)
        {
            var user = _store.FindUser(long.Parse(call.Route.Groups["id"].Value));
            if (user == null)
                return Failed(404, 110, "No such user.");
            var me = call.User;
            if (call.Method == "DELETE")
            {
                me.Following.Remove(user.Username);
                user.FollowRequests.Remove(me.Username);
                _note("unfollowed: " + me.Username + " no longer follows " + user.Username);
                return Ok(null);
            }
            if (user == me || user.Blocked.Contains(me.Username))
            {
                _note("follow refused: " + me.Username + " -> " + user.Username);
                return Failed(403, 126, "You can't follow this user.");
            }
            if (user.Private && !me.Following.Contains(user.Username))
            {
                if (!user.FollowRequests.Contains(me.Username))
                    user.FollowRequests.Add(me.Username);
                _note("follow requested: " + me.Username + " -> " + user.Username);
                return Ok(null);
            }
            if (!me.Following.Contains(user.Username))
                me.Following.Add(user.Username);
            _note("followed: " + me.Username + " follows " + user.Username);
            return Ok(null);
        }
    }
}
