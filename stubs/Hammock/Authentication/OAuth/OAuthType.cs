// Replacement of the Hammock library, written for this project.
namespace Hammock.Authentication.OAuth
{
    public enum OAuthType
    {
        // Signs with the consumer pair and the user's token pair.
        ProtectedResource,

        // xAuth: signs with the consumer pair and sends x_auth_username, x_auth_password and
        // x_auth_mode=client_auth as request parameters.
        ClientAuthentication
    }
}
