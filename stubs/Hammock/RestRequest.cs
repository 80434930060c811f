// Replacement of the Hammock library, written for this project.
using System.Collections.Generic;
using Hammock.Authentication.OAuth;
using Hammock.Web;

namespace Hammock
{
    public class RestRequest
    {
        internal List<KeyValuePair<string, string>> Parameters { get; } = new List<KeyValuePair<string, string>>();

        // Relative to RestClient.Authority; may carry a query string.
        public string Path { get; set; }

        public WebMethod Method { get; set; } = WebMethod.Get;

        public OAuthCredentials Credentials { get; set; }

        // A form field for POST, a query parameter for GET.
        public void AddParameter(string name, string value)
        {
            Parameters.Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
