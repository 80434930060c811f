// Replacement of the Hammock library, written for this project.
namespace Hammock.Authentication.OAuth
{
    public class OAuthCredentials
    {
        public OAuthType Type { get; set; }

        public OAuthSignatureMethod SignatureMethod { get; set; }

        public OAuthParameterHandling ParameterHandling { get; set; }

        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        public string Token { get; set; }

        public string TokenSecret { get; set; }

        public string ClientUsername { get; set; }

        public string ClientPassword { get; set; }

        // Sent as oauth_version; left out of the request when null or empty.
        public string Version { get; set; }
    }
}
