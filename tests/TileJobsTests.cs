/*
 * Pins live tiles from several pages and runs the background agent through phone sessions against
 * a fresh server, then reads the start screen listing. Pin waits for the page's content, pins it,
 * checks the new tile's entry and goes back, where the page must offer unpin. All sessions in a
 * test share one store, so tiles pinned earlier are still listed later, which the agent test
 * relies on when it fills them.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Pin to Start from the pages, and the background agent's live tiles, against the server stand-in.</summary>
    public class TileJobsTests
    {
        private static void Pin(PhoneSession phone, string shown, string tile)
        {
            phone.WaitFor(shown);
            phone.Do("appbar pin to start");
            Assert.Contains(tile, phone.WaitFor("start screen"));
            // Each tile check is a substring of the start screen text; back returns to the page,
            // whose app bar must now offer unpin.
            Assert.Contains("(unpin)", phone.Do("back"));
        }

        [Fact]
        public async Task EachPagePinsATileThatOpensItAndUnpinRemovesIt()
        {
            await using (var server = await Services.StartAsync())
            {
                var store = AccountJobsTests.SignedInStore(server);
                // Each row holds a page address, the text to wait for before pinning, and a
                // fragment of that page's tile entry checked once every page is pinned.
                var pages = new[]
                {
                    Tuple.Create("/VineProfilePage.xaml?user_id=" + server.Store.FindUser("bob").Id, "followers", "Title: bob"),
                    Tuple.Create("/VineExplorePage.xaml?channel=1&name=Comedy&navRGB=00A478&titleRGB=FFFFFF&icon=/files/comedy.png", "Boats in the #harbour", ".jpeg (1206 bytes)\n    Title: Comedy"),
                    Tuple.Create("/VineTagsTimeline.xaml?tag=harbour", "Boats in the #harbour", "TagImage.jpg (69 bytes)\n    Title: #harbour"),
                    Tuple.Create("/CapturePage.xaml", "(pin to start)", "Title: Capture\n    BackgroundImage: \\Assets\\Tiles\\Capture_Medium.png (69 bytes)")
                };
                // Each page is pinned in its own session over the shared store, and the tile entry
                // must name that page's address.
                foreach (var page in pages)
                    using (var phone = new PhoneSession(store, server.Url(), page.Item1))
                        Pin(phone, page.Item2, "tile " + page.Item1 + "\n");
                using (var phone = new PhoneSession(store, server.Url(), "/VineSearchPage.xaml"))
                {
                    phone.Do("type SearchText bob");
                    phone.Do("enter SearchText");
                    Pin(phone, "(pin to start)", "tile /VineSearchPage.xaml?searchPerson=bob\n    SmallBackgroundImage: isostore:/Shared/ShellContent/Vine/bob/PersonImageSearchSmall.jpg (69 bytes)");
                }
                using (var phone = new PhoneSession(store, server.Url(), "/VineSearchPage.xaml"))
                {
                    // The ampersand is escaped as %26 in the tile's address, and opening that
                    // address puts the unescaped text back in the search box.
                    phone.Do("type SearchText bob&ann");
                    phone.Do("enter SearchText");
                    Pin(phone, "(pin to start)", "tile /VineSearchPage.xaml?searchPerson=bob%26ann\n");
                }
                using (var phone = new PhoneSession(store, server.Url(), "/VineSearchPage.xaml?searchPerson=bob%26ann"))
                    Assert.Contains("SearchText (TextBox) \"bob&ann\"", phone.Screen);

                using (var phone = new PhoneSession(store, server.Url(), "/VineTagsTimeline.xaml?tag=harbour"))
                {
                    Assert.StartsWith("page VineTagsTimeline", phone.WaitFor("Boats in the #harbour"));
                    // All the tiles are listed together; unpinning here removes only the tag
                    // timeline's tile.
                    var tiles = phone.Do("tiles");
                    foreach (var page in pages)
                        Assert.Contains(page.Item3, tiles);
                    phone.Do("appbar unpin");
                    Assert.Contains("(pin to start)", phone.Screen);
                    Assert.DoesNotContain("tile /VineTagsTimeline", phone.Do("tiles"));
                }
                // A tag without posts pins too, without a cycle image.
                using (var phone = new PhoneSession(store, server.Url(), "/VineTagsTimeline.xaml?tag=nothing"))
                    Pin(phone, "No results found.", "tile /VineTagsTimeline.xaml?tag=nothing\n");
            }
        }

        [Fact]
        public async Task TheAgentPutsTheNewestPostsOnTheTiles()
        {
            await using (var server = await Services.StartAsync())
            {
                // The data names no thumbnail for fay's post: the server gives it the media folder's placeholder.
                var fay = server.Store.FindUser("fay").Id;
                // One profile and one channel are pinned, then the user is deleted and the channel
                // unfeatured before the third profile is pinned, so the agent meets tiles it can
                // no longer fill.
                var store = AccountJobsTests.SignedInStore(server);
                // Tiles of a user who is gone and of a channel no longer listed come before fay's.
                var dan = server.Store.FindUser("dan");
                using (var phone = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=" + dan.Id))
                    Pin(phone, "followers", "background task: syterex_scheduler");
                using (var phone = new PhoneSession(store, server.Url(), "/VineExplorePage.xaml?channel=1&name=Comedy&navRGB=00A478&titleRGB=FFFFFF&icon=/files/comedy.png"))
                    Pin(phone, "Boats in the #harbour", "Title: Comedy");
                server.Store.Data.Users.Remove(dan);
                server.Store.Data.Channels[0].Featured = false;
                using (var phone = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=" + fay))
                {
                    Pin(phone, "followers", "background task: syterex_scheduler");
                    // Running the agent once must put the newest post on the back of a tile and
                    // give the third profile a cycle image named by 40 hex digits, fetched through
                    // the placeholder.
                    var screen = phone.Do("agent");

                    Assert.Contains("agent syterex_scheduler completed", screen);
                    Assert.Contains("BackTitle: Vine - bob\n    BackContent: Morning at the market", screen);
                    Assert.Matches(@"CycleImages: isostore:/Shared/ShellContent/Vine/" + fay + @"/[0-9A-F]{40}\.jpeg \(69 bytes\)\n    Title: fay", screen);
                    Assert.Contains("GET media.videoclips.example/files/placeholder.png -> 200", server.Log);
                }
            }
        }

        [Fact]
        public async Task WithTheServerUnreachableTheAgentCompletesAndLeavesTheTiles()
        {
            await using (var server = await Services.StartAsync())
            {
                var store = AccountJobsTests.SignedInStore(server);
                // The session points at loopback port 9, where this test runs no server, so the
                // agent's requests fail; it must still complete and write no back content.
                using (var phone = new PhoneSession(store, new Uri("http://127.0.0.1:9/"), "/CapturePage.xaml"))
                {
                    var screen = phone.Do("agent");
                    Assert.Contains("agent syterex_scheduler completed", screen);
                    Assert.DoesNotContain("BackContent", screen);
                }
            }
        }

        [Fact]
        public async Task SignedOutTheAgentCompletesAtOnce()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = new PhoneSession(null, server.Url()))
            {
                // With no store the agent completes without calling the server: no timelines
                // request shows up in the log.
                Assert.Contains("agent syterex_scheduler completed\nstart screen\n  tile /\n  background task", phone.Do("agent"));
                Assert.DoesNotContain(server.Log, l => l.Contains("timelines"));
            }
        }
    }
}
