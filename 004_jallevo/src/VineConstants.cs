/*
 * Keeps the app's shared literal values in one place: asset and page paths, web addresses,
 * validation patterns, storage and query-string keys, tile file layouts and a few sizes. Nearly
 * all members are public static fields rather than constants, so they are initialized before first
 * use and any code can reassign them at run time. Field initializers run in declaration order,
 * which matters for the few values built from other fields. The nested NotificationTypes class
 * holds compile-time integer codes.
 */
using System;

namespace jallevo
{
    public class VineConstants
    {
        /// <summary>
        /// These two are const, so their values are copied into calling code at compile time; every
        /// other string in the outer class is a static field read at run time.
        /// </summary>
        public const string REMOVEFAVURI = "/Assets/Appbar/unpin.png";
        public const string FAVURI = "/Assets/Appbar/pin.png";

        public static string APP_NAME = "Vine";
        public static string VINE_BASE_URL = "https://videoapp.example";
        /// <summary>
        /// Built from VINE_BASE_URL during static initialization, which works only because the base
        /// field is declared above it; reassigning VINE_BASE_URL later leaves this value unchanged.
        /// </summary>
        public static string EXPLORE_URL = (VINE_BASE_URL + "/explore/v3");
        public static string VINE_TOS_URL = "https://www.videoapp.example/terms";
        public static string ATTRIBUTION_URL = "/Assets/Attributions.html";
        public static string PRIVACY_POLICY_URL = "https://www.videoapp.example/privacy";
        public static string TWITTER_TOS_URL = "https://socialnet.example/tos";
        public static string TWITTER_PRIVACY_POLICY_URL = "https://socialnet.example/privacy";
        /// <summary>
        /// Captures the four address values in this order when the type initializes; moving this
        /// line above any of those fields would put null in that slot, and later changes to the
        /// fields do not reach the array.
        /// </summary>
        public static string[] APPLICATION_URLS = { PRIVACY_POLICY_URL, TWITTER_TOS_URL, VINE_TOS_URL, TWITTER_PRIVACY_POLICY_URL };
        public static string VINE_TOS_CSS = ".www-page .container {margin-left: 24px;margin-right: 24px;}"; //Modifies the terms of service page to ensure text does not touch the edges of the device.
        public static string KEY_CSS = "css";

        // capture
        public static string VINE_CAPTURE_FILENAME_BASE = "shared\\transfers\\out-";
        public static string VINE_SPLASH_SCREEN_VIDEO = "/Assets/Videos/vine_splash.mp4";

        // tiles
        public static string VINE_FLIP_CYCLE_TILE_MEDIUM = "/Assets/Tiles/FlipCycleTileMedium.png";
        /// <summary>
        /// Written as a verbatim string with backslash separators, unlike the slash-separated asset
        /// paths around it; VINE_TAGS_CYCLIC_TILE_MEDIUM is written the same way.
        /// </summary>
        public static string VINE_CAPTURE_ICONIC_TILE_MEDIUM = @"\Assets\Tiles\Capture_Medium.png";
        public static string VINE_SEARCH_PEOPLE_ICONIC_TILE_MEDIUM = "/Assets/Tiles/Tile_Search_Medium.png";
        public static string VINE_SEARCH_TAGS_ICONIC_TILE_MEDIUM = "/Assets/Tiles/Tile_Tags_Medium.png";

        public static string VINE_SEARCH_PEOPLE_ICONIC_TILE_SMALL = "/Assets/Tiles/Tile_Search_Small.png";
        public static string VINE_SEARCH_TAGS_ICONIC_TILE_SMALL = "/Assets/Tiles/Tile_Tags_Small.png";

        public static string VINE_TAGS_CYCLIC_TILE_MEDIUM = @"\Assets\Tiles\Tile_Tags_Medium.png";
        public static string REGEX_VALIDATE_EMAIL = @"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        /// <summary>
        /// Unanchored, so a match test succeeds if any single character is neither whitespace nor a
        /// hyphen: "a b" matches, while "" and "- -" do not.
        /// </summary>
        public static string REGEX_VALIDATE_PASSWORD = @"[^\s-]";
        /// <summary>
        /// Anchored at both ends and requiring at least one character, so an empty name fails; the
        /// hyphen at the end of the class is literal, and spaces are allowed anywhere.
        /// </summary>
        public static string REGEX_VALIDATE_USERNAME = @"^([a-zA-Z0-9 _!~-]+$)";

        // keys for query strings
        public static string KEY_USER_ID = "user_id";
        public static string KEY_CHANNEL_ID = "channel_id";
        public static string KEY_CHANNEL = "channel";
        public static string KEY_POST_ID = "post_id";
        public static string KEY_ID = "id";
        public static string KEY_TAG = "tag";

        public static string EMAIL_LOGIN_INDICATOR = "email";

