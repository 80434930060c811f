/*
 * Caches remote videos and thumbnails in a local "Media" folder and points players at either the
 * cached copy or the remote address. One shared instance keeps a map of listed downloads keyed by
 * remote URL. A player asking for a URL already being fetched awaits that task instead of starting
 * another, and a file whose download is listed is not reported as cached. Downloads stream the
 * response into a file named after the URL's last path segment, delete it on failure, then trim
 * the folder to the newest files. The time an uncached player load takes switches the global
 * bandwidth setting, which picks between high and low quality URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Runtime.Serialization.Json;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using valritec;
using valritec.Models;
using Microsoft.Phone.Controls;
using valritec.Utilities;
using Windows.Storage;

namespace syterex.Managers
{
    class VideoManager
    {
        /// <summary>
        /// Set for the length of a cleanup pass; cleanup calls made meanwhile return without doing
        /// anything.
        /// </summary>
        private static volatile bool _isCleaningUp = false;
        /// <summary>
        /// Filled on the first GetMediaFolder call and reused afterwards.
        /// </summary>
        private static StorageFolder _mediaFolder;
        private static readonly VideoManager _instance = new VideoManager();
        /// <summary>
        /// Maps a remote URL to the task downloading it, whose result is the local file Uri or null
        /// on failure; entries are removed once the task finishes.
        /// </summary>
        private Dictionary<string, Task<Uri>> _downloadInProgress;

        /// <summary>
        /// The "Media" directory is created here because GetMediaFolder only looks it up, and
        /// GetFolderAsync fails when the folder does not exist.
        /// </summary>
        private VideoManager()
        {
            _downloadInProgress = new Dictionary<string, Task<Uri>>();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists("Media"))
                {
                    store.CreateDirectory("Media");
                }
            }
        }

        public static VideoManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Expects the presenter to have a child that itself has a child; returns that grandchild,
        /// or null when it is not a Grid.
        /// </summary>
        private Grid DetermineGridForContentPresenter(ContentPresenter content)
        {
            if (content == null) return null;
            DependencyObject child = VisualTreeHelper.GetChild(content, 0);
            return VisualTreeHelper.GetChild(child, 0) as Grid;
        }

        public static async Task<StorageFolder> GetMediaFolder()
        {
            if (_mediaFolder == null)
                _mediaFolder = await ApplicationData.Current.LocalFolder.GetFolderAsync("Media");
            return _mediaFolder;
        }

        /// <summary>
        /// Same location GetMediaFolder opens; UriForCachedFile appends file names to this path.
        /// </summary>
        public string MediaFolderPath
        {
            get
            {
                return ApplicationData.Current.LocalFolder.Path + "\\Media";
            }
        }
        public Task GetMediaPlayer(Panel containerForVideo, VineTimelineRecord record, bool start)
        {
            // Without a record there is nothing to load: the returned task is already complete.
            if (record == null) return Task.FromResult(0);
            // The low-quality URL is used only when bandwidth is not High and one exists, e.g. a
            // Low setting with VideoLowURL null still plays VideoURL.
            string videoUrl = (Settings.BANDWIDTH == Settings.Bandwidth.High || record.VideoLowURL == null) ? record.VideoURL : record.VideoLowURL;
            var xlPlayer = XLMediaPlayer.GetPreparedPlayer(containerForVideo, videoUrl, start, record);
            return Instance.MediaElementForRemoteURI(videoUrl, record.ThumbnailUrl, xlPlayer);
        }

        /// <summary>
        /// Fire-and-forget: downloads only when no cached copy exists, and unlike PrefetchMedia it
        /// does not list the download in _downloadInProgress.
        /// </summary>
        public async void PrefetchThumbnail(string uriString)
        {
            var cachedUri = UriForCachedFile(uriString);
            if (cachedUri == null)
            {
                await DownloadMedia(uriString);
            }
        }

        public async void PrefetchMedia(string uriString)
        {
            var cachedUri = UriForCachedFile(uriString);
            // Listed like a player's download, so neither starts a second one over the same file.
            if (cachedUri == null && !_downloadInProgress.ContainsKey(uriString))
            {
                // Task.Run moves the download onto the thread pool.
                var task = Task.Run(async () => await DownloadMedia(uriString));
                _downloadInProgress[uriString] = task;
                await task;
                // Once removed, UriForCachedFile reports the finished file.
                _downloadInProgress.Remove(uriString);
            }
        }

        /// <summary>
        /// Gives the cached file when present; otherwise starts a background prefetch and returns
        /// the remote address so the caller can stream it meanwhile.
        /// </summary>
        public Uri GetMediaUri(string uriString)
        {
            var cachedUri = UriForCachedFile(uriString);
            if (cachedUri == null)
            {
                PrefetchMedia(uriString);
                return new Uri(uriString, UriKind.RelativeOrAbsolute);
            }
            return cachedUri;
        }

        /// <summary>
        /// Has three paths: a cached file is set directly, a listed download is awaited, or a new
        /// download is started and listed. player.Key is captured before awaiting; if it differs
        /// afterwards the player now shows another item and the result is not applied.
        /// </summary>
        public async Task MediaElementForRemoteURI(string uriString, string thumbnailUriString, XLMediaPlayer player)
        {
            Uri mediaUri = UriForCachedFile(uriString);
            if (mediaUri != null)
            {
                player.Source = mediaUri;
                player.MediaElement.BufferingTime = TimeSpan.FromSeconds(6);
            }
            else
            {
                DateTime videoLoadStartTime = DateTime.Now;
                // Left empty while the file is fetched.
                player.Source = null;
                var playerKey = player.Key;

                var thumbnailUri = UriForCachedFile(thumbnailUriString);
                if (_downloadInProgress.ContainsKey(uriString))
                {
                    var pendingTask = _downloadInProgress[uriString];
                    await pendingTask;
                    if (player.Key == playerKey)
                    {
                        // Result is null when the shared download failed.
                        player.Source = pendingTask.Result;
                        player.MediaElement.BufferingTime = TimeSpan.FromSeconds(6);
                    }
                }
                else
                {
                    var task = DownloadMedia(uriString);
                    _downloadInProgress[uriString] = task;
                    await task;
                    // Only downloads started here are timed; waiting on one already listed does
                    // not change the bandwidth setting.
                    AdjustVideoBandwidth(videoLoadStartTime);
                    // Removed whether or not the player was reused meanwhile, so later loads read
                    // the file or download again after a failure.
                    _downloadInProgress.Remove(uriString);
                    if (player.Key == playerKey)
                    {
                        player.Source = task.Result;
                    }
                }
            }
        }

        /// <summary>
        /// Elapsed time covers the whole download, e.g. 3000 ms sets Low, 1000 ms sets High, and
        /// 2000 ms leaves the setting unchanged.
        /// </summary>
        private static void AdjustVideoBandwidth(DateTime videoLoadStartTime)
        {
            DateTime videoLoadEndTime = DateTime.Now;
            TimeSpan span = videoLoadEndTime.Subtract(videoLoadStartTime);
            if (span.TotalMilliseconds > 2500)
            {
                Settings.BANDWIDTH = Settings.Bandwidth.Low;
            }
            else if (span.TotalMilliseconds < 1500)
            {
                Settings.BANDWIDTH = Settings.Bandwidth.High;
            }
        }

        /// <summary>
        /// Keeps the leaveFiles newest files by creation date and deletes the rest, e.g. 130 files
        /// with the default 100 deletes the 30 oldest. A file that fails to delete is skipped.
        /// </summary>
        private async Task CleanupMediaFolder(int leaveFiles = 100)
        {
            if (_isCleaningUp)
                return;
            _isCleaningUp = true;
            var folder = await VideoManager.GetMediaFolder();
            IReadOnlyList<StorageFile> files = await folder.GetFilesAsync();
            try
            {
                foreach (StorageFile file in files.OrderByDescending(f => f.DateCreated).Skip(leaveFiles))
                {
                    try
                    {
                        await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            { }
            finally
            {
                _isCleaningUp = false;
            }
        }

        /// <summary>
        /// Sends a GET carrying the client ID and authentication headers and returns the local file
        /// Uri, or null when the request or copy failed.
        /// </summary>
        public async Task<Uri> DownloadMedia(string uriString)
        {
            var mediaFolder = await GetMediaFolder();
            string tempFilePath = null;
            var request = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            request.Method = "GET";
            request.Headers[VineNetworkController.KEY_VINE_CLIENT_ID] = VineNetworkControllerBase.VALUE_VINE_CLIENT_ID;
            VineNetworkControllerBase.AddAuthenticationHeader(request);
            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync() as HttpWebResponse)
                {
                    if (response != null)
                    {
                        using (var webStream = response.GetResponseStream())
                        {
                            string localFilename = DetermineLocalFilename(uriString);
                            // ReplaceExisting overwrites an earlier copy of the same name, so URLs
                            // that share a last segment share one local file.
                            var tempLocalFile = await mediaFolder.CreateFileAsync(localFilename, CreationCollisionOption.ReplaceExisting);
                            tempFilePath = tempLocalFile.Path;
                            using (var sw = await tempLocalFile.OpenStreamForWriteAsync())
                            {
                                await webStream.CopyToAsync(sw);
                                sw.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A copy cut short leaves a partial file: it is deleted, so it is neither returned
                // nor served from the cache later.
                if (tempFilePath != null)
                {
                    await DeleteCachedMedia(uriString);
                    tempFilePath = null;
                }
            }
            // Not awaited, so trimming runs in the background after every attempt, successful or
            // not.
            CleanupMediaFolder();
            // Null means the download failed.
            if (tempFilePath != null)
            {
                return new Uri(tempFilePath, UriKind.RelativeOrAbsolute);
            }
            return null;
        }

        /// <summary>
        /// Returns a file Uri only when the file exists and no download for the URL is listed; a
        /// null URL gives null.
        /// </summary>
        public Uri UriForCachedFile(string uriString)
        {
            if (uriString == null) return null;
            var localFilename = DetermineLocalFilename(uriString);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("Media\\" + localFilename) && !_downloadInProgress.ContainsKey(uriString))
                {
                    var path = MediaFolderPath + "\\" + localFilename;
                    return new Uri(path);
                }
                return null;
            }
        }


        private string DetermineLocalFilename(string uriString)
        {
            string[] components = uriString.Split('?');
            if (components.Length > 0)
                uriString = components[0];
            components = uriString.Split('/');
            if (components.Length > 0)
                return components[components.Length - 1];
            return null;
        }

        /// <summary>
        /// Any failure, such as the file not existing, is ignored.
        /// </summary>
        public async Task DeleteCachedMedia(string uriString)
        {
            try
            {
                var mediaFolder = await GetMediaFolder();
                var file = await mediaFolder.GetFileAsync(DetermineLocalFilename(uriString));
                await file.DeleteAsync();
            }
            catch (Exception)
            {
            }

        }
    }
}
