// Replacement of the Hammock library, written for this project.
using System.Net;

namespace Hammock.Web
{
    public class WebQueryResponse
    {
        // Empty when no reply was received.
        public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
    }
}
