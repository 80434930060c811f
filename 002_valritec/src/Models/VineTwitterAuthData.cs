/*
 * Keeps the Twitter access token and its secret in static properties, so one pair is shared
 * app-wide until overwritten.
 */
namespace valritec.Models
{
    public class VineTwitterAuthData
    {
        #region These are modified when we load or append data to the Timeline
        public static string AccessToken
        {
            get;
            set;
        }
        public static string AccessTokenSecret
        {
            get;
            set;
        }
        #endregion
    }
}
