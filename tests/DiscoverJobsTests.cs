using System;
using System.Linq;
using System.Threading.Tasks;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>Activity, explore and channels, tags, search and find people, through the pages.</summary>
    public class DiscoverJobsTests
    {
        /// <summary>Looks again until the screen shows that line (not hidden).</summary>
        private static void Until(PhoneSession phone, string line)
        {
            // A hidden control's line ends in " [hidden]", so the exact comparison fails for it:
            // "NewActivityMarker (TextBlock) \"new\" [hidden]" does not match the visible marker
            // line.
            phone.WaitFor(screen => screen.Split('\n').Any(l => l.Trim() == line), "show the line " + line);
        }

        [Fact]
        public async Task ActivityShowsWhatOthersDidOpensItAnswersRequestsAndLoadsMore()
        {
            await using (var server = await Services.StartAsync())
            {
                // Twenty added followers make the activity list long: the first page shows 21
                // ActivityText rows, and the older mention only appears after scrolling loads page
                // 2.
                for (var i = 1; i <= 20; i++)
                    server.Store.Data.Users.Add(new User { Id = server.Store.NextId(), Username = "fan" + i, Following = { "eve" } });
                using (var phone = AccountJobsTests.SignedIn(server, null, "eve"))
                {
                    // Until is used rather than WaitFor because the marker's text is also printed
                    // while it is hidden.
                    Until(phone, "NewActivityMarker (TextBlock) \"new\"");
                    phone.Do("tap ActivityHeader");
                    var screen = phone.WaitFor("dan wants to follow you");
                    // The pending follow request must be listed above the entries of users who
                    // already followed.
                    Assert.True(screen.IndexOf("dan wants to follow you") < screen.IndexOf("followed you"));
                    Assert.Contains("\"new\" [hidden]", phone.Screen);
                    Assert.Equal(21, phone.Screen.Split('\n').Count(l => l.Contains("ActivityText")));
                    Assert.DoesNotContain("fay mentioned you", phone.Screen);
                    phone.Do("scroll ListOfActivity");
                    phone.WaitFor("fay mentioned you: Sunset walk with @eve #sunset");
                    Assert.Contains("GET api.vineapp.com/users/2001/notifications?page=2 -> 200", server.Log);

                    var rows = phone.Screen.Split('\n').Where(l => l.Contains("ActivityText")).ToList();
                    // FindIndex counts from zero while the "#n" suffix counts from one, so a match
                    // at index 2 taps "PostButton#3".
                    phone.Do("tap PostButton#" + (rows.FindIndex(l => l.Contains("fay liked your post")) + 1));
                    Assert.Contains("Evening light #sunset", phone.WaitFor("page VineViewPostPage"));
                    phone.Do("back");
                    phone.Do("tap AvatarImg");
                    phone.WaitFor("page VineProfilePage");
                    phone.Do("back");

                    // Newer activity is marked new while a follow request is still pending.
                    server.Store.Data.Posts.First(p => p.Id == 2101).Likes.Add("ann");
                    phone.Do("tap HomeHeader");
                    phone.Do("tap btnSearch");
                    phone.Do("back");
                    Until(phone, "NewActivityMarker (TextBlock) \"new\"");
                    phone.Do("tap ActivityHeader");
                    Assert.Contains("\"new\" [hidden]", phone.WaitFor("ann liked your post"));

                    // Approving turns the pending request into a "followed you" entry, and the
                    // server logs the approval once the session ends.
                    phone.Do("tap ApproveButton");
                    Until(phone, "ActivityText (TextBlock) \"dan followed you\"");
                    Assert.DoesNotContain("wants to follow you", phone.Screen);
                }
                Assert.Contains("follow request approved: dan -> eve", server.Log);
            }
        }

        [Fact]
        public async Task AChannelOfExploreShowsItsPopularAndRecentPostsPagesAndMutes()
        {
            await using (var server = await Services.StartAsync())
            {
                // Adds 21 posts to channel 2, each one minute older than the last, so "tune 1" is
                // the newest and "tune 21" the oldest; reaching tune 21 in the recent list takes
                // the page 2 request checked at the end.
                for (var i = 1; i <= 21; i++)
                    server.Store.Data.Posts.Add(new Post { Id = server.Store.NextId(), Username = "dan", Description = "tune " + i, Channel = 2, Created = DateTime.UtcNow.AddMinutes(-i) });
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    phone.Do("tap ExploreHeader");
                    phone.WaitFor("\"Music\"");
                    phone.Do("tap Music");
                    var popular = phone.WaitFor("\"tune 1\"");
                    // On the popular view, the existing "Evening light" post is listed before the
                    // new posts.
                    Assert.True(popular.IndexOf("Evening light") < popular.IndexOf("tune 1"));
                    phone.Do("tap RecentTitle");
                    Assert.DoesNotContain("Evening light", phone.WaitFor("ListOfRecent"));
                    phone.Do("scroll ListOfPosts");
                    Assert.Contains("\"tune 21\"", phone.WaitFor("Evening light"));
                    // The app bar's mute entry turns into unmute once it is tapped.
                    Assert.Contains("(unmute)", phone.Do("appbar mute"));
                }
                Assert.Contains("GET api.vineapp.com/timelines/channels/2/latest?page=2 -> 200", server.Log);
            }
        }

        [Fact]
        public async Task ACaptionTagATagResultAndTheExploreFeedsOpenTheTagTimeline()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = AccountJobsTests.SignedIn(server, null, "fay"))
            {
                phone.WaitFor("\"#sunset\"");
                // The "#2" suffix picks the second control with that name, as "PostButton#n" does
                // in the activity test.
                phone.Do("tap #sunset#2");
                Assert.Contains("tagName (TextBlock) \"#sunset\"", phone.WaitFor("Sunset walk"));
                phone.Do("back");
                phone.Do("tap btnSearch");
                phone.Do("type SearchText #sun");
                phone.Do("enter SearchText");
                phone.Do("tap tags");
                phone.Do("tap #sunset");
                Assert.Contains("Evening light", phone.WaitFor("tagName (TextBlock) \"#sunset\""));
                phone.Do("back");
                phone.Do("back");
                phone.Do("tap ExploreHeader");
                phone.Do("tap popular");
                Assert.Contains("tagName (TextBlock) \"popular\"", phone.WaitFor("\"Waves\""));
                phone.Do("back");
                phone.Do("tap trending");
                Assert.Contains("tagName (TextBlock) \"trending\"", phone.WaitFor("\"Waves\""));
                Assert.Contains("GET api.vineapp.com/timelines/tags/sunset?page=1 -> 200", server.Log);
                Assert.Contains("GET api.vineapp.com/timelines/trending?page=1 -> 200", server.Log);
            }
        }

        [Fact]
        public async Task SearchFindsUsersAndOpensTheProfileAndAnEmptyQueryAsksNothing()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = AccountJobsTests.SignedIn(server))
            {
                phone.Do("tap btnSearch");
                phone.Do("type SearchText FA");
                phone.Do("enter SearchText");
                phone.WaitFor("\"fay\"");
                phone.Do("tap fay");
                Assert.Contains("user_id=2002", phone.WaitFor("page VineProfilePage"));
                phone.Do("back");
                // Counts search requests before the empty query, so the check below shows that
                // submitting nothing sends no request and hides the user list.
                var asked = server.Log.Count(l => l.StartsWith("GET api.vineapp.com/users/search/"));
                phone.Do("type SearchText");
                Assert.Contains("ListOfUsers (LongListSelector) [hidden]", phone.Do("enter SearchText"));
                Assert.Equal(asked, server.Log.Count(l => l.StartsWith("GET api.vineapp.com/users/search/")));
            }
        }

        [Fact]
        public async Task FindPeopleMatchesContactsAndMicroblogFriendsFollowsAndInvites()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = AccountJobsTests.SignedIn(server))
            {
                phone.Do("tap btnFindPeople");
                // The first contact matches an account on the server; the second matches none and
                // must not appear.
                phone.Do("contact +1-555-0108 Fay Field");
                phone.Do("contact 555 0199 Nobody");
                phone.Do("tap ConnectToContactsButton");
                phone.WaitFor("\"fay\"");
                phone.Do("tap FollowButton");
                phone.WaitFor("FollowingButton (TextBlock) \"following\"\n");

                phone.Do("tap headerTwitter");
                phone.Do("tap ConnectToTwitterButton");
                phone.Do("type Email carol");
                phone.Do("type Password carol-pass");
                phone.Do("appbar 0");
                Assert.Contains("\"eve\"", phone.WaitFor("\"bob\""));

                phone.Do("tap headerSearch");
                // The text-message invite carries a link with the signed-in user's id; it is
                // checked again by email, and the SMS task must be gone afterwards.
                Assert.Contains("task: SmsComposeTask body \"Follow me here:\\nvine://user/1001", phone.Do("tap invite by text message"));
                phone.Do("back");
                Assert.Contains("task: EmailComposeTask to \"\" subject \"Follow me\" body \"Follow me here:", phone.Do("tap invite by email"));
                Assert.DoesNotContain("SmsComposeTask", phone.Screen);
                Assert.Contains("followed: ann follows fay", server.Log);
                Assert.Contains("microblog friends of @carol on the service: bob, eve", server.Log);
            }
        }

        [Fact]
        public async Task NoMatchesAreSaidAndAFailedActivityOffersARetry()
        {
            // The server is not in a using block because it is disposed partway through; after
            // that, opening activity fails and the retry indicator must appear.
            var server = await Services.StartAsync();
            using (var phone = AccountJobsTests.SignedIn(server))
            {
                phone.Do("tap btnSettings");
                phone.WaitFor("(find people)");
                phone.Do("appbar find people");
                phone.Do("contact 555 0199 Nobody");
                Assert.Contains("No contacts found.", phone.Do("tap ConnectToContactsButton"));
                phone.Do("ok");
                phone.Do("back");
                phone.Do("back");
                phone.Do("tap btnSearch");
                phone.Do("type SearchText zz");
                Assert.Contains("No people found.", phone.Do("enter SearchText"));
                phone.Do("back");
                await server.DisposeAsync();
                phone.Do("tap ActivityHeader");
                Until(phone, "ActivityNetworkFailure (LoadFailureIndicatorControl)");
            }
        }
    }
}
