/*
 * Pins a cycle tile whose image is first downloaded into isolated storage. SetTile refuses when
 * free storage is under 104857600 bytes (100 MiB) or more than 32 tiles are active. Otherwise it
 * prepares the directories, starts the download with a manual-reset event, and hands tile creation
 * to a worker thread that blocks on that event. The tile is therefore created after SetTile has
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Shell;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;
using System.Linq;
using System.Threading;

namespace syterex.Utilities
{
    public static class TileUtilities
    {
        public static void SetTile(string id, string title, string bgImageUrl, string NavSource, bool scale = false)
        {
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.AvailableFreeSpace < 104857600L || ShellTile.ActiveTiles.Count() > 32)
                {
                    MessageBox.Show(AppResources.TooManyTiles, VineConstants.APP_NAME, MessageBoxButton.OK);
                    return;
                }
                var bgImageThreadFinishEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

                //Check that directories exists and if not then create it
                Tile.CheckTileDirectoriesExist(id);
                //Download Background image
                Tile.DownloadBackgroundImage(bgImageThreadFinishEvent, bgImageUrl, id, VineConstants.TILE_USER_AVATAR_DIRECTORY);
                //Need to call this in a thread as we need to wait until the background image is downloaded
                new Thread(() =>
                {
                    // The event starts unset and was handed to DownloadBackgroundImage. This
                    // thread stays blocked until the event is set, then disposes it.
                    WaitHandle.WaitAll(new WaitHandle[] { bgImageThreadFinishEvent });
                    bgImageThreadFinishEvent.Dispose();

                    // The concatenated path is itself the format string, with id as its only
                    // argument, so any {0} in the directory constants becomes id. The scale flag
                    // only moves the cycle image to the scaled directory; the small image below
                    // always uses the plain avatar directory.
                    var cycleImageUri = new Uri(string.Format("isostore:/" + (scale
                            ? VineConstants.TILE_USER_SCALEDAVATAR_DIRECTORY
                            : VineConstants.TILE_USER_AVATAR_DIRECTORY) + Tile.GetFileName(bgImageUrl, false), id),
                        UriKind.RelativeOrAbsolute);
                    //Small avatar placeholder (Initial background image that's displayed on start)
                    var smallImageUri = new Uri(string.Format("isostore:/" + VineConstants.TILE_USER_AVATAR_DIRECTORY + Tile.GetFileName(bgImageUrl, false), id),
                             UriKind.RelativeOrAbsolute);
                    var cycleTileData = new CycleTileData
                    {
                        Title = title,
                        SmallBackgroundImage = smallImageUri,
                        CycleImages = new List<Uri>
                        {
                            cycleImageUri
                        }
                    };
                    // The third argument lets the tile also be shown at wide size.
                    ShellTile.Create(new Uri(NavSource, UriKind.Relative), cycleTileData, true);
                }).Start();
            }
        }
    }
}