        public static string KEY_VINEAUTHDATA_USERNAME = "username";
        public static string KEY_VINEAUTHDATA_USERID = "userid";
        public static string KEY_VINEAUTHDATA_KEY = "key";
        public static string KEY_VINEAUTHDATA_LASTLAUNCHED = "lastlaunched";
        public static string KEY_SIGNUPUSERIMAGE = "vinephoto.jpg";
        public static string KEY_PLATFORM = "platform";

        // key for post likers+revines collection
        public static string KEY_POSTLIKERS = "likes";
        public static string KEY_POSTREVINERS = "revines";
        /// <summary>
        /// Same text as PARAM_POSTID but not KEY_POST_ID ("post_id"); a value stored under one
        /// spelling is not found under the other.
        /// </summary>
        public static string KEY_POSTID = "postId";
        public static string KEY_TYPE = "type";
        public static string KEY_URL_TYPE = "url_type";
        public static string KEY_FOLLOWERS = "followers";
        public static string KEY_FOLLOWING = "following";
        public static string KEY_LAST_ACTIVITY_FETCH_TS = "last_activity_fetch_ts";


        // Constants for VineSettingsPage
        public static string KEY_CONNECTED = "connected";
        public static string KEY_SETTINGSDATA_MUTE = "mute";
        public static string KEY_HIDESENSITIVEDATA = "hidesensitivedata";
        public static string KEY_SHOW_KEYBOARD = "showKeyboard";
        
        public static string KEY_SETTINGSDATA_FIRST_RUN = "firstRunUserSet"; // used to determine if a login has ever occurred, for setting some default settings


        // Constants for VineCommentPage
        public static string ENTITY_TYPE_POST = "post";
        public static string ENTITY_TYPE_MENTION = "mention";
        public static string ENTITY_TYPE_USER = "user";
        public static string PARAM_POSTID = "postId";

        // Constants for Notifications types
        public static class NotificationTypes
        {
            /// <summary>
            /// Declared const so they can serve as switch case labels, which the static int fields
            /// of the outer class cannot.
            /// </summary>
            public const int FOLLOW_REQUEST = 13;
            public const int NOW_FOLLOWING_YOU = 1;
        }


        // Constants for DataSelectionFil
        public static int GLOBAL_SIZE = 20;
        public static int SCHEDULER_SIZE = 9;
        public static int PAGE_DEFAULT = 1;
        public static int VINE_TIMELINE_MAX_PAGES = 5;
        public static int VINE_USERS_MAX_PAGES = 10;

        // Constants for VineViewPostPage
        public static int MAX_COMMENT_LENGTH = 120;
        public static int DEFAULT_AVATAR_PHOTO_HEIGHT = 400;
        public static string APP_BAR_COMMENT = "app_bar_type_comment";
        public static string APP_BAR_SEARCH = "app_bar_type_search";
        public static int DEFAULT_APP_BAR_HEIGHT = 90;
        public static int APP_BAR_HEIGHT_720p = 100;

        // Constants for Twitter Integration
        // main app
        public static string KEY_TWITTERAUTHDATA_ACCESSTOKEN = "twitter_accesstoken";
        public static string KEY_TWITTERAUTHDATA_ACCESSTOKENSECRET = "twitter_accesstokensecret";

        // Constants for VineLoginPage
        public static string QS_ISTWITTERLOGIN = "isTwitterLogin";

        // Constants for WP8
        public static string GET_VINE_APP_URL = "https://get.videoapp.example";
        /// <summary>
        /// Holds the same text as URI_PROFILE_ASSOCIATION; the two are separate fields, so editing
        /// one does not change the other.
        /// </summary>
        public static string GOTO_VINE_PREFIX = "vine://user/";
        public static string CrashReportEmailToAddress = "support@videoapp.example";

        /// <summary>
        /// A string, not a bool: the default string equality is case-sensitive, so "True" does not
        /// equal this value.
        /// </summary>
        public static string VALUE_TRUE = "true";

        public static int MAGIC_NUMBER_POST_PIVOT_HEADER = 90;
        public static string DEFAULT_AVATAR_IMAGE = "default_avatar.png";
        // Constants for Navigation URI's

