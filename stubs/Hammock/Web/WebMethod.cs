// Replacement of the Hammock library, written for this project.
namespace Hammock.Web
{
    public enum WebMethod
    {
        Get,
        Post
    }
}
