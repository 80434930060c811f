// Replacement of the Hammock library, written for this project.
namespace Hammock.Web
{
    public class WebQueryResult
    {
        // 0 when no reply was received.
        public int ResponseHttpStatusCode { get; set; }
    }
}
