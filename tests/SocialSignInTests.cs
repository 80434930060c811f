/*
 * Calls the social sign-in library directly after routing this process's phone network to a fresh
 * server, and waits up to ten seconds on its events through a TaskCompletionSource. A right
 * microblog password raises UserAuthorized with a token pair the server has stored for that user.
 * A wrong one raises InvalidLogin, whose sender is the OAuth query with status 401 and whose
 * response body parses to the app's invalid-login text.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Hammock.Authentication.OAuth;
using Newtonsoft.Json;
using valritec.Models;
using windows_phone.Social;
using Xunit;

namespace Tests
{
    public class SocialSignInTests
    {
        [Fact]
        public async Task MicroblogXAuthGivesTheUsersTokens()
        {
            await using (var server = await Services.StartAsync())
            {
                server.RouteHere();
                var platform = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, new Grid(), TwitterVineApp.API_KEY, TwitterVineApp.API_SECRET);
                var authorized = new TaskCompletionSource<UserAuthorizedEventArgs>();
                // TrySetResult lets a repeated event pass without throwing.
                platform.UserAuthorized += (s, e) => authorized.TrySetResult(e);

                platform.xAuthSignIn("carol", "carol-pass");
                var args = await authorized.Task.WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Equal("5001", args.UserId);
                // The server must keep the token's secret paired with the same user id, so the
                // tokens were issued by this server.
                Assert.Equal(Tuple.Create("5001", args.oAuthTokenSecret), server.Store.MicroblogTokens[args.oAuthToken]);
            }
        }

        [Fact]
        public async Task MicroblogRefusalGivesTheQueryAndTheErrorBody()
        {
            await using (var server = await Services.StartAsync())
            {
                server.RouteHere();
                var platform = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, new Grid(), TwitterVineApp.API_KEY, TwitterVineApp.API_SECRET);
                var refused = new TaskCompletionSource<Tuple<object, InvalidLoginEventArgs>>();
                platform.InvalidLogin += (s, e) => refused.TrySetResult(Tuple.Create(s, e));

                platform.xAuthSignIn("carol", "wrong");
                var result = await refused.Task.WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Equal(401, ((OAuthWebQuery)result.Item1).Result.ResponseHttpStatusCode);
                var error = JsonConvert.DeserializeObject<TwitterBaseResponse>(result.Item2.Response);
                Assert.Equal(jallevo.Resources.AppResources.InvalidLogin, error.ErrorMessage());
            }
        }
    }
}
