/*
 * Manages the phone's live tiles. Tiles are found by matching URL-decoded navigation URIs. The
 * main tile gets a flip back image and text, and matching secondary tiles get cycling images.
 * Images are fetched from HTTP, from app resources or from a default avatar into per-id isolated
 * storage directories, named by a SHA1 hash of the URL's file name. Each fetch signals an
 * EventWaitHandle so callers can block until every file is written. BuildTileImage separately
 * draws a caption onto an image and saves it as a JPEG in local storage.
 */
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using jallevo;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace valritec.Utilities
{
    /// <summary>
    /// Responsible for updating live tiles
    /// </summary>
    public class Tile
    {
        #region Fields
        /// <summary>
        /// Cap on cycle images: UpdateSecondaryTile passes at most this many URLs on.
        /// </summary>
        private static int _IMAGECOUNT = 9;
        #endregion

        #region Methods - Public
        /// <summary>
        /// Does this tile currently exist for this page
        /// </summary>
        /// <param name="navSource"></param>
        /// <returns></returns>
        public static bool TileExists(string navSource)
        {
            // Matching is by substring after URL-decoding both sides, so the first active tile
            // whose URI contains navSource counts as existing.
            if (navSource == null)
                return false;

            var tile = ShellTile.ActiveTiles.FirstOrDefault(o => HttpUtility.UrlDecode(o.NavigationUri.ToString()).Contains(HttpUtility.UrlDecode(navSource)));

            if (tile != null)
                return true;

            return false;
        }

        /// <summary>
        /// Deletes the tile navigating to the provided page
        /// </summary>
        /// <param name="navSource"></param>
        public static void DeleteTile(string navSource)
        {
            // Uses the same substring lookup as TileExists, and only the first matching tile is
            // deleted.
            var tile = ShellTile.ActiveTiles.FirstOrDefault(o => HttpUtility.UrlDecode(o.NavigationUri.ToString()).Contains(HttpUtility.UrlDecode(navSource)));
            if (tile != null)
                tile.Delete();
        }


        /// <summary>
        /// threadFinishEvent is set whether or not a tile matched, so a caller waiting on it is
        /// released either way. When a tile does match, UpdateTile blocks until all its downloads
        /// finish.
        /// </summary>
        public static void UpdateSecondaryTile(EventWaitHandle threadFinishEvent, string id, string bgImageUrl, IList<string> cycleImageUrls,
            string title, string navSource)
        {
            var liveTile = ShellTile.ActiveTiles.FirstOrDefault(o => HttpUtility.UrlDecode(o.NavigationUri.ToString()).Contains(HttpUtility.UrlDecode(navSource)));
            if (liveTile != null)
            {
                // Takes the smaller of the list size and the cap: 12 URLs give 9, and 4 give 4.
                var count = cycleImageUrls.Count >= _IMAGECOUNT ? _IMAGECOUNT : cycleImageUrls.Count;
                var urls = cycleImageUrls.Take(count).ToList();

                UpdateTile(liveTile, count, urls, id, bgImageUrl);
            }
            threadFinishEvent.Set();
        }


        /// <summary>
        /// Updates the main tile of the application
        /// </summary>
        /// <param name="backImageUrl"></param>
        /// <param name="description"></param>
        /// <param name="waitTimeout"></param>
        public static void UpdateMainTile(EventWaitHandle threadFinishEvent, string backImageUrl, string description, string title, int waitTimeout = -1)
        {
            // The prefixed title is used both as the back title and as the id passed on to
            // DownloadBackgroundImage.
            title = "Vine - " + title;
            // The first active tile is the application's primary tile.
            var liveTile = ShellTile.ActiveTiles.First();

            var finishBgImage = new EventWaitHandle(false, EventResetMode.ManualReset);
            // The handle is set either at once when the cached image already matches, or later by
            // the download path.
            DownloadBackgroundImage(finishBgImage, backImageUrl, title, VineConstants.TILE_ROOT_DIRECTORY);

            // The URI uses the same hashed name that DownloadImage writes, so it points at the
            // downloaded file.
            var backImage = new Uri("isostore:/" + (VineConstants.TILE_ROOT_DIRECTORY + GetFileName(backImageUrl)), UriKind.Absolute);

            // A waitTimeout of -1 waits without limit. If the wait times out, the tile is left
            // unchanged, but threadFinishEvent is still set below.
            if (WaitHandle.WaitAll(new WaitHandle[] { finishBgImage }, waitTimeout))
            {
                var tileData = new FlipTileData()
                {
                    BackBackgroundImage = backImage,
                    WideBackBackgroundImage = backImage,
                    BackContent = description,
                    BackTitle = title
                };
                liveTile.Update(tileData);
            }

            threadFinishEvent.Set();
        }

        /// <summary>
        /// Builds a tile image with a caption over it and saves it to local storage
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="caption"></param>
        /// <param name="imageFileSpec"></param>
        /// <param name="imageAsset"></param>
        /// <param name="small"></param>
        /// <returns></returns>
        public static Task<string> BuildTileImage(ResourceDictionary dictionary, string caption, string imageFileSpec, string imageAsset, bool small)
        {
            // With CreateOptions set to None the bitmap is created right away instead of being
            // delayed, which lets ImageOpened fire.
            var bitmapImage = new BitmapImage(new Uri(imageAsset, UriKind.RelativeOrAbsolute)) {CreateOptions = BitmapCreateOptions.None};

            var tcs = new TaskCompletionSource<string>();

            // The task completes from this handler only, after the JPEG has been written, and its
            // result is imageFileSpec.
            bitmapImage.ImageOpened += async (s, e) =>
            {
                var wBitmap = new WriteableBitmap(s as BitmapImage);

                if (!String.IsNullOrWhiteSpace(caption))
                {
                    // The caption starts at x 60 and at y 120 for small images or 276 otherwise;
                    // small images also scale the theme font size by 0.6.
                    OverlayCaptionText(wBitmap, new Point(60, small ? 120 : 276), caption,
                        (small ? 0.6 : 1) * (double)dictionary["PhoneFontSizeNormal"],
                        Colors.White, dictionary);
                }

                await SaveTileImage(wBitmap, imageFileSpec);

                tcs.TrySetResult(imageFileSpec);
            };
            return tcs.Task;
        }

        /// <summary>
        /// Draws the text into a TextBlock, renders that into its own WriteableBitmap, then
        /// alpha-blends it onto wBitmap at the given point using the Blit extension.
        /// </summary>
        public static void OverlayCaptionText(WriteableBitmap wBitmap, Point at, string text,
            double fontSize, Color textColor, ResourceDictionary dictionary)
        {
            // Build an image populated with the required text:
            var textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.FontFamily = (System.Windows.Media.FontFamily)dictionary["PhoneFontFamilySemiBold"];
            textBlock.FontSize = fontSize * 2;
            // The width leaves 5 pixels at the right edge: a 336-pixel bitmap with X at 60 gives
            // 271, and WordEllipsis trims words that overflow it.
            textBlock.Width = wBitmap.PixelWidth - at.X - 5;
            textBlock.TextTrimming = System.Windows.TextTrimming.WordEllipsis;
            textBlock.Foreground = new SolidColorBrush(textColor);

            // Insert the caption image into the app image:
            WriteableBitmap text_wBitmap = new WriteableBitmap(textBlock, null);
            // The whole rendered text bitmap is used as the source rectangle.
            wBitmap.Blit(at, text_wBitmap,
                new Rect(0, 0, text_wBitmap.PixelWidth, text_wBitmap.PixelHeight),
                Colors.White, WriteableBitmapExtensions.BlendMode.Alpha);
        }

        private static async Task SaveTileImage(WriteableBitmap wBitmap, string filename)
        {
            // Forward slashes are turned into backslashes for the storage API, and ReplaceExisting
            // overwrites any earlier image of the same name.
            var file = await Windows.Storage.ApplicationData.Current.LocalFolder.CreateFileAsync(filename.Replace("/", "\\"), Windows.Storage.CreationCollisionOption.ReplaceExisting);

            using (var stream = await file.OpenStreamForWriteAsync())
            {
                // Saved at full size with orientation 0 and quality 100.
                wBitmap.SaveJpeg(stream, wBitmap.PixelWidth, wBitmap.PixelHeight, 0, 100);
                stream.Close();
            }
        }
        #endregion

        #region Methods - Private

        /// <summary>
        /// Order matters: directories are made first, then every download is started and awaited,
        /// then stale files are pruned, and only then is the directory listed to build the tile.
        /// </summary>
        private static void UpdateTile(ShellTile tile, int imageCount, IList<string> downloadUrls, string id, string bgImageUrl)
        {
            CheckTileDirectoriesExist(id);

            // The background handle goes first and DownloadImages appends one per URL, so at most
            // ten handles are waited on: the background plus up to nine.
            var threadFinishEvents = new List<WaitHandle>();
            var finishBgImage = new EventWaitHandle(false, EventResetMode.ManualReset);
            threadFinishEvents.Add(finishBgImage);

            DownloadBackgroundImage(finishBgImage, bgImageUrl, id, VineConstants.TILE_USER_AVATAR_DIRECTORY);
            DownloadImages(threadFinishEvents, downloadUrls, id);

            // No timeout: this blocks until every handle is set. DownloadImage sets its handle on
            // each success, cache-hit and failure path.
            if (threadFinishEvents.Count > 0)
                WaitHandle.WaitAll(threadFinishEvents.ToArray());

            // Pruning runs after the downloads so newly written files are present when the keep
            // rules are checked.
            DeleteOldImages(string.Format(VineConstants.TILE_USER_DIRECTORY, id), downloadUrls);

            var cycleCollection = new List<Uri>();
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Every file left in the user directory becomes a cycle image, including recent
                // files not in the current URL list.
                foreach (string image in isoStore.GetFileNames(string.Format(VineConstants.TILE_USER_DIRECTORY, id) + "*"))
                {
                    cycleCollection.Add(new Uri("isostore:/" + string.Format(VineConstants.TILE_USER_DIRECTORY + image, id), UriKind.Absolute));
                }
            }

            // With no cycle images, the avatar file is used so the tile still has an image.
            if (cycleCollection.Count == 0)
                cycleCollection.Add(new Uri("isostore:/" + string.Format(VineConstants.TILE_USER_AVATAR_DIRECTORY + GetFileName(bgImageUrl), id), UriKind.Absolute));

     
                // Update the tile
                var tileData = new CycleTileData
                {
                    SmallBackgroundImage = new Uri("isostore:/" + string.Format(VineConstants.TILE_USER_AVATAR_DIRECTORY + GetFileName(bgImageUrl), id), UriKind.Absolute),
                    CycleImages = cycleCollection
                };

                // Exceptions from Update are swallowed and the tile keeps its previous content.
                try
                {
                    tile.Update(tileData);
                }
                catch { }

        }

        /// <summary>
        /// Keeps one image per directory. If nothing is stored, it downloads. If the first stored
        /// name differs from the URL's hashed name, every file there is deleted before downloading.
        /// Otherwise it only sets the handle.
        /// </summary>
        public static void DownloadBackgroundImage(EventWaitHandle threadFinishEvent, string downloadBgUrl, string id, string directory)
        {
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var fileNames = isoStore.GetFileNames(string.Format(directory, id) + "*");
                if (fileNames.Length == 0)
                    DownloadImage(downloadBgUrl, id, threadFinishEvent, directory);
                else if (fileNames[0] != GetFileName(downloadBgUrl))
                {
                    fileNames.ToList().ForEach((string filename) =>
                        isoStore.DeleteFile(string.Format(directory, id) + filename));
                    DownloadImage(downloadBgUrl, id, threadFinishEvent, directory);
                }
                else
                {
                    threadFinishEvent.Set();
                }
            }
        }

        /// <summary>
        /// Each handle is added to the caller's list before its download starts, so one WaitAll on
        /// the list covers every URL.
        /// </summary>
        public static void DownloadImages(List<WaitHandle> threadFinishEvents, IList<string> downloadUrls, string id)
        {
             for (int i = 0; i < downloadUrls.Count; i++)
            {
                EventWaitHandle dl = new EventWaitHandle(false, EventResetMode.ManualReset);
                threadFinishEvents.Add(dl);
                DownloadImage(downloadUrls[i], id, dl, VineConstants.TILE_USER_DIRECTORY);
            }
        }

        /// <summary>
        /// There are three sources: URLs ending in default.png copy the default avatar, absolute
        /// URLs are fetched over HTTP asynchronously, and other relative URLs are read as app
        /// resources. A target file that already exists ends the call early.
        /// </summary>
        private static void DownloadImage(string downloadUrl, string id, EventWaitHandle threadFinish, string path)
        {
            if (!downloadUrl.EndsWith("default.png"))
            {
                var isoStore = IsolatedStorageFile.GetUserStoreForApplication();

                try
                {
                    // The cache check uses the hashed name, so any URL with the same file name
                    // counts as already downloaded.
                    if (isoStore.FileExists(string.Format(path + GetFileName(downloadUrl), id)))
                    {
                        threadFinish.Set();
                        return;
                    }
                }
                finally
                {
                    // The store is disposed before the download starts; each later branch opens
                    // its own.
                    if (isoStore != null)
                        isoStore.Dispose();
                }

                try
                {
                    var imageUri = new Uri(downloadUrl, UriKind.RelativeOrAbsolute);
                    if (imageUri.IsAbsoluteUri)
                    {
                        var request = WebRequest.CreateHttp(downloadUrl);
                        // The callback runs when the response arrives. Its finally sets the handle
                        // even when the request or the copy fails, so waiters are not left
                        // blocked.
                        request.BeginGetResponse(ir =>
                        {
                            try
                            {
                                var response = request.EndGetResponse(ir);
                                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                                using (var fileStream = store.OpenFile(string.Format(path + GetFileName(downloadUrl), id), FileMode.Create, FileAccess.ReadWrite))
                                using (var stream = response.GetResponseStream())
                                {
                                    try
                                    {
                                        stream.CopyTo(fileStream);
                                    }
                                    catch (Exception)
                                    {
                                        // A partial file would be taken for a cached image, so it is removed.
                                        fileStream.Dispose();
                                        store.DeleteFile(string.Format(path + GetFileName(downloadUrl), id));
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                threadFinish.Set();
                            }
                        }, null);
                    }
                    else
                    {

                        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // Relative URLs are read as app resources after dropping their first
                            // character; a missing one throws before the file is created.
                            var uri = new Uri(downloadUrl.Substring(1), UriKind.Relative);
                            StreamResourceInfo s = Application.GetResourceStream(uri);
                            using (var resourceStream = s.Stream)
                            using (var fileStream = store.CreateFile(string.Format(path + GetFileName(downloadUrl), id)))
                            {
                                resourceStream.CopyTo(fileStream);
                            }
                            // The handle is set only after the copy succeeds; if it throws, the
                            // outer catch sets it instead.
                            threadFinish.Set();
                        }
                    }
                }
                catch (Exception)
                {
                    //this means the image was not downloaded and the url may not be valid
                    threadFinish.Set();
                }
            }
            else
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The overwrite flag replaces an existing target, so the copy does not throw
                    // when the file already exists.
                    isoStore.CopyFile(VineConstants.DEFAULT_AVATAR_IMAGE, string.Format(path + GetFileName(downloadUrl), id), true);
                    threadFinish.Set();
                }
            }
        }

        /// <summary>
        /// Deletes a file from path only when it matches no URL in downloadUrls and is more than 20
        /// minutes old.
        /// </summary>
        private static void DeleteOldImages(string path, IList<string> downloadUrls)
        {
            using (var cached = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var fileNames = cached.GetFileNames(path + "*");
                for (var i = 0; i < fileNames.Length; i++)
                {
                    var fileName = fileNames[i];

					bool _exists = false;
					downloadUrls.ToList().ForEach (f => {
						// Stored names are compared with the hashed form of each URL, since files
						// were saved under that form.
						if (GetFileName(f) == fileName)
							_exists = true;
					});

                    var fullPath = path + fileName;
                    // For example, a file created 25 minutes ago that matches no URL is deleted,
                    // while one created 10 minutes ago is kept. Delete failures are ignored.
                    var fileCreated = cached.GetCreationTime(fullPath);

                    //if the file was created in the last 20 minutes then don't delete it
					if (fileCreated.AddMinutes(20) < DateTimeOffset.Now && !_exists)
                    {
                        try
                        {
                            cached.DeleteFile(fullPath);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the hashed version of the file name based on the provided url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetFileName(string url, bool isPng = false)
        {
            // Only the last path segment is hashed; for absolute URLs LocalPath drops the query.
            // URLs sharing a file name in different folders therefore map to one name. The
            // extension is ".jpeg" unless isPng is set, whatever the real image type.
            var imageUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (imageUri.IsAbsoluteUri)
                return GetHashString(System.IO.Path.GetFileName(new Uri(url).LocalPath)) + (isPng ? ".png" : ".jpeg");
            else
                return GetHashString(Path.GetFileName(url)) + (isPng ? ".png" : ".jpeg");
        }

        /// <summary>
        /// Gets the hash string of the supplied input string
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        private static string GetHashString(string inputString)
        {
            var algorithm = new SHA1Managed();
            var encoding = new UTF8Encoding();
            algorithm.ComputeHash(encoding.GetBytes(inputString));
            // The SHA1 digest becomes 40 uppercase hex characters once BitConverter's dashes are
            // removed.
            return BitConverter.ToString(algorithm.Hash).Replace("-", "");
        }

        /// <summary>
        /// Check parent and avatar directory exists
        /// </summary>
        public static void CheckTileDirectoriesExist(string id)
        {
            // Each directory is created only when missing, so repeated calls leave existing
            // directories and their files alone.
            using (var isostore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isostore.DirectoryExists(VineConstants.TILE_ROOT_DIRECTORY))
                    isostore.CreateDirectory(VineConstants.TILE_ROOT_DIRECTORY);

                if (!isostore.DirectoryExists(string.Format(VineConstants.TILE_USER_DIRECTORY, id)))
                    isostore.CreateDirectory(string.Format(VineConstants.TILE_USER_DIRECTORY, id));

                if (!isostore.DirectoryExists(string.Format(VineConstants.TILE_USER_AVATAR_DIRECTORY, id)))
                    isostore.CreateDirectory(string.Format(VineConstants.TILE_USER_AVATAR_DIRECTORY, id));

                if (!isostore.DirectoryExists(string.Format(VineConstants.TILE_USER_SCALEDAVATAR_DIRECTORY, id)))
                    isostore.CreateDirectory(string.Format(VineConstants.TILE_USER_SCALEDAVATAR_DIRECTORY, id));


            }
        }
        #endregion
    }
}
