// Stand-in of the services the app talks to (not the real ones): the API server, the media host,
// the service's web pages and the microblog's and the social network's sign-in, on one loopback address. A request for https://HOST/path arrives as
// /HOST/path (the phone's SERVICES_SERVER setting); answers are computed from what the server holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class StandInServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private StandInServer(WebApplication app, Store store, string address)
        {
            _app = app;
            Store = store;
            Address = address;
        }

        public Store Store { get; private set; }

        public string Address { get; private set; }

        /// <summary>What the server did, one line an event (also written to the console).</summary>
        public List<string> Log { get; } = new List<string>();

        public static async Task<StandInServer> StartAsync(string url, Store store, bool console = true)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            // The media host takes an upload of any size.
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            var app = builder.Build();
            var server = new StandInServer(app, store, url);
            var api = new Api(store, server.Note);
            if (!console)
                server.Quiet = true;
            app.Run(api.HandleAsync);
            await app.StartAsync();
            return server;
        }

        private bool Quiet { get; set; }

        private void Note(string line)
        {
            lock (Log)
                Log.Add(line);
            if (!Quiet)
                Console.WriteLine(line);
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public static async Task Main(string[] args)
        {
            var url = "http://127.0.0.1:5000";
            string data = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--urls")
                    url = args[i + 1];
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            await using (var server = await StartAsync(url, Store.Load(data)))
            {
                Console.WriteLine("serving " + url + " (hosts as the first path segment); Ctrl+C stops");
                // The host stops on Ctrl+C or SIGTERM.
                await server._app.WaitForShutdownAsync();
            }
        }
    }

    /// <summary>The routes of the hosts the app's code names.</summary>
    internal sealed partial class Api
    {
        private readonly Store _store;
        private readonly Action<string> _note;
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions();

        public Api(Store store, Action<string> note)
        {
            _store = store;
            _note = note;
        }

        private sealed class Call
        {
            public string Method;
            public string Host;
            public string Path;
            public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
            public string ContentType;
            public string Self;
            public User User;
            public Match Route;
            public HttpContext Context;

            public string this[string name]
            {
                get
                {
                    string value;
                    return Fields.TryGetValue(name, out value) ? value : null;
                }
            }
        }

        public async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            var parts = request.Path.Value.TrimStart('/').Split(new[] { '/' }, 2);
            var call = new Call { Method = request.Method, Host = parts[0], Path = "/" + (parts.Length > 1 ? parts[1] : ""), Context = context };
            call.Self = request.Scheme + "://" + request.Host;
            foreach (var pair in request.Query)
                call.Fields[pair.Key] = pair.Value.ToString();
            using (var buffer = new MemoryStream())
            {
                await request.Body.CopyToAsync(buffer);
                call.Body = buffer.ToArray();
            }
            call.ContentType = request.ContentType ?? "";
            ReadFields(call);

            object reply;
            int status;
            lock (_store)
            {
                status = Route(call, out reply);
            }
            _note(call.Method + " " + call.Host + call.Path + request.QueryString + " -> " + status);
            context.Response.StatusCode = status;
            if (reply is byte[])
            {
                context.Response.ContentType = call.ContentType;
                await context.Response.Body.WriteAsync((byte[])reply);
            }
            else if (reply is string)
            {
                context.Response.ContentType = "application/x-www-form-urlencoded";
                await context.Response.WriteAsync((string)reply);
            }
            else if (reply != null)
            {
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonSerializer.Serialize(reply, Json));
            }
        }

        /// <summary>The fields of a form or of a JSON object body join the query's.</summary>
        private static void ReadFields(Call call)
        {
            if (call.Body.Length == 0)
                return;
            var text = System.Text.Encoding.UTF8.GetString(call.Body);
            if (call.ContentType.StartsWith("application/x-www-form-urlencoded"))
            {
                foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    call.Fields[Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
            else if (call.ContentType.StartsWith("application/json") || text.TrimStart().StartsWith("{"))
            {
                try
                {
                    using (var json = JsonDocument.Parse(text))
                    {
                        if (json.RootElement.ValueKind != JsonValueKind.Object)
                            return;
                        foreach (var property in json.RootElement.EnumerateObject())
                            call.Fields[property.Name] = property.Value.ValueKind == JsonValueKind.Null ? null
                                : property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                    }
                }
                catch (JsonException)
                {
                }
            }
        }

        private int Route(Call call, out object reply)
        {
            if (call.Host == "api.twitter.com" && call.Path == "/1.1/friends/ids.json")
                return MicroblogFriends(call, out reply);
            if (call.Host == "api.twitter.com")
                return Microblog(call, out reply);
            // The service's base host serves the channel icons, which the channels name by a path of the media host.
            if (call.Host.StartsWith("media.") || call.Host == "videoapp.example")
                return Media(call, out reply);
            if (call.Host.EndsWith("facebook.com"))
                return Facebook(call, out reply);
            if (call.Host.StartsWith("www."))
                return Site(call, out reply);
            if (!call.Host.StartsWith("api."))
            {
                reply = null;
                return 404;
            }

            string key = call.Context.Request.Headers["vine-session-id"];
            long userId = 0;
            var expired = !String.IsNullOrEmpty(key) && !_store.Sessions.TryGetValue(key, out userId);
            call.User = _store.FindUser(userId);

            var routes = new List<Tuple<string, Func<Call, Tuple<int, object>>>>
            {
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /users/authenticate$", SignIn),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /users/authenticate/twitter$", SignInWithMicroblog),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^DELETE /users/authenticate$", SignOut),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /users$", SignUp),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(GET|POST) /users/forgotPassword$", ForgotPassword),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /users/profiles/(\d+)$", Profile),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /users/(me|\d+)$", UpdateUser),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /timelines/graph$", Graph),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /timelines/users/(\d+)$", UserTimeline),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /users/(?<id>\d+)/notifications(?<requests>/followRequests)?$", Notifications),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /channels/featured$", Channels),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /posts/(?<id>\d+)$", SinglePost),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^DELETE /posts/(?<id>\d+)$", DeletePost),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(POST|DELETE) /posts/(?<id>\d+)/likes$", Like),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(POST /posts/(?<id>\d+)/repost|DELETE /posts/(?<id>\d+)/repost/(?<sub>\d+))$", Repost),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /posts/report/(?<id>\d+)$", ReportPost),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(GET|POST) /posts/(?<id>\d+)/comments$|^DELETE /posts/(?<id>\d+)/comments/(?<sub>\d+)$", Comments),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /posts/(?<id>\d+)/share/(?<kind>twitter|facebook)$", Share),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /(?<of>posts|users)/(?<id>\d+)/(?<kind>likes|reposts|followers|following)$", People),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(POST|DELETE) /users/(?<id>\d+)/followers$", Follow),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /timelines/channels/(\d+)/(popular|latest)$", ChannelTimeline),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /timelines/tags/([^/]+)$", TagTimeline),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /posts$", CreatePost),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /timelines/users/(?<id>\d+|me)/likes$", UserLikes),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(POST|DELETE) /users/(?<me>\d+)/blocked/(?<id>\d+)$", Block),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /users/(?<id>\d+)/complaints$", ReportUser),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^(PUT|DELETE) /users/(?<id>\d+)/followers/requests/(?<other>\d+)$", FollowRequest),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /timelines/(?<kind>popular|trending)$", Feed),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /users/search/(?<query>[^/]+)$", SearchUsers),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^GET /tags/search/(?<query>[^/]+)$", SearchTags),
                Tuple.Create<string, Func<Call, Tuple<int, object>>>(@"^POST /users/me/following/suggested/contacts/email/list$", MatchContacts),
            };
            foreach (var route in routes)
            {
                var match = Regex.Match(call.Method + " " + call.Path, route.Item1);
                if (!match.Success)
                    continue;
                call.Route = match;
                var open = route.Item2 == SignIn || route.Item2 == SignInWithMicroblog || route.Item2 == SignUp || route.Item2 == ForgotPassword;
                if (!open && expired)
                    return Fail(out reply, 401, 103, "Your session has expired. Please sign in again.");
                if (!open && call.User == null)
                    return Fail(out reply, 401, 100, "You are not signed in.");
                var result = route.Item2(call);
                reply = result.Item2;
                return result.Item1;
            }
            return Fail(out reply, 404, 404, "Not found.");
        }

        private static int Fail(out object reply, int status, int code, string error)
        {
            reply = new { code = code, success = false, data = (object)null, error = error };
            return status;
        }

        private static Tuple<int, object> Failed(int status, int code, string error)
        {
            object reply;
            return Tuple.Create(Fail(out reply, status, code, error), reply);
        }

        private static Tuple<int, object> Ok(object data)
        {
            return Tuple.Create(200, (object)new { code = (int?)null, success = true, data = data, error = "" });
        }

        private Tuple<int, object> Session(User user)
        {
            return Ok(new { key = _store.OpenSession(user), userId = user.Id, username = user.Username });
        }

        private Tuple<int, object> SignIn(Call call)
        {
            var name = call["username"];
            var user = _store.Data.Users.FirstOrDefault(u => String.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase)) ?? _store.FindUser(name);
            if (user == null || user.Password == null || user.Password != call["password"])
            {
                _note("sign-in refused for " + name);
                return Failed(401, 101, "That user name and password do not match.");
            }
            _note("signed in: " + user.Username);
            return Session(user);
        }

        private Tuple<int, object> SignInWithMicroblog(Call call)
        {
            var token = call["token"] ?? call["twitterOauthToken"];
            var id = call["id"] ?? call["twitterId"];
            Tuple<string, string> account;
            if (token == null || !_store.MicroblogTokens.TryGetValue(token, out account) || account.Item1 != id)
                return Failed(401, 102, "The microblog sign-in is not valid.");
            var user = _store.Data.Users.FirstOrDefault(u => u.MicroblogId == id);
            if (user == null)
                return Failed(404, 104, "No account is linked to this microblog account.");
            _note("signed in with the microblog: " + user.Username);
            return Session(user);
        }

        private Tuple<int, object> SignOut(Call call)
        {
            _store.Sessions.Remove(call.Context.Request.Headers["vine-session-id"]);
            _note("signed out: " + call.User.Username);
            return Ok(null);
        }

        /// <summary>A new account, by e-mail and password, or by a linked microblog account.</summary>
        private Tuple<int, object> SignUp(Call call)
        {
            var name = (call["username"] ?? "").Trim();
            var microblogId = call["twitterId"];
            if (name.Length == 0)
                return Failed(400, 105, "A user name is needed.");
            if (_store.FindUser(name) != null)
                return Failed(400, 106, "That user name is taken.");
            if (microblogId == null)
            {
                if (String.IsNullOrEmpty(call["email"]) || String.IsNullOrEmpty(call["password"]))
                    return Failed(400, 107, "An e-mail address and a password are needed.");
                if (_store.Data.Users.Any(u => String.Equals(u.Email, call["email"], StringComparison.OrdinalIgnoreCase)))
                    return Failed(400, 108, "That e-mail address is taken.");
            }
            else
            {
                Tuple<string, string> account;
                var token = call["twitterOAuthToken"] ?? call["twitterOauthToken"];
                if (token == null || !_store.MicroblogTokens.TryGetValue(token, out account) || account.Item1 != microblogId)
                    return Failed(401, 102, "The microblog sign-in is not valid.");
            }
            var user = new User
            {
                Id = _store.NextId(),
                Username = name,
                Email = call["email"],
                Password = call["password"],
                Phone = call["phoneNumber"] ?? "",
                Description = call["description"] ?? "",
                Location = call["location"] ?? "",
                MicroblogId = microblogId
            };
            _store.Data.Users.Add(user);
            _note("account created: " + user.Username + (microblogId == null ? " <" + user.Email + ">" : " (microblog " + microblogId + ")"));
            return Session(user);
        }

        private Tuple<int, object> ForgotPassword(Call call)
        {
            var email = call["email"];
            var user = _store.Data.Users.FirstOrDefault(u => email != null && String.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                return Failed(404, 109, "No account uses that e-mail address.");
            _note("password reset mail sent to " + user.Email);
            return Ok(null);
        }

        private Tuple<int, object> Profile(Call call)
        {
            var user = _store.FindUser(long.Parse(call.Route.Groups[1].Value));
            if (user == null)
                return Failed(404, 110, "No such user.");
            var self = user == call.User;
            return Ok(new
            {
                userId = user.Id,
                username = user.Username,
                avatarUrl = user.AvatarUrl ?? Store.DefaultAvatar,
                description = user.Description,
                location = user.Location,
                email = self ? user.Email : null,
                phoneNumber = self ? user.Phone : null,
                followerCount = _store.Data.Users.Count(u => u.Following.Contains(user.Username)),
                followingCount = user.Following.Count,
                following = call.User.Following.Contains(user.Username) || user.FollowRequests.Contains(call.User.Username) ? 1 : 0,
                followRequested = user.FollowRequests.Contains(call.User.Username) ? 1 : 0,
                followApprovalPending = 0,
                blocking = call.User.Blocked.Contains(user.Username) ? 1 : 0,
                verified = 0,
                @private = user.Private ? 1 : 0,
                explicitContent = user.ExplicitContent ? 1 : 0,
                postCount = _store.Data.Posts.Count(p => p.Username == user.Username),
                likeCount = _store.Data.Posts.Count(p => p.Likes.Contains(user.Username)),
                twitterConnected = user.MicroblogId != null,
                facebookConnected = user.FacebookId != null
            });
        }

        /// <summary>The signed-in user's profile fields, avatar or linked accounts, as sent.</summary>
        private Tuple<int, object> UpdateUser(Call call)
        {
            var target = call.Route.Groups[1].Value;
            if (target != "me" && target != call.User.Id.ToString())
                return Failed(403, 111, "Only your own account can be changed.");
            var user = call.User;
            var taken = call["username"] == null ? null : _store.FindUser(call["username"]);
            if (taken != null && taken != user)
                return Failed(400, 106, "That user name is taken.");
            if (call["avatarUrl"] != null)
                user.AvatarUrl = call["avatarUrl"];
            if (call["username"] != null)
                _store.Rename(user, call["username"]);
            if (call["description"] != null)
                user.Description = call["description"];
            if (call["location"] != null)
                user.Location = call["location"];
            if (call["email"] != null)
                user.Email = call["email"];
            if (call["phoneNumber"] != null)
                user.Phone = call["phoneNumber"];
            if (call["isPrivate"] != null)
                user.Private = call["isPrivate"] == "true";
            if (call["explicitContent"] != null)
                user.ExplicitContent = call["explicitContent"] == "1";
            if (call.Fields.ContainsKey("twitterId"))
                user.MicroblogId = call["twitterId"] == @"\s" ? null : call["twitterId"];
            if (call.Fields.ContainsKey("facebookId"))
                user.FacebookId = call["facebookId"];
            _note("account updated: " + user.Username + " (" + String.Join(", ", call.Fields.Keys) + ")");
            return Ok(new { avatarUrl = user.AvatarUrl });
        }

        private Tuple<int, object> Graph(Call call)
        {
            var shown = call.User.Following.Concat(new[] { call.User.Username }).ToList();
            return Timeline(call, _store.Data.Posts.Where(p => shown.Contains(p.Username) || p.Reposts.Any(r => shown.Contains(r.Username))));
        }

        private Tuple<int, object> UserTimeline(Call call)
        {
            var user = _store.FindUser(long.Parse(call.Route.Groups[1].Value));
            return Timeline(call, _store.Data.Posts.Where(p => user != null && p.Username == user.Username));
        }

        /// <summary>A page of posts, newest first.</summary>
        private Tuple<int, object> Timeline(Call call, IEnumerable<Post> posts)
        {
            return Paged(call, posts.OrderByDescending(p => p.Created), 20, p => Record(p, call.User));
        }

        private object Record(Post post, User viewer)
        {
            var author = _store.FindUser(post.Username);
            return new
            {
                postId = post.Id,
                userId = author == null ? (long?)null : author.Id,
                username = post.Username,
                avatarUrl = author == null || author.AvatarUrl == null ? Store.DefaultAvatar : author.AvatarUrl,
                description = post.Description,
                thumbnailUrl = post.ThumbnailUrl,
                videoUrl = post.VideoUrl,
                videoLowURL = post.VideoUrl,
                created = post.Created,
                liked = post.Likes.Contains(viewer.Username) ? 1 : 0,
                @private = author != null && author.Private ? 1 : 0,
                verified = 0,
                explicitContent = 0,
                promoted = 0,
                entities = Entities(post.Description),
                likes = new { count = post.Likes.Count, records = post.Likes.Select(name => new { username = name, likeid = _store.FindUser(name).Id }) },
                shareUrl = "https://videoclips.example/v/" + post.Id,
                myRepostId = post.Reposts.Where(r => r.Username == viewer.Username).Select(r => r.Id).FirstOrDefault(),
                comments = new { count = post.Comments.Count, records = post.Comments.OrderByDescending(c => c.Created).Take(5).Select(Comment) },
                reposts = new { count = post.Reposts.Count, records = post.Reposts.Select(r => new { username = r.Username }) }
            };
        }

        private Tuple<int, object> Channels(Call call)
        {
            var records = _store.Data.Channels.Where(c => c.Featured).Select(c => new { channelId = c.Id, channel = c.Name, retinaIconUrl = c.IconUrl, fontColor = c.FontColor, backgroundColor = c.BackgroundColor }).ToList();
            return Ok(new { count = records.Count, records = records });
        }

        /// <summary>The media host: an upload is kept under a new name, which comes back as X-Upload-Key, and served from there.</summary>
        private int Media(Call call, out object reply)
        {
            reply = null;
            if (call.Method == "PUT")
            {
                if (_store.Data.RefuseUploads > 0)
                    return RefuseUpload(call);
                var path = "/files/" + Guid.NewGuid().ToString("N") + Path.GetExtension(call.Path);
                _store.Media[path] = Tuple.Create(call.ContentType, call.Body);
                call.Context.Response.Headers["X-Upload-Key"] = call.Self + "/" + call.Host + path;
                _note("upload kept: " + call.Host + path + " (" + call.Body.Length + " bytes)");
                return 200;
            }
            Tuple<string, byte[]> media;
            if (call.Method != "GET" || !_store.Media.TryGetValue(call.Path, out media))
                return 404;
            call.ContentType = media.Item1;
            reply = media.Item2;
            return 200;
        }

        /// <summary>The microblog's sign-in stand-in: xAuth gives tokens for an account's name and password; users/show answers for a token.</summary>
        private int Microblog(Call call, out object reply)
        {
            reply = null;
            // Only the account's name and password are checked here. The real xAuth endpoint also
            // needs a request signed with OAuth 1.0a by an app that is allowed xAuth, with
            // x_auth_mode set to client_auth, and this stub looks at neither.
            if (call.Method == "POST" && call.Path == "/oauth/access_token")
            {
                var name = call["x_auth_username"];
                var account = _store.Data.Microblog.FirstOrDefault(a => String.Equals(a.ScreenName, name, StringComparison.OrdinalIgnoreCase));
                if (account == null || account.Password != call["x_auth_password"])
                {
                    reply = new { errors = new[] { new { code = 32, message = "Could not authenticate you." } } };
                    return 401;
                }
                var token = account.Id + "-" + Guid.NewGuid().ToString("N");
                var secret = Guid.NewGuid().ToString("N");
                _store.MicroblogTokens[token] = Tuple.Create(account.Id, secret);
                reply = "oauth_token=" + token + "&oauth_token_secret=" + secret + "&user_id=" + account.Id + "&screen_name=" + account.ScreenName;
                return 200;
            }
            if (call.Method == "GET" && call.Path == "/1.1/users/show.json")
            {
                // Only the oauth_token value is read from the Authorization header. The signature,
                // consumer key and nonce are never verified, while the real endpoint refuses a
                // request whose OAuth signature does not check out.
                var signed = Regex.Match((string)call.Context.Request.Headers["Authorization"] ?? "", "oauth_token=\"([^\"]+)\"");
                Tuple<string, string> holder;
                if (!signed.Success || !_store.MicroblogTokens.TryGetValue(Uri.UnescapeDataString(signed.Groups[1].Value), out holder))
                {
                    reply = new { errors = new[] { new { code = 89, message = "Invalid or expired token." } } };
                    return 401;
                }
                // The account is looked up by user_id alone, while the real users/show also
                // accepts screen_name.
                var account = _store.Data.Microblog.FirstOrDefault(a => a.Id == call["user_id"]);
                if (account == null)
                {
                    reply = new { errors = new[] { new { code = 50, message = "User not found." } } };
                    return 404;
                }
                // The real answer is a full user object with many more fields, but this one
                // carries only these three.
                reply = new { id_str = account.Id, name = account.Name, screen_name = account.ScreenName };
                return 200;
            }
            return 404;
        }
    }
}
