/*
 * Holds a Facebook Graph user profile and its permission list, both read from JSON. SetPermission
 * fills the list from a second response, and HasPublishPermission then reports whether publish
 * rights were granted.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using windows_phone.Social;

//https://developers.facebook.com/docs/reference/opengraph/object-type/user/
class FBAuthData
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("username")]
    public string UserName { get; set; }

    [JsonProperty("data")]
    public List<Dictionary<string, int>> PermissionData { get;set; } //[0] is a 1/0 set showing whether the user has allowed the app to publish on their behalf.

    public bool HasPublishPermission
    {
        // True only when the first permission entry maps publish_actions to 1; an empty list gives
        // false.
        get { return this.PermissionData.Count > 0 && PermissionData[0].ContainsKey(AppSettingsFb.publishActionsKey) && PermissionData[0][AppSettingsFb.publishActionsKey]==1; }
    }

    internal void SetPermission(string input)
    {
        this.PermissionData = JsonConvert.DeserializeObject<FBAuthData>(input).PermissionData;
    }
}
