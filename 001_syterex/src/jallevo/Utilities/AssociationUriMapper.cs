/*
 * Redirects incoming navigation URIs. Pages in the login, signup and launch flow pass through
 * untouched; every other URI goes to the launch page when no auth key is stored. With a key,
 * profile association links go to the profile page and lens launches to the capture page.
 */
#region

using System;
using System.Net;
using System.Windows.Navigation;
using valritec.Models;

#endregion

namespace jallevo.Utilities
{
    public class AssociationUriMapper : UriMapperBase
    {
        private string tempUri;

        public override Uri MapUri(Uri uri)
        {
            tempUri = HttpUtility.UrlDecode(uri + "");

            bool authDataExists = !String.IsNullOrEmpty(VineAuthData.Key);

            var discardUris = new System.Collections.Generic.Dictionary<string, bool>();
            discardUris.Add(VineConstants.URL_SETTINGS_WEB_VIEW_PAGE, true);
            discardUris.Add(VineConstants.URL_VINE_LAUNCH_PAGE, true);
            discardUris.Add(VineConstants.URL_VINE_LOGIN_PAGE, true);
            discardUris.Add(VineConstants.URL_FORGOT_PASSWORD_PAGE, true);
            discardUris.Add(VineConstants.URL_VINE_SIGNUP_PAGE1, true);
            discardUris.Add(VineConstants.URL_VINE_SIGNUP_PAGE2, true);

            // Compares the raw URI's path before any '?' against the pass-through list.
            if(discardUris.ContainsKey(uri.ToString().Split('?')[0]))
            {
                return uri;
            }

            if(authDataExists)
            {
                if(tempUri.Contains(VineConstants.URI_PROFILE_ASSOCIATION))
                {
                    // The user id is whatever follows the last '/', e.g. a decoded URI ending
                    // '/123' gives id 123.
                    int index = tempUri.LastIndexOf("/");
                    var id = tempUri.Substring(index + 1);
                    return new Uri(VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + id, UriKind.Relative);
                }
                else if(tempUri.EndsWith(VineConstants.QUERY_LENSAPPLAUNCH))
                {
                    return new Uri(VineConstants.URL_VINE_CAPTURE_PAGE, UriKind.Relative);
                }
            }
            else
            {
                return new Uri(VineConstants.URL_VINE_LAUNCH_PAGE, UriKind.Relative);
            }

            return uri;
        }
    }
}
