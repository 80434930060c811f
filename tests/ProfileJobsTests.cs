/*
 * Checks profile pages, the settings page and connected accounts by driving phone sessions against
 * a fresh server, then reading the screen dump and server.Log. Most sessions open straight on a
 * page address, such as a profile with a user_id. They start from a store taken from a signed-in
 * session, so sessions within one test share the same saved state. Confirmed runs the press-item,
 * answer-yes, close-box sequence that block and report need, and returns the screen that showed
 * the result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>A profile and its menu, and the settings, through the pages, against the server stand-in.</summary>
    public class ProfileJobsTests
    {
        /// <summary>Presses the menu item, answers Yes, and gives the result box.</summary>
        private static string Confirmed(PhoneSession phone, string item)
        {
            phone.Do("appbar " + item);
            // The screen returned by the yes answer is the one holding the result box, so it is
            // kept before ok closes the box.
            var result = phone.Do("answer left");
            phone.Do("ok");
            return result;
        }

        [Fact]
        public async Task AProfilePagesItsPostsAndLikesAndItsMenuActs()
        {
            await using (var server = await Services.StartAsync())
            {
                // Twenty-one extra posts by the profile's owner overflow the first page, so
                // scrolling must fetch page 2 before the older seeded post can show.
                for (var i = 1; i <= 21; i++)
                    server.Store.Data.Posts.Add(new Post { Id = server.Store.NextId(), Username = "bob", Description = "clip " + i, Created = DateTime.UtcNow.AddMinutes(-i) });
                // This like gives the likes pivot a post to show.
                server.Store.Data.Posts[1].Likes.Add("bob");
                var store = AccountJobsTests.SignedInStore(server);
                using (var profile = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=1002"))
                {
                    profile.WaitFor("\"clip 20\"");
                    profile.Do("scroll ListOfPosts");
                    profile.WaitFor("Morning at the market");
                    profile.Do("tap likes");
                    profile.WaitFor("\"Waves\"");

                    // The action button starts out as following, so this tap unfollows and turns
                    // the label into Follow; the log check below needs that unfollow.
                    profile.Do("tap actionButton");
                    profile.WaitFor("ButtonText (TextBlock) \"Follow\"");
                    Assert.Contains("User blocked.", Confirmed(profile, "block"));
                    Assert.Contains("User reported.", Confirmed(profile, "report"));
                    // Sharing asks for no confirmation and gives the compose screen carrying the
                    // profile's link; mute only swaps its item to unmute.
                    Assert.Contains("body \"Check out bob's profile:\\nvine://user/1002", profile.Do("appbar share"));
                    Assert.Contains("(unmute)", profile.Do("appbar mute"));
                    profile.Do("tap followers");
                    profile.WaitFor("page UserListPage");
                }
                // For a user id the server doesn't know, only a retry button shows, and each
                // app-bar item must leave the session on the same page.
                using (var profile = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=999999"))
                {
                    profile.WaitFor("(Button) \"try again\"\n");
                    foreach (var item in new[] { "pin to start", "block", "share" })
                        Assert.StartsWith("page VineProfilePage", profile.Do("appbar " + item));
                }
                // Both the page-2 profile request and the three menu actions must have reached the
                // server.
                Assert.Contains("GET api.vineapp.com/timelines/users/1002?page=2 -> 200", server.Log);
                foreach (var line in new[] { "unfollowed: ann no longer follows bob", "blocked: ann -> bob", "user reported: bob by ann" })
                    Assert.Contains(line, server.Log);
            }
        }

        [Fact]
        public async Task APrivateProfileShowsItsPanelAndTakesAFollowRequestAndTheOwnPivotShowsLikes()
        {
            await using (var server = await Services.StartAsync())
            {
                string store;
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    store = phone.Store;
                    // Tapping the header opens the account's own profile, whose likes pivot must
                    // show the liked seeded post.
                    phone.Do("tap ProfileHeader");
                    phone.WaitFor("\"Find people\"");
                    phone.Do("tap likes");
                    phone.WaitFor("Morning at the market");
                }
                using (var profile = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=2001"))
                {
                    // The private panel must be visible; tapping the action button sends a follow
                    // request.
                    Assert.DoesNotContain("PrivatePanel (StackPanel) [hidden]", profile.WaitFor("This account is private."));
                    profile.Do("tap actionButton");
                    profile.WaitFor("ButtonText (TextBlock) \"Requested\"");
                }
                // A session opened afterwards must still show Requested, so the pending state is
                // read back and not held only by the earlier page.
                using (var profile = new PhoneSession(store, server.Url(), "/VineProfilePage.xaml?user_id=2001"))
                    profile.WaitFor("ButtonText (TextBlock) \"Requested\"");
                Assert.Contains("follow requested: ann -> eve", server.Log);
            }
        }

        [Fact]
        public async Task TheEditedProfileAndAvatarAreSavedAndShownAfterARestart()
        {
            var photo = Path.GetTempFileName();
            // A temporary file with fixed bytes, whose path the photo step hands to the open
            // picker.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, 0, 16, 0, 16, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1, 0xFF, 0xD9 });
            await using (var server = await Services.StartAsync())
            {
                string store;
                using (var phone = AccountJobsTests.SignedIn(server))
                {
                    store = phone.Store;
                    phone.Do("tap btnSettings");
                    phone.WaitFor("\"Harbour\"");
                    phone.Do("type Username ann_q");
                    phone.Do("type Description Boats and gulls");
                    // A phone number longer than 20 characters is refused on save; after ok the
                    // overlay is hidden and the form stays open for the corrected value.
                    phone.Do("type Phone 555-0101-555-0101-555");
                    Assert.Contains("at most 20 characters", phone.Do("appbar save"));
                    Assert.Contains("Overlay (Grid) [hidden]", phone.Do("ok"));
                    phone.Do("type Phone 555-0101");
                    phone.Do("tap PrivateToggleSwitch");
                    phone.Do("tap SensitivePostsToggleSwitch");
                    phone.Do("tap imgProfile");
                    phone.Do("photo " + photo);
                    phone.Do("appbar save");
                    phone.WaitFor("page VineMainPage");
                }
                // After the rename the account is found under the new name and its existing post
                // carries it too; privacy, sensitive content and the phone were stored, and the
                // avatar URL starts with this server's address.
                var ann = server.Store.FindUser("ann_q");
                Assert.Contains(server.Store.Data.Posts, p => p.Description == "Waves" && p.Username == "ann_q");
                Assert.True(ann.Private && ann.ExplicitContent && ann.Phone == "555-0101");
                Assert.StartsWith(server.Address, ann.AvatarUrl);
                // A new session from the same store must show the saved description and the
                // private switch turned on.
                using (var phone = new PhoneSession(store, server.Url()))
                {
                    phone.Do("tap btnSettings");
                    phone.WaitFor("\"Boats and gulls\"");
                    Assert.Contains("PrivateToggleSwitch (ToggleSwitch) \"On\"", phone.Screen);
                }
            }
        }

        [Fact]
        public async Task AccountsConnectAndDisconnectAndTheAboutPagesOpen()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = AccountJobsTests.SignedIn(server))
            {
                // The microblog account connects through the in-app email and password form, and
                // the social network through a web form whose fields are sent as a query string.
                phone.Do("tap btnSettings");
                phone.Do("tap AccountsHeader");
                phone.Do("tap TwitterAccount");
                phone.Do("type Email carol");
                phone.Do("type Password carol-pass");
                phone.Do("appbar 0");
                phone.WaitFor("TwitterId (TextBlock) \"Connected\"");
                phone.Do("tap FacebookAccount");
                phone.WaitFor("form: email pass");
                phone.Do("submit email=ann@social.example&pass=ann-social-1");
                phone.WaitFor("FacebookId (TextBlock) \"Connected\"");

                // Each account is disconnected with a yes answer; tapping the social network
                // account then opens the web form again.
                phone.Do("tap FacebookAccount");
                phone.Do("answer left");
                phone.WaitFor("FacebookId (TextBlock) \"Not connected\"");
                phone.Do("tap TwitterAccount");
                phone.Do("answer left");
                phone.WaitFor("TwitterId (TextBlock) \"Not connected\"");
                Assert.Contains("form: email pass", phone.Do("tap FacebookAccount"));

                // The about pages show the version, open an email task for feedback, load the
                // terms in a web view from the server and open a local attributions asset; the
                // progress bar must end hidden.
                phone.Do("back");
                phone.Do("tap AboutHeader");
                Assert.Contains("Version 1.0.0.0", phone.Screen);
                Assert.Contains("task: EmailComposeTask to \"feedback@", phone.Do("tap FeedbackLink"));
                phone.Do("back");
                phone.Do("tap TermsLink");
                phone.WaitFor("SettingsWebView (WebBrowser) \"https://www.videoapp.example/terms\"");
                phone.Do("back");
                Assert.Contains("\"/Assets/Attributions.html\"", phone.Do("tap AttributionLink"));
                phone.WaitFor("ProgressIndicator (ProgressBar) [hidden]");
                Assert.Contains("GET www.videoapp.example/terms -> 200", server.Log);
                // The server's account log is only checked for the social network connect, with
                // the two fields that were updated.
                Assert.Contains("account updated: ann (facebookId, facebookAccessToken)", server.Log);
            }
        }

        [Fact]
        public async Task AWrongSocialNetworkPasswordKeepsTheFormAndBackClosesIt()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = AccountJobsTests.SignedIn(server))
            {
                phone.Do("tap btnSettings");
                phone.Do("tap AccountsHeader");
                phone.Do("tap FacebookAccount");
                phone.WaitFor("form: email pass");
                // A refused password keeps the web form on screen with the rejected fields in its
                // address; back closes the form and not the settings page, and the account stays
                // not connected.
                phone.Do("submit email=ann@social.example&pass=wrong");
                phone.WaitFor("pass=wrong");
                Assert.DoesNotContain("(WebBrowser)", phone.Do("back"));
                Assert.Contains("FacebookId (TextBlock) \"Not connected\"", phone.Screen);
                Assert.Contains("social network sign-in refused for ann@social.example", server.Log);
            }
        }

        [Fact]
        public async Task AnUnknownProfileShowsTheFailureIndicator()
        {
            await using (var server = await Services.StartAsync())
            using (var profile = new PhoneSession(AccountJobsTests.SignedInStore(server), server.Url(), "/VineProfilePage.xaml?user_id=9999"))
            {
                // The text must end right after the control's type, so the indicator itself is not
                // marked hidden, while the posts and likes control is.
                profile.WaitFor("NetworkFailureIndicator (LoadFailureIndicatorControl)" + Environment.NewLine);
                Assert.Contains("ucPostsAndLikes (PostsAndLikesUserControl) [hidden]", profile.Screen);
            }
        }
    }
}
