namespace windows_phone.Social
{
    /// <summary>
    /// The app's Twitter consumer key and secret.
    /// </summary>
    public class TwitterVineApp
    {
        public static string API_KEY = "consumer-key";
        public static string API_SECRET = "consumer-secret";
    }

    /// <summary>
    /// The app's Facebook app id.
    /// </summary>
    public class Facebook
    {
        public static string API_KEY = "app-id";
    }
}
