// Stand-in of the Windows Phone platform (not a phone): tiles are kept as data for the host to show.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public int? Count { get; set; }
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
        public Uri WideBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
        public string WideBackContent { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public IEnumerable<Uri> CycleImages { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public Uri IconImage { get; set; }
        public Uri SmallIconImage { get; set; }
    }

    /// <summary>The start screen's tiles: the app's own tile first, then the pinned ones.</summary>
    public class ShellTile
    {
        private static readonly List<ShellTile> _tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), null) };

        private ShellTile(Uri navigationUri, ShellTileData data)
        {
            NavigationUri = navigationUri;
            Data = data;
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (_tiles) return _tiles.ToArray(); }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>The data last given to the tile.</summary>
        public ShellTileData Data { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            Create(navigationUri, initialData, false);
        }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            lock (_tiles)
            {
                if (_tiles.Exists(t => t.NavigationUri.ToString() == navigationUri.ToString()))
                    throw new InvalidOperationException("Tiles can only be created once for each unique Uri.");
                _tiles.Add(new ShellTile(navigationUri, initialData));
            }
        }

        public void Update(ShellTileData data)
        {
            Data = data;
        }

        public void Delete()
        {
            lock (_tiles)
                _tiles.Remove(this);
        }
    }
}
