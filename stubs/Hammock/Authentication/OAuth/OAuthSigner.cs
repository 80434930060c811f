// Replacement of the Hammock library, written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Hammock.Authentication.OAuth
{
    // OAuth 1.0a HMAC-SHA1 signing (RFC 5849, section 3).
    internal static class OAuthSigner
    {
        internal static string GetAuthorizationHeader(OAuthCredentials credentials, string method, string url, IEnumerable<KeyValuePair<string, string>> formParameters)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            return GetAuthorizationHeader(credentials, method, url, formParameters, nonce, timestamp);
        }

        internal static string GetAuthorizationHeader(OAuthCredentials credentials, string method, string url, IEnumerable<KeyValuePair<string, string>> formParameters, string nonce, string timestamp)
        {
            List<KeyValuePair<string, string>> oauth = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", credentials.ConsumerKey),
                new KeyValuePair<string, string>("oauth_nonce", nonce),
                new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"),
                new KeyValuePair<string, string>("oauth_timestamp", timestamp)
            };
            if (!string.IsNullOrEmpty(credentials.Token))
            {
                oauth.Add(new KeyValuePair<string, string>("oauth_token", credentials.Token));
            }
            if (!string.IsNullOrEmpty(credentials.Version))
            {
                oauth.Add(new KeyValuePair<string, string>("oauth_version", credentials.Version));
            }

            string baseString = GetSignatureBaseString(method, url, oauth.Concat(formParameters));
            oauth.Add(new KeyValuePair<string, string>("oauth_signature", Sign(baseString, credentials.ConsumerSecret, credentials.TokenSecret)));
            return "OAuth " + string.Join(", ", oauth.Select(p => PercentEncode(p.Key) + "=\"" + PercentEncode(p.Value) + "\""));
        }

        // The query of the URL is part of the parameters; its fragment is not.
        internal static string GetSignatureBaseString(string method, string url, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            Uri uri = new Uri(url);
            string baseUri = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant()
                + (uri.IsDefaultPort ? string.Empty : ":" + uri.Port.ToString(CultureInfo.InvariantCulture))
                + uri.AbsolutePath;

            IEnumerable<string> normalized = ParseQuery(url).Concat(parameters)
                .Select(p => new KeyValuePair<string, string>(PercentEncode(p.Key), PercentEncode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value);

            return method.ToUpperInvariant() + "&" + PercentEncode(baseUri) + "&" + PercentEncode(string.Join("&", normalized));
        }

        internal static string Sign(string baseString, string consumerSecret, string tokenSecret)
        {
            byte[] key = Encoding.ASCII.GetBytes(PercentEncode(consumerSecret) + "&" + PercentEncode(tokenSecret));
            return Convert.ToBase64String(HMACSHA1.HashData(key, Encoding.ASCII.GetBytes(baseString)));
        }

        // RFC 3986 percent-encoding of the UTF-8 bytes: only unreserved characters stay as they are.
        internal static string PercentEncode(string value)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return builder.ToString();
        }

        private static IEnumerable<KeyValuePair<string, string>> ParseQuery(string url)
        {
            int start = url.IndexOf('?');
            if (start < 0)
            {
                yield break;
            }
            int end = url.IndexOf('#', start);
            string query = end < 0 ? url.Substring(start + 1) : url.Substring(start + 1, end - start - 1);
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                yield return new KeyValuePair<string, string>(Decode(name), Decode(value));
            }
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
