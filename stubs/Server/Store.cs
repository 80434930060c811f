// Stand-in of the services the app talks to (not the real ones): what the server holds, in memory,
// started from a data file of users, microblog accounts, posts, follows and channels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public sealed class User
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; } = "";
        public string Description { get; set; } = "";
        public string Location { get; set; } = "";
        public string AvatarUrl { get; set; }
        public bool Private { get; set; }
        public bool ExplicitContent { get; set; }
        public string MicroblogId { get; set; }
        public string FacebookId { get; set; }
        public List<string> Following { get; set; } = new List<string>();
        public List<string> Blocked { get; set; } = new List<string>();
        public List<string> FollowRequests { get; set; } = new List<string>();
    }

    public sealed class MicroblogAccount
    {
        public string Id { get; set; }
        public string ScreenName { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        /// <summary>The ids of the microblog accounts this one follows.</summary>
        public List<string> Friends { get; set; } = new List<string>();
    }

    public sealed class Post
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Description { get; set; } = "";
        public string ThumbnailUrl { get; set; }
        public string VideoUrl { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
        public int? Channel { get; set; }
        public List<string> Likes { get; set; } = new List<string>();
        public List<Reply> Comments { get; set; } = new List<Reply>();
        public List<Reply> Reposts { get; set; } = new List<Reply>();
    }

    /// <summary>A comment on a post, or a repost of it (no text).</summary>
    public sealed class Reply
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Text { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
    }

    public sealed class Channel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string IconUrl { get; set; } = "";
        public string FontColor { get; set; } = "ffffff";
        public string BackgroundColor { get; set; } = "00a478";
        public bool Featured { get; set; } = true;
    }

    /// <summary>What the data file holds; every list may be left out.</summary>
    public sealed class Data
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<MicroblogAccount> Microblog { get; set; } = new List<MicroblogAccount>();
        public List<Post> Posts { get; set; } = new List<Post>();
        public List<Channel> Channels { get; set; } = new List<Channel>();

        /// <summary>How many uploads the media host refuses before it keeps them again.</summary>
        public int RefuseUploads { get; set; }
        public List<SocialAccount> SocialNetwork { get; set; } = new List<SocialAccount>();
    }

    /// <summary>The server's state: the data, the sessions and tokens it gave out, the uploads it keeps.</summary>
    public sealed class Store
    {
        public const string DefaultAvatar = "https://media.videoclips.example/avatars/default.png";
        public const string MediaFiles = "https://media.videoclips.example/files/";

        private long _nextId = 1000;

        public Store(Data data)
        {
            Data = data;
            foreach (var user in data.Users.Where(u => u.Id == 0))
                user.Id = NextId();
            foreach (var post in data.Posts.Where(p => p.Id == 0))
                post.Id = NextId();
            // The service's posts always carry a thumbnail and a video: the media folder's placeholders where the data names none.
            foreach (var post in data.Posts)
            {
                post.ThumbnailUrl = post.ThumbnailUrl ?? MediaFiles + "placeholder.png";
                post.VideoUrl = post.VideoUrl ?? MediaFiles + "placeholder.mp4";
            }
            foreach (var reply in data.Posts.SelectMany(p => p.Comments.Concat(p.Reposts)).Where(r => r.Id == 0))
                reply.Id = NextId();
        }

        public static Store Load(string path)
        {
            var data = path == null ? new Data() : JsonSerializer.Deserialize<Data>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var store = new Store(data);
            // The files of a "media" folder beside the data file are served as the media host's /files/NAME.
            var media = path == null ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "media");
            if (media != null && Directory.Exists(media))
            {
                foreach (var file in Directory.GetFiles(media))
                    store.Media["/files/" + Path.GetFileName(file)] = Tuple.Create(file.EndsWith(".mp4") ? "video/mp4" : "image/png", File.ReadAllBytes(file));
            }
            return store;
        }

        public Data Data { get; private set; }

        /// <summary>Session key → user id.</summary>
        public Dictionary<string, long> Sessions { get; } = new Dictionary<string, long>();

        /// <summary>Microblog access token → account id (and its secret).</summary>
        public Dictionary<string, Tuple<string, string>> MicroblogTokens { get; } = new Dictionary<string, Tuple<string, string>>();

        /// <summary>Uploads by path: content type and bytes.</summary>
        public Dictionary<string, Tuple<string, byte[]>> Media { get; } = new Dictionary<string, Tuple<string, byte[]>>();

        public long NextId()
        {
            return ++_nextId;
        }

        public User FindUser(string name)
        {
            return Data.Users.FirstOrDefault(u => String.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));
        }

        public User FindUser(long id)
        {
            return Data.Users.FirstOrDefault(u => u.Id == id);
        }

        public string OpenSession(User user)
        {
            var key = Guid.NewGuid().ToString("N");
            Sessions[key] = user.Id;
            return key;
        }

        /// <summary>A user's new name; the follows, blocks, requests, posts, likes and replies that name the user move with it.</summary>
        public void Rename(User user, string name)
        {
            var old = user.Username;
            Func<string, string> moved = n => String.Equals(n, old, StringComparison.OrdinalIgnoreCase) ? name : n;
            foreach (var other in Data.Users)
            {
                other.Following = other.Following.Select(moved).ToList();
                other.Blocked = other.Blocked.Select(moved).ToList();
                other.FollowRequests = other.FollowRequests.Select(moved).ToList();
            }
            foreach (var post in Data.Posts)
            {
                post.Username = moved(post.Username);
                post.Likes = post.Likes.Select(moved).ToList();
                foreach (var reply in post.Comments.Concat(post.Reposts))
                    reply.Username = moved(reply.Username);
            }
            user.Username = name;
        }
    }
}
