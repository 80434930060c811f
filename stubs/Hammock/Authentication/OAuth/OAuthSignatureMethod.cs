// Replacement of the Hammock library, written for this project.
namespace Hammock.Authentication.OAuth
{
    public enum OAuthSignatureMethod
    {
        HmacSha1
    }
}
