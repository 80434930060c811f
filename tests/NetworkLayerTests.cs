using System;
using System.Linq;
using System.Threading.Tasks;
using valritec.Models;
using valritec.Utilities;
using Xunit;

namespace Tests
{
    public class NetworkLayerTests
    {
        [Fact]
        public async Task ExpiredSessionRaisesInvalidSessionAndGivesNoBody()
        {
            await using (var server = await Services.StartAsync())
            {
                server.RouteHere();
                var raised = 0;
                EventHandler handler = (s, e) => raised++;
                ErrorHandling.InvalidSession += handler;
                // An expired key is set directly, so the first request already meets the expired
                // session.
                VineAuthData.Key = "expired-key";
                try
                {
                    var response = await VineNetworkController.GetGraph<VineTimelineData>(1, 1, true);

                    // The call returns null instead of a body, and the event fires exactly once.
                    Assert.Null(response);
                    Assert.Equal(1, raised);
                }
                finally
                {
                    VineAuthData.Key = null;
                    ErrorHandling.InvalidSession -= handler;
                }
            }
        }

        [Fact]
        public async Task OtherErrorsComeBackAsTheParsedBody()
        {
            await using (var server = await Services.StartAsync())
            {
                server.RouteHere();

                // The user name is already taken, so the reply comes back as a parsed failure with
                // a code and a message, not as an exception.
                var response = await VineNetworkController.CreateAccount("ann", "other@example.com", "some-password");

                Assert.False(response.Success);
                Assert.Equal(106, response.Code);
                Assert.Equal("That user name is taken.", response.Error);
            }
        }

        [Fact]
        public async Task RelativePathsPathParametersAndBodiesReachTheApiHost()
        {
            await using (var server = await Services.StartAsync())
            {
                server.RouteHere();
                try
                {
                    await VineNetworkController.CreateAccount("gus", "gus@example.com", "gus-secret-1", "+1 555 0109", "Pier clips", "Pier");
                    // Signing in fills VineAuthData; Block below takes its UserId from there.
                    var signIn = await VineNetworkController.EmailAuthenticate("ann@example.com", "ann-secret-1");
                    var forgot = await VineNetworkController.ForgotPassword("bob@example.com");
                    var channels = await VineNetworkController.GetChannelList(true);
                    var bobs = server.Store.Data.Posts.First(p => p.Username == "bob");
                    var repost = await VineNetworkController.Revine(bobs.Id.ToString());
                    // The repost id returned by Revine is used to remove it, so the post must
                    // afterwards have no reposts while it still exists.
                    await VineNetworkController.RemoveRePost(bobs.Id.ToString(), repost.Data.RepostId.ToString());
                    await VineNetworkController.Block(VineAuthData.UserId, server.Store.FindUser("dan").Id.ToString());

                    Assert.Equal(new[] { "+1 555 0109", "Pier clips", "Pier" }, new[] { server.Store.FindUser("gus").Phone, server.Store.FindUser("gus").Description, server.Store.FindUser("gus").Location });
                    Assert.True(signIn.Success);
                    Assert.Equal("ann", VineAuthData.Username);
                    Assert.True(forgot.Success);
                    Assert.Contains("password reset mail sent to bob@example.com", server.Log);
                    Assert.Equal(new[] { "Comedy", "Music" }, channels.Data.Records.Select(c => c.Channel));
                    Assert.Empty(bobs.Reposts);
                    Assert.Contains(bobs, server.Store.Data.Posts);
                    Assert.Equal(new[] { "dan" }, server.Store.FindUser("ann").Blocked);
                }
                finally
                {
                    VineAuthData.Key = null;
                }
            }
        }
    }
}
