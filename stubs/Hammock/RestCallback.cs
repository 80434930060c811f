// Replacement of the Hammock library, written for this project.
namespace Hammock
{
    public delegate void RestCallback(RestRequest request, RestResponse response, object userState);
}
