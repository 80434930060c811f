// Replacement of the Hammock library, written for this project.
using System.Net;

namespace Hammock
{
    public class RestResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Content { get; set; }
    }
}
