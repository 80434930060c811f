// Replacement of the Hammock library, written for this project.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Hammock.Web;

namespace Hammock.Authentication.OAuth
{
    // One signed request: RequestAsync sends it, QueryResponse reports the reply on a thread-pool
    // thread with this query as sender, whatever the status (0 when no reply was received).
    public class OAuthWebQuery
    {
        public OAuthWebQuery(OAuthCredentials credentials)
        {
            Credentials = credentials;
        }

        public OAuthCredentials Credentials { get; }

        public WebMethod Method { get; set; } = WebMethod.Post;

        // Both are set before QueryResponse is raised.
        public WebQueryResult Result { get; private set; }

        public WebQueryResponse WebResponse { get; private set; }

        public event EventHandler<WebQueryResponseEventArgs> QueryResponse;

        public void RequestAsync(string url, object userState)
        {
            HttpRequestMessage message = WebTransport.CreateRequest(Method, url, new List<KeyValuePair<string, string>>(), Credentials);
            Task.Run(async () =>
            {
                WebTransport.Reply reply = await WebTransport.ExecuteAsync(message).ConfigureAwait(false);
                Result = new WebQueryResult { ResponseHttpStatusCode = reply.StatusCode };
                WebResponse = new WebQueryResponse { Headers = reply.Headers };
                QueryResponse?.Invoke(this, new WebQueryResponseEventArgs(reply.Body, userState));
            });
        }
    }
}
