/*
 * Helpers for the current page's system application bar and pinned tiles. The menu-item helpers
 * look up the page shown in the root frame and match items by caption, case-insensitively, acting
 * only when exactly one item matches. Tap_Pin toggles a Start tile for the page's navigation
 * source, drawing a 192x192 avatar image first when scaling is asked for. It then refreshes the
 * Pin/Unpin caption through SetPinMenuItem. The mute handler flips the mute setting, applies it to
 * the player and relabels the matching menu item.
 */
#region

using System;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO.IsolatedStorage;
using syterex.Utilities;
using valritec.Utilities;
using jallevo;
using jallevo.Utilities;
using jallevo.Resources;


#endregion

namespace syterex
{
    public static class AppBarHelper
    {

        public static void AppBarHelperMute_Click()
        {
            Settings.ToggleMuteState();
            XLMediaPlayer.IsMuted = Settings.MUTE_STATE;
            // Caption becomes Unmute while muted and Mute otherwise.
            SetMenuText(XLMediaPlayer.IsMuted, AppResources.Unmute, AppResources.Mute);
        }

        public static void SetMenuText(bool state, string trueCaption, string falseCaption)
        {
            var page = App.RootFrame.Content as PhoneApplicationPage;
            var appBar = page.ApplicationBar;
            if(appBar == null)
            {
                return;
            }

            var menuItems = appBar.MenuItems.Cast<IApplicationBarMenuItem>();
            if(menuItems != null)
            {
                // Either caption matches, so the item is found in both states; zero or several
                // matches leave everything unchanged.
                var results = menuItems.Where(i => i.Text.ToLower() == trueCaption.ToLower() || i.Text.ToLower() == falseCaption.ToLower());
                if(results != null && results.Count() == 1)
                {
                    results.First().Text = state ? trueCaption : falseCaption;
                }
            }
        }

        public static void RemoveMenuItem(string caption)
        {
            var page = App.RootFrame.Content as PhoneApplicationPage;
            var appBar = page.ApplicationBar;
            if(appBar == null)
            {
                return;
            }

            var menuItems = appBar.MenuItems.Cast<IApplicationBarMenuItem>();
            if(menuItems != null)
            {
                var results = menuItems.Where(i => i.Text.ToLower() == caption.ToLower());
                if(results != null && results.Count() == 1)
                {
                    // Removed only when exactly one item carries the caption.
                    appBar.MenuItems.Remove(results.First());
                }
            }
        }

        /// <summary>
        /// Chooses the caption from state and delegates; returns the bar for chaining.
        /// </summary>
        public static IApplicationBar AddMenuItem(this IApplicationBar appBar, bool state, string trueCaption, string falseCaption, EventHandler eventHandler)
        {
            if(state)
            {
                return AddMenuItem(appBar, trueCaption, eventHandler);
            }

            return AddMenuItem(appBar, falseCaption, eventHandler);
        }

        public static IApplicationBar AddMenuItem(this IApplicationBar appBar, string name, EventHandler eventHandler)
        {
            // With a null bar, name or item list nothing is added and the bar is returned as
            // given.
            if(appBar != null && name != null && appBar.MenuItems != null)
            {
                var mi = new ApplicationBarMenuItem();
                mi.Text = name;
                mi.Click += eventHandler;
                appBar.MenuItems.Add(mi);
            }

            return appBar;
        }

        public static void Tap_Pin(Page page, string tileId, string tileName, bool scale, string tileBgImageUrl, int rgbNav = -1)
        {
            // Distplay tile swatch color.
            BitmapImage bImage;
            // rgbNav is 0xRRGGBB, drawn with full alpha; e.g. 0x336699 gives R 0x33, G 0x66, B
            // 0x99. The default -1 means transparent.
            var tileBgColor = rgbNav == -1 ? Colors.Transparent : Color.FromArgb(255, (byte) ((rgbNav & 0xFF0000) >> 16),
                (byte) ((rgbNav & 0x00FF00) >> 8),
                (byte) ((rgbNav & 0x0000FF)));
            var pageName = page.NavigationService.Source.ToString();
            // Pinning toggles: an existing tile for this page's source URI is deleted, otherwise
            // one is created.
            if (Tile.TileExists(pageName))
            {
                Tile.DeleteTile(pageName);
            }
            else
            {
                if (scale)
                {
                    var bmp = new WriteableBitmap(192, 192);
                    // CreateOptions None starts loading at once instead of delaying creation, so
                    // ImageOpened fires although the image is never shown.
                    bImage = new BitmapImage(new Uri(tileBgImageUrl, UriKind.Absolute))
                    {
                        CreateOptions = BitmapCreateOptions.None
                    };
                    bImage.ImageOpened += (s, x) =>
                        {
                            Tile.CheckTileDirectoriesExist(tileId);
                            var bmpBackground = new WriteableBitmap((s as BitmapImage));
                            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                            using (
                                var stream = store.OpenFile(
                                    string.Format(VineConstants.TILE_USER_SCALEDAVATAR_DIRECTORY + Tile.GetFileName(tileBgImageUrl, false), tileId),
                                    System.IO.FileMode.Create,
                                    System.IO.FileAccess.ReadWrite))
                            {
                                // Fills the 192 square with the swatch colour, copies the avatar's
                                // top-left 64x64 into a 64x64 box at (64,44), centred across the
                                // width, and saves a full-quality JPEG.
                                bmp.FillRectangle(0, 0, 192, 192, tileBgColor);
                                bmp.Blit(new Rect(new Point(64, 44), new Size(64, 64)), bmpBackground, new Rect(new Point(0, 0), new Size(64, 64)));
                                bmp.SaveJpeg(stream, 192, 192, 0, 100);
                            }
                            // The tile names the scaled avatar, so it is set once that file is written.
                            TileUtilities.SetTile(tileId, AppResources.VineTilePrefix + tileName, tileBgImageUrl, pageName, scale);
                        };
                }

                // Without scaling the tile is queued on the dispatcher; with it ImageOpened sets it.
                if (!scale)
                    page.Dispatcher.BeginInvoke(() => { TileUtilities.SetTile(tileId, AppResources.VineTilePrefix + tileName, tileBgImageUrl, pageName, scale); });
            }

            // Refreshes the Pin/Unpin caption from whether a tile for the page exists at this
            // moment.
            SetPinMenuItem();
        }

        public static void SetPinMenuItem()
        {
            var page = App.RootFrame.Content as PhoneApplicationPage;
            var appBar = page.ApplicationBar;
            if(appBar == null)
            {
                return;
            }

            var menuItems = appBar.MenuItems.Cast<IApplicationBarMenuItem>();
            if(menuItems != null)
            {
                // Also matches a literal lowercase "pin", so a caption not taken from resources is
                // found too.
                var results = menuItems.Where(i => i.Text.ToLower() == AppResources.Pin.ToLower() || i.Text.ToLower() == AppResources.Unpin.ToLower() || i.Text.ToLower() == "pin");
                if(results != null && results.Count() == 1)
                {
                    IApplicationBarMenuItem item = results.First();
                    var pageName = page.NavigationService.Source.ToString();
                    // The caption names the action available: Unpin when a tile exists for this
                    // page, Pin otherwise.
                    if (Tile.TileExists(pageName))
                    {
                        item.Text = AppResources.Unpin;
                    }
                    else
                    {
                        item.Text = AppResources.Pin;
                    }
                }
            }
        }
    }
}