        public static string URL_VINE_LAUNCH_PAGE = @"/VineLaunchPage.xaml";
        /// <summary>
        /// Each page path starts with a slash and names a .xaml file; the QS_ fields further down
        /// hold query-string names.
        /// </summary>
        public static string URL_VINE_MAIN_PAGE = @"/VineMainPage.xaml";
        public static string URL_VINE_CAPTURE_PAGE = @"/CapturePage.xaml";
        public static string URL_VINE_CAPTURE_SHARE_PAGE = @"/CaptureSharePage.xaml";
        public static string URL_VINE_SHARE_PAGE = @"/VineSharePage.xaml";
        public static string URL_VINE_SIGNUP_PAGE1 = @"/VineSignUpPage1.xaml";
        public static string URL_VINE_SIGNUP_PAGE2 = @"/VineSignUpPage2.xaml";
        public static string URL_VINE_LOGIN_PAGE = @"/LoginPage.xaml";
        public static string URL_USER_LIST_PAGE = @"/UserListPage.xaml";
        public static string URL_PROFILE_PAGE = @"/VineProfilePage.xaml";
        public static string URL_SEARCH_PAGE = @"/VineSearchPage.xaml";
        public static string URL_SETTINGS_PAGE = @"/VineSettingsPage.xaml";
        public static string URL_SETTINGS_WEB_VIEW_PAGE = @"/VineSettingsWebViewPage.xaml";
        public static string URL_TAGS_TIMELINE_PAGE = @"/VineTagsTimeline.xaml";
        public static string URL_VIEW_POST_PAGE = @"/VineViewPostPage.xaml";
        public static string URL_VINE_CHANNELS_PAGE = @"/VineChannels.xaml";
        public static string URL_VINE_COMMENT_PAGE = @"/VineCommentPage.xaml";
        public static string URL_EXPLORE_PAGE = @"/VineExplorePage.xaml";
        public static string URL_FIND_PEOPLE_PAGE = @"/VineFindPeoplePage.xaml";
        public static string URL_FORGOT_PASSWORD_PAGE = @"/ForgotPasswordPage.xaml";
        public static string URL_UPLOAD_STATUS_PAGE = @"/UploadStatusPage.xaml";
        public static string URL_DRAFTS_PAGE = @"/VineDraftsPage.xaml";

        public static string QS_REDIRECTURL = "redirectUrl";
        public static string QS_GOBACK = "goBack";
        public static string QS_CAMEFROMMAIN = "cameFromMain";

        // Constants for Deep Links and Protocol Association (aka urischemehandler)
        public static string URI_PROFILE_ASSOCIATION = "vine://user/";

        // Constants for Tiles and Images
        public static string TILE_IMAGE_SAVEPATH = @"Shared/ShellContent/{0}_";
        public static string TILE_IMAGE_DIRECTORY = @"Shared/ShellContent/";
        /// <summary>
        /// The per-user folders nest: with 42 as the argument this is
        /// "Shared/ShellContent/Vine/42/", the avatar folder below adds "Avatar/", and the scaled
        /// folder adds "Scaled/" under that.
        /// </summary>
        public static string TILE_USER_DIRECTORY = @"Shared/ShellContent/Vine/{0}/";
        public static string TILE_ROOT_DIRECTORY = @"Shared/ShellContent/Vine/";
        public static string TILE_USER_AVATAR_DIRECTORY = @"Shared/ShellContent/Vine/{0}/Avatar/";
        public static string TILE_USER_SCALEDAVATAR_DIRECTORY = @"Shared/ShellContent/Vine/{0}/Avatar/Scaled/";
        /// <summary>
        /// Appended to the formatted scaled-avatar directory, giving for example
        /// "Shared/ShellContent/Vine/42/Avatar/Scaled/Scaled.jpeg".
        /// </summary>
        public static string TILE_USER_SCALEDAVATAR_NAME = @"Scaled.jpeg";
        
        // Search Tiles
        public static string TILE_SEARCHTILES_PREFIX = @"Shared/ShellContent/Vine/SearchTile_";
        /// <summary>
        /// These formats fill one placeholder with a folder name under the Vine root, and each one
        /// names a different image file in that folder.
        /// </summary>
        public static string TILE_SEARCHPEOPLESMALL_FORMAT = @"Shared/ShellContent/Vine/{0}/PersonImageSearchSmall.jpg";
        public static string TILE_SEARCHTAGSSMALL_FORMAT = @"Shared/ShellContent/Vine/{0}/TagImageSearchSmall.jpg";
        public static string TILE_TAGSSMALL_FORMAT = @"Shared/ShellContent/Vine/{0}/TagImageSmall.jpg";

        // Pin People Search Tile Constants
        public static string TILE_SEARCHPEOPLE_FORMAT = @"Shared/ShellContent/Vine/{0}/PersonImageSearch.jpg";
        public static string TILE_SEARCHTAGS_FORMAT = @"Shared/ShellContent/Vine/{0}/TagImageSearch.jpg";
        public static string TILE_TAGS_FORMAT = @"Shared/ShellContent/Vine/{0}/TagImage.jpg";


        public static int TILE_DEFAULT_PROFILEIMAGE_INDEX = 0;

        /// <summary>
        /// Written as a complete name=value pair rather than a bare key like the KEY_ fields.
        /// </summary>
        public static string QUERY_LENSAPPLAUNCH = "Action=ViewfinderLaunch";

        public static string KEY_SEARCHTEXT = "searchText";
        public static string KEY_SEARCHPIVOT = "searchPivot";

        public static string KEY_PERSON_SEARCH = "searchPerson";
        public static string KEY_TAG_SEARCH = "searchTag";
        public static string KEY_HASSEARCHRESULTS = "hasSearchResults";
    }
}
