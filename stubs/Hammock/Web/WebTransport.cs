// Replacement of the Hammock library, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Hammock.Authentication.OAuth;
using Microsoft.Phone.StandIn;

namespace Hammock.Web
{
    internal static class WebTransport
    {
        private static readonly HttpClient Client = new HttpClient();

        internal sealed class Reply
        {
            public int StatusCode { get; set; }

            public string Body { get; set; } = string.Empty;

            public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
        }

        // The one place every request of the library goes through; the phone's network decides
        // where a host is reached.
        internal static Task<HttpResponseMessage> Send(HttpRequestMessage request)
        {
            request.RequestUri = PhoneNetwork.Map(request.RequestUri);
            return Client.SendAsync(request);
        }

        // Parameters go into the query for GET and into a form body for POST; with credentials
        // the request is signed with an OAuth 1.0a Authorization header.
        internal static HttpRequestMessage CreateRequest(WebMethod method, string url, IEnumerable<KeyValuePair<string, string>> parameters, OAuthCredentials credentials)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>(parameters);
            if (credentials != null && credentials.Type == OAuthType.ClientAuthentication)
            {
                fields.Add(new KeyValuePair<string, string>("x_auth_username", credentials.ClientUsername));
                fields.Add(new KeyValuePair<string, string>("x_auth_password", credentials.ClientPassword));
                fields.Add(new KeyValuePair<string, string>("x_auth_mode", "client_auth"));
            }

            string encoded = string.Join("&", fields.Select(p => OAuthSigner.PercentEncode(p.Key) + "=" + OAuthSigner.PercentEncode(p.Value)));
            bool isPost = method == WebMethod.Post;
            if (!isPost && encoded.Length > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + encoded;
            }

            HttpRequestMessage request = new HttpRequestMessage(isPost ? HttpMethod.Post : HttpMethod.Get, url);
            if (isPost)
            {
                request.Content = new StringContent(encoded, Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            if (credentials != null)
            {
                IEnumerable<KeyValuePair<string, string>> signedFields = isPost ? fields : Enumerable.Empty<KeyValuePair<string, string>>();
                string authorization = OAuthSigner.GetAuthorizationHeader(credentials, request.Method.Method, url, signedFields);
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }
            return request;
        }

        // Never throws for a failed exchange: no reply gives status 0, an empty body and no headers.
        internal static async Task<Reply> ExecuteAsync(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await Send(request).ConfigureAwait(false))
                {
                    Reply reply = new Reply
                    {
                        StatusCode = (int)response.StatusCode,
                        Body = await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    };
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                    {
                        foreach (string value in header.Value)
                        {
                            reply.Headers.Add(header.Key, value);
                        }
                    }
                    return reply;
                }
            }
            catch (HttpRequestException)
            {
                return new Reply();
            }
            catch (OperationCanceledException)
            {
                return new Reply();
            }
            finally
            {
                request.Dispose();
            }
        }
    }
}
