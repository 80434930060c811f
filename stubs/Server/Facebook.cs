// Stand-in of the social network's services (not the real ones): its sign-in dialog, which gives
// an access token to an account's e-mail and password (OAuth 2.0, token in the redirect's
// fragment), and the two Graph calls the app makes with it (the user, its permissions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Server
{
    public sealed class SocialAccount
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
    }

    internal sealed partial class Api
    {
        /// <summary>Access token → account id and the scope granted.</summary>
        private readonly Dictionary<string, Tuple<string, string>> _socialTokens = new Dictionary<string, Tuple<string, string>>();

        private int Facebook(Call call, out object reply)
        {
            reply = null;
            if (call.Method == "GET" && call.Host.StartsWith("www.") && call.Path == "/dialog/oauth")
                return SocialSignIn(call, out reply);
            Tuple<string, string> token;
            if (call.Method != "GET" || !call.Host.StartsWith("graph.") || call["access_token"] == null || !_socialTokens.TryGetValue(call["access_token"], out token))
            {
                reply = new { error = new { message = "Invalid OAuth access token.", type = "OAuthException", code = 190 } };
                return 400;
            }
            var account = _store.Data.SocialNetwork.First(a => a.Id == token.Item1);
            if (call.Path == "/me")
            {
                reply = new { id = account.Id, name = account.Name };
                return 200;
            }
            if (call.Path == "/" + account.Id + "/permissions")
            {
                var granted = token.Item2.Split(',').ToDictionary(s => s, s => 1);
                granted["installed"] = 1;
                reply = new { data = new[] { granted } };
                return 200;
            }
            reply = new { error = new { message = "Unknown path.", type = "OAuthException", code = 2500 } };
            return 404;
        }

        /// <summary>
        /// The sign-in dialog: a form of the account's e-mail and password; once they match, a
        /// redirect to redirect_uri with the new token in its fragment.
        /// </summary>
        private int SocialSignIn(Call call, out object reply)
        {
            var email = call["email"];
            var account = _store.Data.SocialNetwork.FirstOrDefault(a => String.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
            if (account != null && account.Password == call["pass"] && call["redirect_uri"] != null)
            {
                var token = Guid.NewGuid().ToString("N");
                _socialTokens[token] = Tuple.Create(account.Id, call["scope"] ?? "");
                _note("social network sign-in: " + account.Email + " for app " + call["client_id"]);
                call.Context.Response.Headers["Location"] = call["redirect_uri"] + "#access_token=" + token + "&expires_in=5183999";
                reply = null;
                return 302;
            }
            if (email != null)
                _note("social network sign-in refused for " + email);
            var form = new StringBuilder("<html><body>" + (email != null ? "<p>Wrong e-mail or password.</p>" : "") + "<form method=\"get\" action=\"https://" + call.Host + call.Path + "\">");
            foreach (var name in new[] { "client_id", "redirect_uri", "scope", "response_type" })
                form.Append("<input type=\"hidden\" name=\"" + name + "\" value=\"" + WebUtility.HtmlEncode(call[name] ?? "") + "\"/>");
            form.Append("<input type=\"text\" name=\"email\"/><input type=\"password\" name=\"pass\"/><input type=\"submit\" value=\"log in\"/></form></body></html>");
            call.ContentType = "text/html";
            reply = Encoding.UTF8.GetBytes(form.ToString());
            return 200;
        }
    }
}
