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
        public async Task TwitterXAuthGivesTheUsersTokens()
        {
            string authorization = null, form = null;
            using (var server = new Loopback((request, body) =>
            {
                authorization = request.Headers["Authorization"];
                form = body;
                return Tuple.Create(200, "oauth_token=42-tok&oauth_token_secret=sec&user_id=42&screen_name=ann");
            }))
            {
                var platform = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, new Grid(), TwitterVineApp.API_KEY, TwitterVineApp.API_SECRET);
                var authorized = new TaskCompletionSource<UserAuthorizedEventArgs>();
                platform.UserAuthorized += (s, e) => authorized.TrySetResult(e);

                platform.xAuthSignIn("ann", "pa ss");
                var args = await authorized.Task.WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Equal("42-tok", args.oAuthToken);
                Assert.Equal("sec", args.oAuthTokenSecret);
                Assert.Equal("42", args.UserId);
                Assert.Contains("POST /api.twitter.com/oauth/access_token", server.Requests);
                Assert.StartsWith("OAuth ", authorization);
                Assert.Contains("oauth_signature=", authorization);
                Assert.Equal("x_auth_username=ann&x_auth_password=pa%20ss&x_auth_mode=client_auth", form);
            }
        }

        [Fact]
        public async Task TwitterRefusalGivesTheQueryAndTheErrorBody()
        {
            using (new Loopback((request, body) => Tuple.Create(401, "{\"errors\":[{\"code\":32,\"message\":\"Could not authenticate you.\"}]}")))
            {
                var platform = PlatformFactory.CreatePlatform(SocialMediaPlatform.Twitter, new Grid(), TwitterVineApp.API_KEY, TwitterVineApp.API_SECRET);
                var refused = new TaskCompletionSource<Tuple<object, InvalidLoginEventArgs>>();
                platform.InvalidLogin += (s, e) => refused.TrySetResult(Tuple.Create(s, e));

                platform.xAuthSignIn("ann", "wrong");
                var result = await refused.Task.WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Equal(401, ((OAuthWebQuery)result.Item1).Result.ResponseHttpStatusCode);
                var error = JsonConvert.DeserializeObject<TwitterBaseResponse>(result.Item2.Response);
                Assert.Equal(jallevo.Resources.AppResources.InvalidLogin, error.ErrorMessage());
            }
        }
    }
}
