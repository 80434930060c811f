using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>The sign-up, sign-in and sign-out jobs, through the pages, against the server stand-in.</summary>
    public class AccountJobsTests
    {
        internal static PhoneSession SignedIn(Server.StandInServer server, string store = null, string user = "ann")
        {
            var phone = new PhoneSession(store, server.Url(), "/LoginPage.xaml");
            phone.Do("type Email " + user + "@example.com");
            phone.Do("type Password " + user + "-secret-1");
            phone.Do("appbar 0");
            phone.WaitFor("page VineMainPage");
            return phone;
        }

        /// <summary>The phone's store after signing in, to start the app again signed in.</summary>
        internal static string SignedInStore(Server.StandInServer server)
        {
            // Disposing the phone after reading Store leaves only the saved state, which
            // AStoredSessionStartsAtTheHomeFeed hands to a new session with no start page.
            using (var phone = SignedIn(server))
                return phone.Store;
        }

        [Fact]
        public async Task AStoredSessionStartsAtTheHomeFeed()
        {
            await using (var server = await Services.StartAsync())
            {
                using (var phone = new PhoneSession(SignedInStore(server), server.Url()))
                {
                    // Waiting on a post's text makes sure the feed has loaded before the screen is
                    // inspected.
                    phone.WaitFor("Morning at the market");
                    Assert.StartsWith("page VineMainPage", phone.Screen);
                    Assert.Contains("Waves", phone.Screen);
                }
            }
        }

        [Fact]
        public async Task SignUpWithEmailCreatesTheAccountAndUploadsTheChosenPhoto()
        {
            var photo = Path.GetTempFileName();
            // The file holds 23 bytes, the size the server's upload log line must report below.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, 0, 16, 0, 16, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1, 0xFF, 0xD9 });
            await using (var server = await Services.StartAsync())
            using (var phone = new PhoneSession(null, server.Url()))
            {
                phone.Do("tap EmailLoginTextBlock");
                phone.Do("type Username dave");
                phone.Do("tap imgProfile");
                phone.Do("photo " + photo);
                phone.Do("appbar 0");
                phone.Do("type Email dave@example.com");
                phone.Do("type Password dave-secret-1");
                phone.Do("appbar 0");

                phone.WaitFor("page VineMainPage");
                Assert.Contains("account created: dave <dave@example.com>", server.Log);
                Assert.Contains(server.Log, l => l.StartsWith("upload kept") && l.EndsWith("(23 bytes)"));
                // The avatar must point at this server's address, not at the Store's DefaultAvatar
                // on the media host, proving the chosen photo was stored.
                Assert.StartsWith(server.Address, server.Store.FindUser("dave").AvatarUrl);
            }
        }

        [Fact]
        public void AShortUserNameShowsTheErrorAndStays()
        {
            // Needs no server: the name length is checked on the phone before any request.
            using (var phone = new PhoneSession())
            {
                phone.Do("tap EmailLoginTextBlock");
                phone.Do("type Username ab");
                phone.Do("appbar 0");

                Assert.Contains("User name must be at least 3 characters", phone.Screen);
                // Dismissing the error must leave the first sign-up page showing, so the user can
                // correct the name.
                Assert.StartsWith("page VineSignupPage1", phone.Do("ok"));
            }
        }

        [Fact]
        public async Task EmailSignInShowsTheHomeFeedAndAWrongPasswordIsRefused()
        {
            await using (var server = await Services.StartAsync())
            {
                using (var phone = new PhoneSession(null, server.Url(), "/LoginPage.xaml"))
                {
                    phone.Do("type Email ann@example.com");
                    phone.Do("type Password wrong-password");
                    phone.Do("appbar 0");

                    phone.WaitFor("?");
                    Assert.Contains("Incorrect user name or password.", phone.Screen);
                    Assert.StartsWith("page LoginPage", phone.Do("ok"));
                }
                using (var phone = SignedIn(server))
                    Assert.Contains("Morning at the market", phone.WaitFor("Morning at the market"));
                // The filter keeps every log line containing "sign", so this asserts exactly two
                // such entries in this order: the refusal, then ann's sign-in, and nothing else,
                // such as a sign-out when the phones are disposed.
                Assert.Equal(new[] { "sign-in refused for ann@example.com", "signed in: ann" }, server.Log.Where(l => l.Contains("sign")));
            }
        }

        [Fact]
        public async Task MicroblogSignInCreatesAnAccountNamedAfterTheMicroblogUser()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = new PhoneSession(null, server.Url()))
            {
                phone.Do("tap TwitterLoginTextBlock");
                phone.Do("type Email carol");
                phone.Do("type Password carol-pass");
                phone.Do("appbar 0");
                phone.WaitFor("?");
                // The first attempt finds no linked account; confirming the message with "ok" goes
                // on to create one.
                Assert.Contains("No account is linked to this microblog sign-in", phone.Screen);

                phone.Do("ok");

                phone.WaitFor("page VineMainPage");
                // The new account takes the microblog user's display name and id, not the screen
                // name typed in.
                Assert.Contains("account created: Carol Clip (microblog 5001)", server.Log);
            }
        }

        [Fact]
        public async Task LogOutFromSettingsReturnsToTheLaunchPage()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = SignedIn(server))
            {
                phone.Do("tap btnSettings");
                phone.Do("tap AccountsHeader");
                phone.Do("tap Logout_Button");

                phone.WaitFor("page VineLaunchPage");
                Assert.Contains("signed out: ann", server.Log);
            }
        }

        [Fact]
        public async Task AnExpiredSessionLeadsBackToTheLaunchPage()
        {
            string store;
            int port;
            await using (var server = await Services.StartAsync())
            {
                // The port is kept so the restarted server answers at the same URL the stored
                // phone state points to.
                port = new System.Uri(server.Address).Port;
                using (var phone = SignedIn(server))
                    store = phone.Store;
            }
            // The session key in the saved store came from the first server, whose Store keeps
            // sessions only in its in-memory Sessions dictionary, so the restarted server does not
            // know it.
            await using (var restarted = await Services.StartAsync(port))
            using (var phone = new PhoneSession(store, restarted.Url()))
            {
                phone.WaitFor("page VineLaunchPage");
                // The launch page must show its root grid rather than leave it hidden.
                Assert.DoesNotContain("LayoutRoot (Grid) [hidden]", phone.Screen);
            }
        }

        [Fact]
        public async Task ForgotAndResetPasswordReachTheServer()
        {
            await using (var server = await Services.StartAsync())
            {
                using (var phone = new PhoneSession(null, server.Url(), "/LoginPage.xaml"))
                {
                    phone.Do("tap ForgotPasswordLink");
                    phone.Do("type Email nobody@example.com");
                    phone.Do("appbar 0");
                    // An unknown address is refused first; after "ok" the same form takes a known
                    // one.
                    Assert.Contains("No account uses that e-mail address.", phone.WaitFor("?"));
                    phone.Do("ok");
                    phone.Do("type Email bob@example.com");
                    phone.Do("appbar 0");
                    Assert.Contains("has been sent", phone.WaitFor("?"));
                    Assert.StartsWith("page LoginPage", phone.Do("ok"));
                }
                using (var phone = SignedIn(server))
                {
                    phone.Do("tap btnSettings");
                    phone.Do("tap ResetPasswordLink");
                    // Answering the confirmation with its left choice sends the reset for the
                    // signed-in user, ann, whose mail is checked below.
                    phone.Do("answer left");
                }
                Assert.Contains("password reset mail sent to bob@example.com", server.Log);
                Assert.Contains("password reset mail sent to ann@example.com", server.Log);
            }
        }
    }
}
