// Replacement of the Hammock library, written for this project.
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Hammock.Web;

namespace Hammock
{
    public class RestClient
    {
        public string Authority { get; set; }

        // Kept for the callers' sake; it changes nothing here.
        public bool HasElevatedPermissions { get; set; }

        // Sends the request and calls back on a thread-pool thread, also on an HTTP error status
        // or a network failure (status 0, empty content).
        public void BeginRequest(RestRequest request, RestCallback callback)
        {
            string url = (Authority ?? string.Empty).TrimEnd('/') + "/" + (request.Path ?? string.Empty).TrimStart('/');
            HttpRequestMessage message = WebTransport.CreateRequest(request.Method, url, request.Parameters, request.Credentials);
            Task.Run(async () =>
            {
                WebTransport.Reply reply = await WebTransport.ExecuteAsync(message).ConfigureAwait(false);
                RestResponse response = new RestResponse
                {
                    StatusCode = (HttpStatusCode)reply.StatusCode,
                    Content = reply.Body
                };
                callback?.Invoke(request, response, null);
            });
        }
    }
}
