// Stand-in of the Windows Phone platform (not a phone): tiles are kept as data for the host to show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    public class FlipTileData : StandardTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public IEnumerable<Uri> CycleImages { get; set; }
    }

    /// <summary>
    /// The start screen's tiles: the app's own tile first, then the pinned ones, each with what it
    /// shows (the data's properties, images as their URIs). The phone keeps them in its own folder.
    /// </summary>
    public class ShellTile
    {
        private static List<ShellTile> _tiles;
        private readonly Dictionary<string, string> _shown = new Dictionary<string, string>();

        private ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        /// <summary>Raised on the UI thread when a tile is pinned: the phone shows the start screen.</summary>
        public static event EventHandler Created;

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (Tiles) return Tiles.ToArray(); }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows, by property name (a list of images as URIs with a space between).</summary>
        public IDictionary<string, string> Shown
        {
            get { lock (Tiles) return new Dictionary<string, string>(_shown); }
        }

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PhoneStandIn", "Tiles.json"); }
        }

        private static List<ShellTile> Tiles
        {
            get
            {
                if (_tiles == null)
                {
                    var kept = File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(FilePath))
                        : new List<Dictionary<string, string>> { new Dictionary<string, string> { { "NavigationUri", "/" } } };
                    _tiles = kept.Select(k =>
                    {
                        var tile = new ShellTile(new Uri(k["NavigationUri"], UriKind.Relative));
                        foreach (var pair in k.Where(p => p.Key != "NavigationUri"))
                            tile._shown[pair.Key] = pair.Value;
                        return tile;
                    }).ToList();
                }
                return _tiles;
            }
        }

        /// <summary>
        /// supportsWideTile is ignored here, so wide images are recorded whatever it says, while on
        /// a phone a tile created without wide support offers only the small and medium sizes.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            lock (Tiles)
            {
                if (_tiles.Exists(t => t.NavigationUri.ToString() == navigationUri.ToString()))
                    throw new InvalidOperationException("Tiles can only be created once for each unique Uri.");
                var tile = new ShellTile(navigationUri);
                _tiles.Add(tile);
                tile.Update(initialData);
            }
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Created != null)
                    Created(null, EventArgs.Empty);
            });
        }

        /// <summary>The data's properties that are set replace what the tile shows; the others stay.</summary>
        public void Update(ShellTileData data)
        {
            lock (Tiles)
            {
                foreach (var property in data.GetType().GetProperties())
                {
                    var value = property.GetValue(data);
                    if (value != null)
                        _shown[property.Name] = value is IEnumerable<Uri> ? String.Join(" ", (IEnumerable<Uri>)value) : value.ToString();
                }
                Save();
            }
        }

        public void Delete()
        {
            lock (Tiles)
            {
                // Removes whichever tile it is called on, the app's own first tile included, while
                // on a phone the app's own tile cannot be deleted.
                _tiles.Remove(this);
                Save();
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_tiles.Select(t => new Dictionary<string, string>(t._shown) { { "NavigationUri", t.NavigationUri.ToString() } })));
        }
    }
}

namespace Microsoft.Phone.Shell
{
    using System.Collections;
    using System.Windows.Markup;
    using System.Windows.Media;

    public enum ApplicationBarMode { Default, Minimized }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    /// <summary>A menu item of the app bar; the host presses it.</summary>
    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }

        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>The user's press; nothing happens while it is disabled.</summary>
        public void Press()
        {
            if (IsEnabled && Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton() { }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public ApplicationBarMode Mode { get; set; }
        /// <summary>
        /// Takes any number of buttons here; the phone's app bar allows at most four.
        /// </summary>
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
    }

    /// <summary>The status bar's settings.</summary>
    public static class SystemTray
    {
        public static bool IsVisible { get; set; } = true;
        public static Color ForegroundColor { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>The app's lifetime: the host raises launching and closing.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Only stored here, while on a phone Disabled lets the app keep running under the lock
        /// screen.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        public void RaiseDeactivated()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
        }

        public void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
        }

        public void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
            System.IO.IsolatedStorage.IsolatedStorageSettings.SaveOnClose();
        }
    }
}
