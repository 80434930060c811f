/*
 * Joins endpoint constants of VineNetworkController into path templates once, when this nested
 * class is first used. Where no slash is written between parts here, as in LIKERS or TAG, any
 * separator comes from the constants themselves.
 */
namespace valritec.Utilities
{
    public partial class VineNetworkController
    {
        /// <summary>
        /// API paths of the requests built from parameter objects, made of the endpoint constants.
        /// {0} is filled by the caller; {name} takes the parameter of that name.
        /// </summary>
        private static class VineApi
        {
            public static readonly string PROFILE_DETAILS = USER_PROFILE_URL + "/{0}";
            public static readonly string LIKERS = POSTS_URL + "{id}" + LIKES_URL;
            public static readonly string REVINERS = POSTS_URL + "{id}" + REPOSTS_URL;
            public static readonly string FOLLOWERS = USERS_URL + "/{userId}" + FOLLOWERS_URL;
            public static readonly string USER_FOLLOWING = USERS_URL + "/{userId}" + FOLLOWING_URL;
            public static readonly string SEARCH_PEOPLE = USER_SEARCH_URL + "{query}";
            public static readonly string TAG = TAGS_URL + "{0}";
            /// <summary>
            /// NOTIFICATION_COUNT and NOTIFICATIONS share the prefix and the {0} slot and differ
            /// only in the suffix.
            /// </summary>
            public static readonly string NOTIFICATION_COUNT = USER_TIMELINE_URL + "{0}" + NOTIFICATIONS_COUNT_URL;
            public static readonly string NOTIFICATIONS = USER_TIMELINE_URL + "{0}" + NOTIFICATIONS_URL;
            public static readonly string FOLLOW_REQUESTS = USERS_URL + "/{userId}" + FOLLOW_REQUESTS_URL;
            public static readonly string POST = POST_URL + "/{0}";
            /// <summary>
            /// Takes no parameter; the path is the constant unchanged.
            /// </summary>
            public static readonly string CHANNEL_LIST = CHANNEL_LIST_URL;
            public static readonly string FORGOT = FORGOT_PASSWORD_URL + "{email}";
            public static readonly string BLOCKED_USERS = USERS_URL + "/{userId}" + BLOCKED_URL;
            public static readonly string SEARCH_USERNAME = USER_SEARCH_URL + "{username}";
            public static readonly string SEARCH_TAGS = TAGS_SEARCH_URL + "{query}";
            public static readonly string ADD_COMMENT = POSTS_URL + "{pendingPostId}" + COMMENTS_URL;
            /// <summary>
            /// USER_PROFILE and UPDATE_CREDENTIALS give the same path.
            /// </summary>
            public static readonly string USER_PROFILE = USERS_URL + "/" + ME_URL;
            public static readonly string UPDATE_CREDENTIALS = USERS_URL + "/" + ME_URL;
            /// <summary>
            /// The only template that ends with a slash.
            /// </summary>
            public static readonly string CONTACT_LOOKUP = USERS_URL + "/" + ME_URL + FOLLOWING_URL + SUGGESTED_URL + CONTACTS_URL + "/";
            public static readonly string POST_AVATAR = USERS_URL + "/{0}";
        }
    }
}
