/*
 * Drives the app through a scripted phone session against a freshly started server, covering the
 * home feed, likes and reposts, comments, the post menu, user lists and a post opened by its id.
 * Each test first seeds extra posts, replies or users straight into server.Store.Data. It then
 * acts with phone.Do and waits with phone.WaitFor, and at the end checks both the screen dump and
 * the lines the server wrote to server.Log. Count and Gone read the screen as one element per line
 * and skip lines ending in [hidden], so a hidden element counts as gone. Where a test reopens the
 * app, it starts the new session from the phone.Store value kept from the first one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>The home feed, what is done to a post, the user lists and a single post, through the pages.</summary>
    public class PostJobsTests
    {
        /// <summary>The lines of the screen that show the text (hidden elements aside).</summary>
        private static int Count(string screen, string text)
        {
            // Splits the dump into lines and counts those holding the text whose trimmed end is
            // not the [hidden] marker; for example the lines a "x" and b "x" [hidden] give 1.
            return screen.Split('\n').Count(l => l.Contains(text) && !l.TrimEnd().EndsWith("[hidden]"));
        }

        /// <summary>Looks again until the screen no longer shows the text.</summary>
        private static void Gone(PhoneSession phone, string text)
        {
            // Hands WaitFor a predicate, so the screen is read again until no visible line holds
            // the text; a line that only turned [hidden] already satisfies it.
            phone.WaitFor(screen => Count(screen, text) == 0, "drop " + text);
        }

        /// <summary>
        /// The id comes from Store.NextId and the date lies minutesAgo minutes in the past, so a
        /// larger value makes an older post: with i running from 1 to 24, "clip 1" is the newest
        /// and "clip 24" the oldest.
        /// </summary>
        private static Post AddPost(StandInServer server, string user, string text, int minutesAgo = 0)
        {
            var post = new Post { Id = server.Store.NextId(), Username = user, Description = text, Created = DateTime.UtcNow.AddMinutes(-minutesAgo) };
            server.Store.Data.Posts.Add(post);
            return post;
        }

        [Fact]
        public async Task TheHomeFeedPagesRefreshesAndKeepsTheMuteSetting()
        {
            await using (var server = await Services.StartAsync())
            {
                // Twenty-four posts, one minute apart, are more than one feed page holds: the
                // first page shows 20 of them, and "clip 24" can only appear once page 2 is
                // fetched.
                for (var i = 1; i <= 24; i++)
                    AddPost(server, "bob", "clip " + i, i);
                string store;
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    // The store is kept so that a later session can start from the same saved
                    // state and show whether the mute setting lasted.
                    store = phone.Store;
                    phone.WaitFor("\"clip 1\"");
                    // Only 20 of the 24 clips are visible before any scrolling, which fixes the
                    // size of the first page.
                    Assert.Equal(20, Count(phone.Screen, "\"clip "));

                    phone.Do("scroll ListOfPosts");
                    // The oldest clip must show alongside a post from the seeded data, and the log
                    // must hold the request for page 2.
                    Assert.Contains("\"Waves\"", phone.WaitFor("\"clip 24\""));
                    Assert.Contains("GET api.vineapp.com/timelines/graph?page=2 -> 200", server.Log);

                    // The player has to report Playing before mute is pressed; after that the
                    // button must offer unmute and the player must report muted.
                    phone.Do("tap VideoPanel#25");
                    phone.WaitFor("market.mp4 Playing");
                    phone.Do("tap btnMute");
                    Assert.Contains("btnMute (Button) \"unmute\"", phone.Screen);
                    Assert.Contains("market.mp4 Playing muted", phone.Screen);

                    // This post is added after the feed has loaded, so it can only appear if
                    // pulling the list fetches the feed again.
                    AddPost(server, "bob", "fresh clip");
                    phone.Do("pull ListOfPosts");
                    phone.WaitFor("fresh clip");
                }
                // A fresh session over the saved store still showing unmute shows that the mute
                // choice was stored and did not live only in the first session.
                using (var phone = new PhoneSession(store, server.Url()))
                    Assert.Contains("btnMute (Button) \"unmute\"", phone.WaitFor("btnMute"));
            }
        }

        [Fact]
        public async Task LikesAndRepostsChangeThePostAndReachTheServer()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = AccountJobsTests.SignedIn(server))
            {
                // The post starts out liked, so the first like tap unlikes it; waiting after each
                // tap keeps the four server calls in the order the log check expects.
                phone.WaitFor("\"likes this\"");
                phone.Do("tap like");
                Gone(phone, "\"likes this\"");
                phone.Do("tap repost");
                Assert.Contains("\"1 repost\"", phone.WaitFor("1 repost"));
                phone.Do("tap like");
                Assert.Contains("\"likes this\"", phone.WaitFor("likes this"));
                phone.Do("tap repost");
                Gone(phone, "1 repost");

                // Keeps the like and repost lines that are not request lines (those contain " ->
                // ") and requires exactly these four events, in this order.
                Assert.Equal(new[] { "unliked: ann post 1004", "reposted: ann post 1004", "liked: ann post 1004", "repost undone: ann post 1004" },
                    server.Log.Where(l => l.Contains("like") || l.Contains("repost")).Where(l => !l.Contains(" -> ")));
            }
        }

        [Fact]
        public async Task CommentsArePagedPostedAndDeleted()
        {
            await using (var server = await Services.StartAsync())
            {
                // Twenty replies, each a minute older than the last, go onto the seeded post; the
                // feed must then offer the older-comments link whose count is waited for.
                var market = server.Store.Data.Posts.First(p => p.Description == "Morning at the market");
                for (var i = 1; i <= 20; i++)
                    market.Comments.Add(new Reply { Id = server.Store.NextId(), Username = "bob", Text = "note " + i, Created = DateTime.UtcNow.AddMinutes(-i) });
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    // The first batch of older comments reaches note 19 but not note 20; tapping
                    // OlderComments loads the rest and hides that link, as its [hidden] line
                    // shows.
                    phone.WaitFor("See 16 older comments");
                    phone.Do("tap See 16 older comments");
                    phone.WaitFor("\"note 19\"");
                    Assert.DoesNotContain("note 20", phone.Screen);
                    phone.Do("tap OlderComments");
                    Assert.Contains("OlderComments (TextBlock) \"older comments\" [hidden]", phone.WaitFor("\"note 20\""));

                    // appbar post is pressed once before the text is typed and once after it; the
                    // new comment must then show with exactly one visible delete link.
                    phone.Do("appbar post");
                    phone.Do("type CommentText Nice light");
                    phone.Do("appbar post");
                    phone.WaitFor("\"Nice light\"");
                    Assert.Equal(1, Count(phone.Screen, "DeleteComment (TextBlock) \"delete\""));
                    phone.Do("tap DeleteComment");
                    Gone(phone, "Nice light");
                }
                // The log must hold only the add and the delete of the new comment, in that order;
                // the twenty replies written straight into the store leave no log line.
                Assert.Equal(new[] { "comment on post " + market.Id + " by ann: Nice light", "comment deleted: post " + market.Id + " by ann" },
                    server.Log.Where(l => l.StartsWith("comment")));
            }
        }

        [Fact]
        public async Task ThePostMenuDeletesAfterConfirmingReportsAndShares()
        {
            await using (var server = await Services.StartAsync())
            {
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    phone.WaitFor("\"Waves\"");
                    // The first post's menu must have no delete item; report and the microblog
                    // share each end in a message box that the ok step closes.
                    phone.Do("tap MenuButton");
                    Assert.DoesNotContain("\"delete\"", phone.Screen);
                    phone.Do("tap report");
                    Assert.Contains("Post reported.", phone.WaitFor("?"));
                    phone.Do("ok");
                    phone.Do("tap MenuButton");
                    phone.Do("tap share on microblog");
                    phone.Do("appbar share");
                    // The microblog share fails with Unable to post, and after ok the app bar
                    // still offers share, so the share page stays open until back is pressed.
                    Assert.Contains("Unable to post", phone.WaitFor("?"));
                    Assert.Contains("app bar: [share]", phone.Do("ok"));
                    phone.Do("back");

                    phone.Do("tap MenuButton#2");
                    phone.Do("tap delete");
                    Assert.Contains("Delete this post?", phone.Screen);
                    // Cancelling the confirmation has to leave the post in place; only the second
                    // delete, answered with ok, removes it.
                    phone.Do("cancel");
                    phone.Do("tap MenuButton#2");
                    phone.Do("tap delete");
                    phone.Do("ok");
                    Gone(phone, "\"Waves\"");
                }
                // A second session, given another user name, shares the first post on the social
                // network with a typed description; reaching the main page shows the share
                // finished.
                using (var phone = AccountJobsTests.SignedIn(server, null, "bob"))
                {
                    phone.WaitFor("Morning at the market");
                    phone.Do("tap MenuButton");
                    phone.Do("tap share on social network");
                    phone.Do("type Description Fresh bread");
                    phone.Do("appbar share");
                    phone.WaitFor("page VineMainPage");
                }
                Assert.Contains("post reported: 1004 by ann", server.Log);
                // Assert.Single proves the delete reached the server only once, so the cancelled
                // first attempt sent nothing.
                Assert.Single(server.Log, l => l.StartsWith("post deleted: 1005 by ann"));
                Assert.Contains("social network post by 7002: Fresh bread (post 1004)", server.Log);
            }
        }

        [Fact]
        public async Task UserListsPageAndFollowFromARow()
        {
            await using (var server = await Services.StartAsync())
            {
                var market = server.Store.Data.Posts.First(p => p.Description == "Morning at the market");
                // Fourteen new users like the seeded post, which then shows 15 people; the list
                // pages hold 10 rows, as the page=2&size=10 request below shows.
                for (var i = 1; i <= 14; i++)
                {
                    server.Store.Data.Users.Add(new User { Id = server.Store.NextId(), Username = "fan" + i });
                    market.Likes.Add("fan" + i);
                }
                // The first new user blocks the signed-in account and is private, so following
                // that row has to fail with a network error and leave its requested button hidden.
                server.Store.FindUser("fan1").Blocked.Add("ann");
                server.Store.FindUser("fan1").Private = true;
                string store;
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    store = phone.Store;
                    phone.WaitFor("15 people");
                    phone.Do("tap 15 people");
                    phone.WaitFor("\"fan9\"");
                    Assert.DoesNotContain("fan10", phone.Screen);
                    phone.Do("scroll ListOfUsers");
                    phone.WaitFor("\"fan14\"");
                    // A second scroll past the last row must not ask for a third page: one page-2
                    // request is allowed and no page-3 request.
                    phone.Do("scroll ListOfUsers");
                    Assert.Single(server.Log, l => l.Contains("/likes?page=2&size=10"));
                    Assert.DoesNotContain(server.Log, l => l.Contains("/likes?page=3"));
                    // Back from a row's profile the list holds page 1 again, and pages on from there.
                    phone.Do("tap fan3");
                    phone.WaitFor("page VineProfilePage");
                    phone.Do("back");
                    // Coming back from a profile resets the list to page 1, so the fourteenth row
                    // must be gone before scrolling brings it back.
                    Gone(phone, "\"fan14\"");
                    phone.Do("scroll ListOfUsers");
                    phone.WaitFor("\"fan14\"");

                    // The first follow button belongs to the refusing row; after the error box all
                    // 14 rows must still show the plus button.
                    phone.Do("tap FollowButton");
                    Assert.Contains("network error", phone.Screen);
                    phone.Do("ok");
                    Assert.Equal(14, Count(phone.Screen, "FollowButton (TextBlock) \"+\""));
                    // Cuts the dump down to the part between the first and second fan rows, so the
                    // hidden requested button is checked on the refused row only.
                    Assert.Contains("RequestedButton (TextBlock) \"requested\" [hidden]", phone.Screen.Split("\"fan1\"")[1].Split("\"fan2\"")[0]);
                    phone.Do("tap FollowButton#2");
                    Assert.Contains("FollowingButton (TextBlock) \"following\"", phone.WaitFor("\"following\""));
                    phone.Do("tap FollowingButton");
                    Gone(phone, "\"following\"");
                }
                // A new session opens a profile by its address; the signed-in account must appear
                // in that profile's followers list.
                using (var phone = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=1002"))
                {
                    phone.WaitFor("\"followers\"");
                    phone.Do("tap followers");
                    Assert.Contains("\"ann\"", phone.WaitFor("\"Followers\""));
                }
                // Leaves out request lines (those holding " api.") and requires the refusal, the
                // follow and the unfollow, in that order.
                Assert.Equal(new[] { "follow refused: ann -> fan1", "followed: ann follows fan2", "unfollowed: ann no longer follows fan2" },
                    server.Log.Where(l => l.Contains("follow") && !l.Contains(" api.")));
            }
        }

        [Fact]
        public async Task APostOpenedByItsIdShowsThatPostWithItsActions()
        {
            await using (var server = await Services.StartAsync())
            {
                // The session opens straight on one post by its id: the other seeded post must not
                // be on screen, and a like from this page must reach the server for that id.
                using (var phone = new PhoneSession(AccountJobsTests.SignedInStore(server), server.Url(), "/VineViewPostPage.xaml?post_id=1005"))
                {
                    Assert.StartsWith("page VineViewPostPage", phone.WaitFor("\"Waves\""));
                    Assert.DoesNotContain("Morning at the market", phone.Screen);
                    phone.Do("tap like");
                    phone.WaitFor("\"likes this\"");
                }
                Assert.Contains("liked: ann post 1005", server.Log);
            }
        }
    }
}
