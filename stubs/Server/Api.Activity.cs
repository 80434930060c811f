// Stand-in of the services the app talks to (not the real ones): a user's activity (what others did
// to the user and the user's posts) and follow requests, the popular and trending feeds, the user and
// tag search, and finding accounts from the phone's contacts and from the microblog's friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Server
{
    internal sealed partial class Api
    {
        /// <summary>When the server first saw a like or a follow (they carry no time of their own).</summary>
        private readonly Dictionary<string, DateTime> _noticed = new Dictionary<string, DateTime>();

        private DateTime Noticed(string key)
        {
            DateTime time;
            if (!_noticed.TryGetValue(key, out time))
                _noticed[key] = time = DateTime.UtcNow;
            return time;
        }

        private object Activity(int type, User who, Post post, DateTime created, string body)
        {
            return new
            {
                notificationTypeId = type,
                userId = who.Id,
                avatarUrl = who.AvatarUrl ?? Store.DefaultAvatar,
                postId = post == null ? 0 : post.Id,
                thumbnailUrl = post == null ? null : post.ThumbnailUrl,
                created = created,
                body = body
            };
        }

        /// <summary>The user's activity, newest first (follows, likes, comments, reposts, mentions by others), or the follow requests.</summary>
        private Tuple<int, object> Notifications(Call call)
        {
            var user = _store.FindUser(long.Parse(call.Route.Groups["id"].Value));
            if (user != call.User)
                return Failed(403, 113, "Only your own activity can be read.");
            if (call.Route.Groups["requests"].Success)
                return Paged(call, user.FollowRequests.Select(n => _store.FindUser(n)).Where(u => u != null).Reverse().ToList(), 20,
                    u => Activity(13, u, null, Noticed("request " + u.Username + " " + user.Username), u.Username + " wants to follow you"));
            var items = new List<Tuple<DateTime, Func<object>>>();
            Action<DateTime, Func<object>> add = (time, record) => items.Add(Tuple.Create(time, record));
            var mention = new Regex(@"(^|\W)@" + Regex.Escape(user.Username) + @"\b", RegexOptions.IgnoreCase);
            foreach (var other in _store.Data.Users.Where(u => u != user))
            {
                var who = other;
                if (who.Following.Contains(user.Username))
                {
                    var time = Noticed("follow " + who.Username + " " + user.Username);
                    add(time, () => Activity(1, who, null, time, who.Username + " followed you"));
                }
            }
            foreach (var post in _store.Data.Posts)
            {
                var p = post;
                var mine = p.Username == user.Username;
                if (mine)
                {
                    foreach (var name in p.Likes.Where(n => n != user.Username))
                    {
                        var who = _store.FindUser(name);
                        var time = Noticed("like " + name + " " + p.Id);
                        if (who != null)
                            add(time, () => Activity(2, who, p, time, who.Username + " liked your post"));
                    }
                    foreach (var repost in p.Reposts.Where(r => r.Username != user.Username))
                    {
                        var who = _store.FindUser(repost.Username);
                        var time = repost.Created;
                        if (who != null)
                            add(time, () => Activity(4, who, p, time, who.Username + " reposted your post"));
                    }
                }
                foreach (var comment in p.Comments.Where(c => c.Username != user.Username && (mine || mention.IsMatch(c.Text))))
                {
                    var who = _store.FindUser(comment.Username);
                    var c = comment;
                    if (who != null)
                        add(c.Created, () => Activity(mine ? 3 : 5, who, p, c.Created, who.Username + (mine ? " commented on your post: " : " mentioned you: ") + c.Text));
                }
                var author = _store.FindUser(p.Username);
                if (!mine && author != null && mention.IsMatch(p.Description))
                    add(p.Created, () => Activity(5, author, p, p.Created, author.Username + " mentioned you: " + p.Description));
            }
            return Paged(call, items.OrderByDescending(i => i.Item1).ToList(), 20, i => i.Item2());
        }

        /// <summary>A follow request approved (the requester now follows) or declined.</summary>
        private Tuple<int, object> FollowRequest(Call call)
        {
            var requester = _store.FindUser(long.Parse(call.Route.Groups["other"].Value));
            if (call.Route.Groups["id"].Value != call.User.Id.ToString())
                return Failed(403, 113, "Only your own follow requests can be answered.");
            if (requester == null || !call.User.FollowRequests.Remove(requester.Username))
                return Failed(404, 114, "No such follow request.");
            if (call.Method == "PUT" && !requester.Following.Contains(call.User.Username))
                requester.Following.Add(call.User.Username);
            _note("follow request " + (call.Method == "PUT" ? "approved: " : "declined: ") + requester.Username + " -> " + call.User.Username);
            return Ok(null);
        }

        /// <summary>The #tags of a text, without the #, in lower case.</summary>
        private static IEnumerable<string> Tags(string text)
        {
            return Regex.Matches(text, @"#(\w+)").Select(m => m.Groups[1].Value.ToLowerInvariant());
        }

        /// <summary>The #tags of a text, where they stand in it.</summary>
        private static object[] Entities(string text)
        {
            return Regex.Matches(text, @"#(\w+)").Select(m => (object)new { type = "tag", title = m.Groups[1].Value, range = new[] { m.Index, m.Index + m.Length } }).ToArray();
        }

        /// <summary>Most liked, reposted and commented first, then newest.</summary>
        private static IEnumerable<Post> ByPopularity(IEnumerable<Post> posts)
        {
            return posts.OrderByDescending(p => p.Likes.Count + p.Reposts.Count + p.Comments.Count).ThenByDescending(p => p.Created);
        }

        /// <summary>Popular: every post; trending: those of the week up to the newest post.</summary>
        private Tuple<int, object> Feed(Call call)
        {
            var posts = _store.Data.Posts.AsEnumerable();
            if (call.Route.Groups["kind"].Value == "trending" && _store.Data.Posts.Count > 0)
            {
                var newest = _store.Data.Posts.Max(p => p.Created);
                posts = posts.Where(p => p.Created > newest.AddDays(-7));
            }
            return Paged(call, ByPopularity(posts), 20, p => Record(p, call.User));
        }

        /// <summary>Users whose name holds the query (in any case), by name.</summary>
        private Tuple<int, object> SearchUsers(Call call)
        {
            var query = Uri.UnescapeDataString(call.Route.Groups["query"].Value);
            var found = _store.Data.Users.Where(u => u.Username.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(u => u.Username);
            return Paged(call, found.ToList(), 20, u => Person(u, call.User));
        }

        /// <summary>The #tags of the posts that hold the query (in any case), by name.</summary>
        private Tuple<int, object> SearchTags(Call call)
        {
            var query = Uri.UnescapeDataString(call.Route.Groups["query"].Value);
            var tags = _store.Data.Posts.SelectMany(p => Tags(p.Description)).Distinct().OrderBy(t => t).ToList();
            return Paged(call, tags.Where(t => t.Contains(query.ToLowerInvariant())).ToList(), 20, t => new { tagId = tags.IndexOf(t) + 1, tag = t });
        }

        private static string Digits(string phone)
        {
            return new string((phone ?? "").Where(Char.IsDigit).ToArray());
        }

        /// <summary>The accounts whose phone number is one of the contacts' numbers.</summary>
        private Tuple<int, object> MatchContacts(Call call)
        {
            var numbers = new List<string>();
            using (var contacts = JsonDocument.Parse(call["contacts"] ?? "[]"))
                foreach (var contact in contacts.RootElement.EnumerateArray())
                {
                    JsonElement number;
                    if (contact.TryGetProperty("phoneNumber", out number) && number.ValueKind == JsonValueKind.String && Digits(number.GetString()).Length > 0)
                        numbers.Add(Digits(number.GetString()));
                }
            var found = _store.Data.Users.Where(u => u != call.User && numbers.Contains(Digits(u.Phone))).ToList();
            _note("contacts matched for " + call.User.Username + ": " + numbers.Count + " numbers, " + found.Count + " accounts (" + String.Join(", ", found.Select(u => u.Username)) + ")");
            return Ok(found.Select(u => Person(u, call.User)).ToList());
        }

        /// <summary>
        /// The microblog's friends list as the app asks for it (with its session, not the microblog's
        /// signing): the accounts linked to the friends of the user's linked microblog account.
        /// </summary>
        private int MicroblogFriends(Call call, out object reply)
        {
            long userId;
            var user = _store.Sessions.TryGetValue((string)call.Context.Request.Headers["vine-session-id"] ?? "", out userId) ? _store.FindUser(userId) : null;
            var account = user == null ? null : _store.Data.Microblog.FirstOrDefault(a => a.Id == user.MicroblogId);
            if (account == null)
            {
                reply = new { errors = new[] { new { code = 215, message = "Bad authentication data." } } };
                return 400;
            }
            var found = _store.Data.Users.Where(u => u.MicroblogId != null && account.Friends.Contains(u.MicroblogId)).ToList();
            _note("microblog friends of @" + account.ScreenName + " on the service: " + String.Join(", ", found.Select(u => u.Username)));
            reply = Ok(found.Select(u => Person(u, user)).ToList()).Item2;
            return 200;
        }
    }
}
