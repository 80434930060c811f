using System;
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
            using (var server = new Loopback((request, body) => Tuple.Create(401, "{\"code\":103,\"success\":false,\"error\":\"session expired\"}")))
            {
                var raised = 0;
                EventHandler handler = (s, e) => raised++;
                ErrorHandling.InvalidSession += handler;
                try
                {
                    var response = await VineNetworkController.GetGraph<VineTimelineData>(1, 1, true);

                    Assert.Null(response);
                    Assert.Equal(1, raised);
                    Assert.Contains("GET /api.vineapp.com/timelines/graph?page=1", server.Requests);
                }
                finally
                {
                    ErrorHandling.InvalidSession -= handler;
                }
            }
        }

        [Fact]
        public async Task OtherErrorsComeBackAsTheParsedBody()
        {
            using (new Loopback((request, body) => Tuple.Create(400, "{\"code\":101,\"success\":false,\"error\":\"That username is taken.\"}")))
            {
                var response = await VineNetworkController.CreateAccount("ann", "ann@example.com", "secret");

                Assert.False(response.Success);
                Assert.Equal(101, response.Code);
                Assert.Equal("That username is taken.", response.Error);
            }
        }

        [Fact]
        public async Task RelativePathsAndPathParametersReachTheApiHost()
        {
            using (var server = new Loopback((request, body) => Tuple.Create(200, "{\"success\":true,\"data\":{\"count\":0,\"records\":[]}}")))
            {
                await VineNetworkController.Logout();
                await VineNetworkController.GetFollowers("7", 2);
                var forgot = await VineNetworkController.ResetPassword("ann@example.com");

                Assert.Equal(new[]
                {
                    "DELETE /api.vineapp.com/users/authenticate",
                    "GET /api.vineapp.com/users/7/followers?page=2&size=20",
                    "POST /api.vineapp.com/users/forgotPassword?email=ann%40example.com"
                }, server.Requests);
                Assert.True(forgot.Success);
            }
        }
    }
}
