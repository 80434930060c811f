/*
 * Sends the app's HTTP calls to the API and media hosts and turns each JSON reply into a
 * VineBaseServerResponse<T>. Every request gets the client-id, Accept-Language and, when a session
 * key exists, session headers. GET and DELETE retry up to three times, while POST/PUT and media
 * uploads try once. A failed WebException has its error body parsed by
 * CheckIfUnauthorizedAndParseResponse, which raises the invalid-session event on code 103. All
 * state is static: a GET cache keyed by Uri, shared by every caller until ClearCache, and an
 * error-string list behind the ErrorHandling members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using valritec.Models;
using valritec.Utilities;

namespace valritec
{
    public class VineNetworkControllerBase
    {
        #region Private Variables

        private const string BASE_URL = "https://api.videoclips.example";
        private const string BASE_MEDIA_URL = "https://media.videoclips.example/upload/";
        private const string KEY_USER_AGENT = "User-Agent";
        private const string KEY_IF_MODIFIED_SINCE = "If-Modified-Since";
        private const string KEY_ACCEPT_LANGUAGE = "Accept-Language";
        /// <summary>
        /// Public so that other code can send the same client-identification header name and value.
        /// </summary>
        public const string KEY_VINE_CLIENT_ID = "X-Vine-Client";
        private const string KEY_SESSION_ID = "vine-session-id";
        private const string KEY_X_UPLOAD_KEY = "X-Upload-Key";
        
        public const string VALUE_VINE_CLIENT_ID = "winphone/1.1";
        
        /// <summary>
        /// Base app-level timeout for a GET attempt, raised by five seconds on each retry in
        /// IssueGetRequest.
        /// </summary>
        private const Int32 DEFAULT_TIMEOUT_MS = 15000;
        /// <summary>
        /// Attempt counters start at 1 and loops run while attempt &lt;= 3, so a request is tried
        /// at most three times.
        /// </summary>
        private const Int32 MAX_RETRY_ATTEMPTS = 3;

        #endregion //Private Variables

        #region Public Methods

        /// <summary>
        /// Empties the shared GET cache, so that the next cached GET for any Uri goes to the
        /// network again.
        /// </summary>
        public static void ClearCache()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that only need the session check and logging. The
        /// caller does not wait for it, and the parsed error body is discarded.
        /// </summary>
        private static async void CheckIfUnauthorized(WebException webex, String requestedUri)
        {
            await CheckIfUnauthorizedAndParseResponse<String>(webex, requestedUri);
        }

        /// <summary>
        /// Reads the error body from a failed request and deserializes it. Code 103 raises the
        /// invalid-session-key event and yields null. Otherwise the server Date is copied onto the
        /// result and the body is logged. A body that fails to deserialize is swallowed and gives
        /// null. A WebException without a response, such as a timeout or DNS failure, is only
        /// logged.
        /// </summary>
        private static async Task<VineBaseServerResponse<T>> CheckIfUnauthorizedAndParseResponse<T>(WebException webex, String requestedUri)
        {
            if (webex != null)
            {
                if (webex.Response != null)
                {
                    String response;
                    // The error body is read synchronously here. The using block disposes the
                    // reader, and with it the response stream, before parsing starts.
                    using (var responseStream = new StreamReader(webex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        response = responseStream.ReadToEnd();
                    }
                    VineBaseServerResponse<T> parsedResponse = null;
                    try
                    {
                        // JSON parsing runs on a pool thread so a large body does not hold up the
                        // awaiting context.
                        parsedResponse = await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<VineBaseServerResponse<T>>(response));
                        if (parsedResponse != null)
                        {
                            if (parsedResponse.Code != null && parsedResponse.Code == 103)
                            {
                                ErrorHandling.RaiseInvalidSessionKeyEvent();
                                return null;
                            }
                            AddTimeFromHeaderToResponse(webex.Response.Headers, parsedResponse);
                        }
                    }
                    catch
                    {

                    }
                    LogWebException(webex, requestedUri, response);
                    return parsedResponse;
                }
                else
                    LogException(webex, requestedUri, null);
            }

            return null;
        }

        /// <summary>
        /// When the stored key is null or empty the header is left off, and the request goes out
        /// unauthenticated.
        /// </summary>
        public static void AddAuthenticationHeader(WebRequest request)
        {
            if (!String.IsNullOrEmpty(VineAuthData.Key))
                request.Headers[KEY_SESSION_ID] = VineAuthData.Key;
        }
        
        /// <summary>
        /// A missing or unparsable Date header leaves Timestamp unchanged rather than failing.
        /// </summary>
        public static void AddTimeFromHeaderToResponse<T>(WebHeaderCollection headers, VineBaseServerResponse<T> parsedResponse)
        {
            DateTimeOffset offset;
            if (!String.IsNullOrEmpty(headers["Date"]) &&
                DateTimeOffset.TryParse(headers["Date"], out offset))
            {
                parsedResponse.Timestamp = offset;
            }
        }
        #endregion //Public Methods

        #region Protected Methods

        /// <summary>
        /// Makes up to three DELETE attempts with no app-level timeout and no pause between them. A
        /// relative url is resolved against the API host by ApiUri. After the last failure, a
        /// WebException goes only to the fire-and-forget session check, so the method returns null
        /// instead of the parsed error body that IssueGetRequest would return.
        /// </summary>
        protected static async Task<VineBaseServerResponse<T>> Delete<T>(String url)
        {
            VineBaseServerResponse<T> result = null;
            Exception lastException = null;
            Int32 attempt = 1;
            while (attempt <= MAX_RETRY_ATTEMPTS)
            {
                try
                {
                    var request = WebRequest.Create(ApiUri(url)) as HttpWebRequest;
                    request.Method = "DELETE";

                    request.Headers[KEY_VINE_CLIENT_ID] = VALUE_VINE_CLIENT_ID;
                    request.Headers[KEY_USER_AGENT] = VALUE_VINE_CLIENT_ID;
                    request.Headers[KEY_ACCEPT_LANGUAGE] = LocalizationUtilities.DetermineLanguageCode();

                    AddAuthenticationHeader(request);
                    // Any exception from sending or parsing falls through to the catch, which
                    // counts another attempt.
                    var asyncResponse = await request.GetResponseAsync();
                    HttpWebResponse webResponse = asyncResponse as HttpWebResponse;
                    try
                    {
                        var responseStream = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
                        string response = await responseStream.ReadToEndAsync();
                        result = await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<VineBaseServerResponse<T>>(response));
                    }
                    finally
                    {
                        if (webResponse != null)
                            webResponse.Dispose();
                    }
                    // Clears an error left by an earlier failed attempt, as the GET path does.
                    lastException = null;
                    // Leaves the retry loop after the first successful parse, even when the parsed
                    // result is null.
                    break;
                }
                catch(Exception ex)
                {
                    attempt++;
                    lastException = ex;
                }
            }

            if (lastException is WebException)
                CheckIfUnauthorized(lastException as WebException, url);
            else if (lastException != null)
                LogException(lastException, url, null);

            return result;
        }

        /// <summary>
        /// With useCache, a cached entry for the exact Uri is returned without a request unless
        /// forceRefresh is set. forceRefresh still lets the new reply replace the cache entry.
        /// </summary>
        protected static async Task<VineBaseServerResponse<T>> IssueGetRequest<T>(Uri url, Boolean useCache = false, Boolean forceRefresh = false)
        {
            if (useCache && !forceRefresh && _cache.ContainsKey(url))
            {
                // The entry is cast with as, so an entry stored under a different T comes back as
                // null rather than throwing.
                return _cache[url] as VineBaseServerResponse<T>;
            }

            VineBaseServerResponse<T> result = null;
            Exception lastException = null;
            Int32 attempt = 1;
            while (attempt <= MAX_RETRY_ATTEMPTS)
            {
                try
                {
                    var request = WebRequest.Create(url) as HttpWebRequest;
                    request.Method = "GET";

                    request.Headers[KEY_VINE_CLIENT_ID] = VALUE_VINE_CLIENT_ID;
                    // Sends the current UTC time in RFC 1123 format ("R"), which the header
                    // requires.
                    request.Headers[KEY_IF_MODIFIED_SINCE] = DateTime.UtcNow.ToString("R");
                    request.Headers[KEY_ACCEPT_LANGUAGE] = LocalizationUtilities.DetermineLanguageCode();
                    AddAuthenticationHeader(request);
                    // The timeout grows with each retry: attempt 1 waits 15000 ms, attempt 2 waits
                    // 20000 ms and attempt 3 waits 25000 ms.
                    Int32 customTimeout = DEFAULT_TIMEOUT_MS + ((attempt - 1) * 5000);
                    var asyncResponse = await ExecuteRequestWithTimeout(request, TimeSpan.FromMilliseconds(customTimeout));
                    
                    HttpWebResponse webResponse = asyncResponse as HttpWebResponse; 

                    try
                    {
                        String response = null;
                        using (var responseStream = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                        {
                            response = await responseStream.ReadToEndAsync(); 
                        }

                        if (response != null)
                        {
                            result = await   Task.Factory.StartNew(() => JsonConvert.DeserializeObject<VineBaseServerResponse<T>>(response)); 
                        }

                        // Only replies with non-null Data are cached, so empty or error replies
                        // are fetched again next time.
                        if (useCache && result != null && result.Data != null)
                        {
                            _cache[url] = result;
                        }
                    }
                    finally
                    {
                        if (webResponse != null)
                            webResponse.Dispose();
                    }
                    // Clears the error from an earlier failed attempt so that a later success is
                    // not logged or replaced by an old error body.
                    lastException = null; 
                    break;
                }
                catch (Exception ex)
                {
                    attempt++;
                    lastException = ex;
                     
                }
            }
             
            // When the last attempt ended in a WebException, the error body is parsed and
            // returned, so callers can see the server's code. An app timeout arrives as a
            // TimeoutException and is only logged, giving null.
            if (lastException is WebException)
            {
                result = await CheckIfUnauthorizedAndParseResponse<T>(lastException as WebException, url.ToString());
            }
            else if (lastException != null)
                LogException(lastException, url.ToString(), null);
 
            return result;
        }

        /// <summary>
        /// Sends one POST or PUT with no retry, since the content stream is read only once. An
        /// explicit contentType takes precedence over the HttpContent's own Content-Type header.
        /// loggingContent, when given, is what gets logged in place of content for non-web
        /// failures.
        /// </summary>
        protected static async Task<VineBaseServerResponse<T>> IssuePostOrPutRequest<T>(String method, String url, HttpContent content, 
            String contentType, HttpContent loggingContent)
        {
            VineBaseServerResponse<T> parsedResponse = null;
            WebException webException = null;
            var contentStream = await content.ReadAsStreamAsync();
            using (contentStream)
            {
                try
                {
                    var request = WebRequest.Create(ApiUri(url)) as HttpWebRequest;
                    request.Method = method;

                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request.ContentType = contentType; 
                    }
                    else if (content.Headers.ContentType != null)
                    {
                        request.ContentType = content.Headers.ContentType.ToString();
                    }
                    // The content length is taken from the stream's Length before the body is
                    // written.
                    request.ContentLength = contentStream.Length;

                    request.Headers[KEY_VINE_CLIENT_ID] = VALUE_VINE_CLIENT_ID;
                    request.Headers[KEY_USER_AGENT] = VALUE_VINE_CLIENT_ID;

                    request.Headers[KEY_ACCEPT_LANGUAGE] = LocalizationUtilities.DetermineLanguageCode();

                    AddAuthenticationHeader(request);

                    var requestStream = await request.GetRequestStreamAsync();
                    using (requestStream)
                    {
                        var buffer = new byte[131072];
                        var count = buffer.Length;
                        // Copies in 128 KiB chunks. The loop ends after the first read that does
                        // not fill the buffer, and that read's bytes, possibly zero, are still
                        // written.
                        while (count == buffer.Length)
                        {
                            count = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                            await requestStream.WriteAsync(buffer, 0, count);
                        }
                    }

                    var asyncResponse = await request.GetResponseAsync();
                    HttpWebResponse webResponse = asyncResponse as HttpWebResponse;
                    try
                    {
                        var response = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
                        var responseString = await response.ReadToEndAsync();
                        if (parsedResponse == null)
                        {
                            parsedResponse = await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<VineBaseServerResponse<T>>(responseString));
                        }
                        DateTimeOffset offset;
                        // This repeats AddTimeFromHeaderToResponse using the response's own
                        // headers.
                        if (!String.IsNullOrEmpty(webResponse.Headers["Date"]) &&
                            DateTimeOffset.TryParse(webResponse.Headers["Date"], out offset))
                        {
                            parsedResponse.Timestamp = offset;
                        }
                    }
                    finally
                    {
                        if (webResponse != null)
                            webResponse.Dispose();
                    }
                }
                catch (WebException webex)
                {
                    // The WebException is kept until after the try block, so its error body can be
                    // parsed into the return value below.
                    webException = webex;
                }
                catch (Exception ex)
                {
                    // Failures other than WebException are logged with loggingContent, or with the
                    // sent content when none was given, and the method returns null.
                    if(loggingContent == null)
                        loggingContent = content;
                    LogException(ex, url, loggingContent);
                }
                if (parsedResponse == null && webException != null)
                {
                    parsedResponse = await CheckIfUnauthorizedAndParseResponse<T>(webException, url);
                }
            }
            return parsedResponse;
        }

    
        /// <summary>
        /// Uploads the file stream as the content of media to the specified file in the specific urlSegment.
        /// </summary>
        /// <param name="urlSegment">URL segment of the media type.</param>
        /// <param name="filename">Name of the file to be uploaded.</param>
        /// <param name="dataStream">Stream containing the file.</param>
        /// <param name="contentType">Content type of the file to be uploaded.</param>
        /// <param name="cancellationToken">Optional token that aborts the request when cancelled.</param>
        /// <returns>The upload key returned by the server, or null if the upload failed.</returns>
        protected static async Task<String> UploadMediaFromStream(String urlSegment, String filename, Stream dataStream, String contentType = "application/octet-stream", CancellationToken? cancellationToken = default(CancellationToken?))
        {
            // Plain concatenation, so urlSegment must end with a slash. For example, "videos/" and
            // "a.mp4" give BASE_MEDIA_URL + "videos/a.mp4".
            var fullUrl = String.Concat(BASE_MEDIA_URL, urlSegment, filename);
            var request = WebRequest.Create(new Uri(fullUrl)) as HttpWebRequest;
            request.Method = "PUT";
            request.ContentType = contentType;
            request.ContentLength = dataStream.Length;
            request.Headers[KEY_VINE_CLIENT_ID] = VALUE_VINE_CLIENT_ID;
            AddAuthenticationHeader(request);

            // The caller's stream is disposed here whether or not the upload succeeds.
            using (dataStream)
            {
                try
                {
                    var requestStream = await request.GetRequestStreamAsync();

                    using (requestStream)
                    {
                        var buffer = new byte[128 * 1024];
                        var count = buffer.Length;
                        while (count == buffer.Length)
                        {
                            count = await dataStream.ReadAsync(buffer, 0, buffer.Length);
                            await requestStream.WriteAsync(buffer, 0, count);
                        }
                    }

                    // A missing token becomes default(CancellationToken), which never cancels, so
                    // the code below can use .Value unconditionally.
                    if (!cancellationToken.HasValue)
                        cancellationToken = default(CancellationToken);

                    // Cancellation only aborts the request while the response is awaited. The body
                    // upload above it cannot be cancelled, and disposing the registration stops
                    // later cancellations from aborting anything.
                    using (cancellationToken.Value.Register(() => request.Abort(), false))
                    {
                        var asyncResponse = await request.GetResponseAsync();
                        HttpWebResponse webResponse = asyncResponse as HttpWebResponse;
                        using (webResponse)
                        {
                            // If cancellation came too late to abort the request, this throw is
                            // caught below, logged, and the method returns null.
                            cancellationToken.Value.ThrowIfCancellationRequested();
                            if (webResponse != null)
                            {
                                // The server returns the key for the stored media in this header.
                                // When the header is absent, the result is null.
                                return webResponse.Headers[KEY_X_UPLOAD_KEY];
                            }
                        }
                    }
                }
                catch(WebException webex)
                {
                    CheckIfUnauthorized(webex, fullUrl);
                }
                catch (Exception ex)
                {
                    LogException(ex, fullUrl, null);
                }
            }
            return null;
        }

        #endregion //Protected Methods

        #region Private Methods

        /// <summary>
        /// A path without a host is one of the API's.
        /// </summary>
        private static Uri ApiUri(String url)
        {
            return new Uri(url.StartsWith("/") ? BASE_URL + url : url);
        }

        /// <summary>
        /// Races the response against a one-shot timer through a TaskCompletionSource, and
        /// whichever calls TrySet first decides the task's outcome. The request is aborted only
        /// when the timer wins. The late failure that the abort causes then loses its
        /// TrySetException silently.
        /// </summary>
        private static Task<HttpWebResponse> ExecuteRequestWithTimeout(HttpWebRequest request, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<HttpWebResponse>();
            Task.Factory.StartNew(async () =>
            {
                // A period of -1 ms disables repeating, so the timer fires at most once, after
                // timeout.
                var timer = new Timer(state =>
                {
                    if (tcs.TrySetException(new TimeoutException("Request was not executed before the app timeout.")))
                        request.Abort();
                }, null, timeout, new TimeSpan(-1));
                try
                {
                    // The caller reads the response and disposes it.
                    tcs.TrySetResult((HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false));
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
                finally
                {
                    // Disposing the timer after the response or failure stops it from aborting a
                    // request that has already completed.
                    timer.Dispose();
                }
            });
            
            return tcs.Task;
            
        }
        
        private static async void LogException(Exception ex, String requestedUrl, HttpContent content)
        {
        }

        private static void LogWebException(WebException ex, String requestedUrl, String responseString)
        {
        }
        #endregion //Private Methods

        #region ErrorHandling 

        /// <summary>
        /// Joins the collected error strings with a blank line between each, giving an empty string
        /// when none exist.
        /// </summary>
        public static string GetExceptionData()
        {
            return String.Join("\r\n\r\n", _exceptions.ToArray());
        }

        /// <summary>
        /// Replaces the list rather than clearing it, then updates the view model's error flag
        /// through the UI dispatcher, because bound properties must be set on the UI thread.
        /// </summary>
        public static void ResetExceptionData()
        {
            _exceptions = new List<string>();

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                VineNetworkController.ViewModel.NetworkErrorAvailable = HasExceptions();
            });
        }

        public static bool HasExceptions()
        {
            return _exceptions.Count > 0;
        }
        #endregion //ErrorHandling

        //Variables
        static Dictionary<Uri, Object> _cache = new Dictionary<Uri, object>();
        /// <summary>
        /// Error text read by GetExceptionData and HasExceptions. ResetExceptionData swaps in a new
        /// empty list.
        /// </summary>
        static List<String> _exceptions = new List<string>();

    }
}
