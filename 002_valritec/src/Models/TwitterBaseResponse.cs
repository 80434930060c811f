/*
 * Deserializes the "errors" list of a Twitter reply and turns known error codes into localized
 * messages from AppResources.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using jallevo.Resources;

namespace valritec.Models
{
    public class TwitterBaseResponse
    {
        [JsonProperty("errors")]
        public ObservableCollection<TwitterError> Errors { get; set; }

        /// <summary>
        /// Linear scan; a null Errors list, as when the reply had no "errors" field, counts as no
        /// error.
        /// </summary>
        public bool ContainsError(int errorCode)
        {
            if(Errors!=null)
                foreach (var e in Errors)
                    if (e.Code == errorCode)
                        return true;
            return false;
        }

        /// <summary>
        /// Codes are checked in fixed order, so a reply holding both 32 and 187 yields
        /// InvalidLogin; no matching code returns null.
        /// </summary>
        public string ErrorMessage()
        {
            if (ContainsError(32))
                return AppResources.InvalidLogin;

            if (ContainsError(187))
                return AppResources.TwitterDuplicatePost;

            if (ContainsError(231))
                return AppResources.Twitter2FactorLoginError;

            return null;
        }
    }
}
