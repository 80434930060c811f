/*
 * Builds and sends account requests for the signed-in user: commenting on a post, uploading
 * contacts, editing the profile, linking social accounts and replacing the avatar. Each method
 * puts form fields keyed by class constants into URL-encoded or multipart content. It then passes
 * that content, with a URL joined from BASE_URL and route constants, to IssuePostRequest or
 * IssuePutRequest and returns the awaited response. Every method reads VineAuthData.UserId, so a
 * user must already be signed in. UpdateProfile sends the profile PUT only after a separate
 * explicit-content call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using valritec.Models;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace valritec.Utilities
{
    public partial class VineNetworkController : VineNetworkControllerBase
    {
        #region User Methods

        /// <summary>
        /// The URL is joined as BASE_URL + POSTS_URL + postId + COMMENTS_URL with no separator
        /// added around postId, so any slashes must come from the constants.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineUserComments>> CommentOnPost(string postId, string comment)
        {
            var form = new List<KeyValuePair<string, string>>();
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_USERID, VineAuthData.UserId));
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_COMMENT, comment));
            var content = new FormUrlEncodedContent(form);

            return await IssuePostRequest<VineUserComments>(VineNetworkController.BASE_URL + VineNetworkController.POSTS_URL + postId + VineNetworkController.COMMENTS_URL, content);
        }

        /// <summary>
        /// Reads the address book as JSON from GetUserContactsAsJson, then sends it with the device
        /// region as a multipart PUT, and returns the user list the server sends back.
        /// </summary>
        public async static Task<VineBaseServerResponse<ObservableCollection<VineUser>>> UploadContactsAndGetContactList()
        {
            //Get a json string containing the user's phone numbers and email addresses
            var addressBookJson = await GetUserContactsAsJson();

            //Upload the user's Address Book information to the server and return the resulting list of contacts
            var postParams = new MultipartFormDataContent();
            // Both parts are UTF-8 bytes in a ByteArrayContent that carries only a part name, with
            // no file name or content type.
            var encoding = new UTF8Encoding();
            postParams.Add(new ByteArrayContent(encoding.GetBytes(addressBookJson)), VineNetworkController.PARAM_ADDRESS_BOOK);
            // TwoLetterISORegionName gives a code such as "US" or "GB", taken from the current
            // Windows region setting rather than the UI language.
            postParams.Add(new ByteArrayContent(encoding.GetBytes(System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName)), VineNetworkController.PARAM_LOCALE);
            // A "/" is added only before the user id, so the following, suggested and contacts
            // segments must carry their own separators.
            return await IssuePutRequest<ObservableCollection<VineUser>>(VineNetworkController.BASE_URL + VineNetworkController.USERS_URL + "/" + VineAuthData.UserId + VineNetworkController.FOLLOWING_URL + VineNetworkController.SUGGESTED_URL + VineNetworkController.CONTACTS_URL, postParams);
        }

        /// <summary>
        /// Empty or whitespace name and email are left out. A non-null phoneNumber is always sent,
        /// so an empty string is sent as an empty field. Description and location are added
        /// whatever their value.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineAuthData>> UpdateProfile(string name, string description, string location, string email, string phoneNumber, bool isPrivate, bool hasExplicitContent)
        {
            var form = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrWhiteSpace(name))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_USERNAME, name));
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_DESCRIPTION, description));
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_LOCATION, location));
            if (!String.IsNullOrWhiteSpace(email))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_EMAIL, email));
            if (phoneNumber != null)
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_PHONE_NUMBER, phoneNumber));
            // The privacy flag goes to the server as the string "1" or "0".
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_PRIVATE, isPrivate ? "1" : "0"));


            //Get response on whether "explicit content" setting was changed successfully
            VineBaseServerResponse<VineAuthData> explicitSettingResult;
            // The explicit flag uses its own request and runs first. If that call returns null or
            // Success is not true, that response, possibly null, is returned and the other profile
            // fields are never sent.
            if (hasExplicitContent)
                explicitSettingResult = await VineNetworkController.SetExplicit(VineAuthData.UserId);
            else
                explicitSettingResult = await VineNetworkController.ClearExplicit(VineAuthData.UserId);

            //If explicit content change failed exit the function
            if (explicitSettingResult == null || explicitSettingResult.Success != true)
                return explicitSettingResult;


            // The form is filled before the explicit call but encoded only here, once that call
            // has succeeded.
            var content = new FormUrlEncodedContent(form);
            return await IssuePutRequest<VineAuthData>(VineNetworkController.BASE_URL + VineNetworkController.USERS_URL + "/" + VineAuthData.UserId, content);
        }

        /// <summary>
        /// MyProfileUpdated is set before the request is sent, so it stays true even if the request
        /// fails. Null or empty arguments are left out of the form, so with both empty the PUT goes
        /// out with an empty body.
        /// </summary>
        public async static Task<VineBaseServerResponse<object>> LinkFacebookAccount(string facebookId, string facebookOauthToken)
        {
            VineNetworkController.MyProfileUpdated = true;

            var form = new List<KeyValuePair<string, string>>();
            if (!String.IsNullOrEmpty(facebookId))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_FACEBOOK_ID, facebookId));
            if (!String.IsNullOrEmpty(facebookOauthToken))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_FACEBOOK_TOKEN, facebookOauthToken));

            var content = new FormUrlEncodedContent(form);
            return await IssuePutRequest<object>(VineNetworkController.BASE_URL + VineNetworkController.USERS_URL + "/" + VineAuthData.UserId, content);
        }

        /// <summary>
        /// Follows the same steps as LinkFacebookAccount with three Twitter fields, each left out
        /// when null or empty.
        /// </summary>
        public async static Task<VineBaseServerResponse<object>> LinkTwitterAccount(string twitterId, string twitterOauthToken, string twitterOauthSecret)
        {
            VineNetworkController.MyProfileUpdated = true;

            var form = new List<KeyValuePair<string, string>>();
            if (!String.IsNullOrEmpty(twitterId))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_TWITTERID, twitterId));
            if (!String.IsNullOrEmpty(twitterOauthToken))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_TWITTEROAUTHTOKEN, twitterOauthToken));
            if (!String.IsNullOrEmpty(twitterOauthSecret))
                form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_TWITTEROAUTHSECRET, twitterOauthSecret));

            var content = new FormUrlEncodedContent(form);
            return await IssuePutRequest<object>(VineNetworkController.BASE_URL + VineNetworkController.USERS_URL + "/" + VineAuthData.UserId, content);
        }

        /// <summary>
        /// Uploads the stream under a fixed file name with the JPEG type. It then saves the
        /// returned URL on the user resource, with a PUT to the same endpoint UpdateProfile uses.
        /// </summary>
        public async static Task<VineBaseServerResponse<VineMediaResponse>> UploadAvatar(Stream result)
        {
            //Upload the avatar to S3
            var avatarImageUrl = await UploadMediaFromStream(VineNetworkController.UPDATE_AVATAR_URL, "1.3.4.jpg", result, VALUE_IMG_JPEG);

            //Update the profile with the new URL from S3
            var form = new List<KeyValuePair<string, string>>();
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_AVATAR_URL, avatarImageUrl));
            // The current username is sent back unchanged, so this field does not rename the
            // account.
            form.Add(new KeyValuePair<string, string>(VineNetworkController.KEY_USERNAME, VineAuthData.Username)); //Don't ask why, but this is what Vine does.
            var content = new FormUrlEncodedContent(form);
            return await IssuePutRequest<VineMediaResponse>(VineNetworkController.BASE_URL + VineNetworkController.USERS_URL + "/" + VineAuthData.UserId, content);
        }

        #endregion
    }
}
