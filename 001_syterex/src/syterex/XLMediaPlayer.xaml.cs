/*
 * Keeps a fixed pair of video players, so one can show the active timeline item while the other
 * sits in an earlier container. GetPreparedPlayer either reuses the player already inside a
 * container or puts a fresh instance in the non-current slot. It inserts that instance beneath the
 * container's poster image and then calls MakeCurrent, which pauses the other player and swaps the
 * _isCurrent flags. The mute state is static and shared by both players. Media events loop
 * playback and hide the poster once playing; on failure, a player retries once with the record's
 * low-quality video URL.
 */
using Hammock;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valritec.Models;
using syterex.Utilities;

using syterex.Controls;
using syterex.Managers;

namespace syterex
{
    public partial class XLMediaPlayer : UserControl
    {
        private bool _wasPlaying;
        private bool _isCurrent;
        private bool _autoStart;
        /// <summary>
        /// Set only by Recycle; GetPreparedPlayer recycles a reused player when the requested key
        /// differs from this one.
        /// </summary>
        private String _key;
        /// <summary>
        /// Poster image found in the container; it is hidden once playback starts and shown again
        /// when the player leaves the container.
        /// </summary>
        private SafeImage _thumbnailImage;
        /// <summary>
        /// Last non-null source, kept so Resume can assign it again after the media element has
        /// lost its source.
        /// </summary>
        private Uri _source;
        private bool _userHasPaused;
        /// <summary>
        /// Allows one retry with the low-quality URL per instance; Recycle does not reset it, but
        /// each new instance starts with it true.
        /// </summary>
        private bool _tryLowVideoUrlOnFail = true;

        public bool IsLooping
        {
            get;
            set;
        }

        #region Players

        /// <summary>
        /// Exactly two slots; at most one instance is current, since MakeCurrent clears the other
        /// player's flag when it sets its own.
        /// </summary>
        static XLMediaPlayer[] players = new[] { new XLMediaPlayer(), new XLMediaPlayer() };

        /// <summary>
        /// Returns players[0] whenever it is not current, so when neither player is current,
        /// players[0] is picked.
        /// </summary>
        public static XLMediaPlayer NonCurrent { get { return !players[0]._isCurrent ? players[0] : players[1]; } }

        /// <summary>
        /// Null after SetNoCurrent or before any MakeCurrent call, since both flags are then false.
        /// </summary>
        public static XLMediaPlayer Current
        {
            get
            {
                if (!players[0]._isCurrent)
                    return players[1]._isCurrent ? players[1] : null;
                return players[0];
            }
        }

        static bool _isMuted = false;

        /// <summary>
        /// Recycles both players with a null key, which clears their sources, records and pause
        /// intent, so neither stays current.
        /// </summary>
        public static void SetNoCurrent()
        {
            foreach(var player in players)
            {
                player.Recycle(null);
            }
        }

        /// <summary>
        /// Replaces the slot that NonCurrent would return: if players[0] is current, slot 1 gets
        /// the new instance, otherwise slot 0. The old instance is only dropped from the array, so
        /// the caller detaches it from the visual tree first.
        /// </summary>
        static XLMediaPlayer DestroyNonCurrentAndCreateNew()
        {
            var index = players[0]._isCurrent ? 1 : 0;
            players[index] = new XLMediaPlayer();

            return players[index];
        }

        public static event EventHandler<RoutedEventArgs> MediaEnded;

        #endregion

        public TimeSpan Position
        {
            get
            {
                return MediaElement.Position; 
            }
            set
            {
                MediaElement.Position = value;
            }
        }

        public static event EventHandler<RoutedEventArgs> MediaOpened;

        public Uri Source
        {
            get
            {
                return MediaElement.Source;
            }
            set
            {
                // A null value also clears the saved _source, so Resume will not restore it.
                if (value == null)
                {
                    this._source = null;
                    MediaElement.Source = null;
                }
                else if (!value.Equals(MediaElement.Source))
                {
                    // Assigning the URI that is already loaded does nothing, so playback is not
                    // restarted. A new source hides the failure icon, takes the shared mute state
                    // and plays at once when auto-start is set, though Play still requires a
                    // non-explicit record.
                    this.StatusIcon.Visibility = Visibility.Collapsed;
                    this._source = value;
                    MediaElement.Source = value;
                    MediaElement.IsMuted = _isMuted;

                    if (this._autoStart)
                        this.Play();
                }
            }
        }

        public System.Windows.Media.MediaElementState CurrentState
        {
            get
            {
                return MediaElement.CurrentState;
            }
        }


        public bool IsPaused
        {
            get 
            {
                // A missing media element counts as paused.
                return MediaElement == null || MediaElement.CurrentState == System.Windows.Media.MediaElementState.Paused;
            }
            set
            {
                // Records the user's intent even when no state change is needed; MakeCurrent will
                // not auto-play while this is true.
                this._userHasPaused = value;

                if (value && (MediaElement.CurrentState != System.Windows.Media.MediaElementState.Paused))
                {
                    MediaElement.Pause();
                }
                else if (!value && MediaElement.CurrentState != System.Windows.Media.MediaElementState.Playing)
                {
                    this.Play();
                }
            }
        }

        public bool UserHasPaused
        {
            get
            {
                return this._userHasPaused;
            }
        }

        public static bool IsMuted
        {
            get
            {
                return _isMuted;
            }
            set
            {
                // Applied to both existing instances; instances created later pick it up when
                // their Source is set.
                _isMuted = value;
                players[0].MediaElement.IsMuted = _isMuted;
                players[1].MediaElement.IsMuted = _isMuted;
            }
        }

        public String Key
        {
            get
            {
                return this._key;
            }
        }

        public VineTimelineRecord Record
        {
            get;
            set;
        }

        #region Creation

        private XLMediaPlayer()
        {
            this.InitializeComponent();

            this.MediaElement.Opacity = 0.99f;// Temporary hack to invalidate the Visual. without invalidating the visual Images children wont render
            this.MediaElement.AutoPlay = false;
            this.IsLooping = true;
        }

        /// <summary>
        /// Detaching each player first makes its poster visible again; the old instances are then
        /// dropped in favour of a fresh pair.
        /// </summary>
        public static void ResetPlayers()
        {
            foreach (var player in players)
            {
                player.RemovePlayerFromVisualTree();
            }
            players = new[] { new XLMediaPlayer(), new XLMediaPlayer() };
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Matches children by reference against the two slots, so a replaced instance still left
        /// in a container is not found.
        /// </summary>
        static XLMediaPlayer GetPlayerForElement(Panel playerContainer)
        {
            foreach (var child in playerContainer.Children)
            {
                if (child == players[0])
                    return players[0];
                else if (child == players[1])
                    return players[1];
            }

            return null;
        }

        int IndexOf(XLMediaPlayer player)
        {
            for (var i = 0; i < players.Length; i++)
                if (player == players[i])
                    return i;

            return -1;
        }

        bool Contains(XLMediaPlayer player)
        {
            return IndexOf(player) >= 0;
        }

        /// <summary>
        /// Does nothing for an instance no longer held in the array. For index 0 the other player
        /// is players[1], and the reverse. The other player is paused only if it has a source, and
        /// this one plays only when auto-start is on and the user has not paused.
        /// </summary>
        void MakeCurrent()
        {
            if (Contains(this))
            {
                var thisIndex = IndexOf(this);

                var other = players[1 - thisIndex];

                if (other.MediaElement.Source != null)
                    other.MediaElement.Pause();

                if (this._autoStart && !this._userHasPaused)
                    this.Play();

                other._isCurrent = false;
                this._isCurrent = true;
            }
        }

        /// <summary>
        /// Resets per-item state for a new key; setting Source to null also clears the saved
        /// source.
        /// </summary>
        void Recycle(String key)
        {
            this._key = key;
            this.Source = null;
            this.Record = null;
            this._userHasPaused = false;
            this._isCurrent = false;
        }

        /// <summary>
        /// Detaches only from a Panel parent, and shows the poster again so the container keeps its
        /// thumbnail without the video.
        /// </summary>
        void RemovePlayerFromVisualTree()
        {
            var parent = this.Parent;
            if (parent != null)
            {
                if (parent is Panel)
                {
                    var panelParent = parent as Panel;
                    if (this._thumbnailImage != null)
                        this._thumbnailImage.Visibility = Visibility.Visible;

                    panelParent.Children.Remove(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the player for a container and makes it current. The record and the auto-start
        /// flag are assigned on both paths before MakeCurrent, which reads auto-start to decide
        /// whether to play.
        /// </summary>
        public static XLMediaPlayer GetPreparedPlayer(Panel playerContainer, String key, bool autoStart, VineTimelineRecord timelineRecord)
        {
            var player = XLMediaPlayer.GetPlayerForElement(playerContainer);

            if (player != null)// Reuse
            {
                if (player._key != key)
                    player.Recycle(key);
            }
            else
            {
                // No player is in this container, so the non-current instance is detached from
                // wherever it sits and its slot gets a new instance.
                player = NonCurrent;

                player.RemovePlayerFromVisualTree();

                player = DestroyNonCurrentAndCreateNew();

                // Player's Img
                player.FindPoster(playerContainer);

                // Index 0 places the video beneath the container's other children, so the poster
                // covers it until HideThumbnail runs.
                playerContainer.Children.Insert(0, player);

                player.Recycle(key);
            }

            player.Record = timelineRecord;
            player._autoStart = autoStart;

            player.MakeCurrent();
            
            return player;
        }

        /// <summary>
        /// Finds the slot whose Record is this same object. If play is requested and that player is
        /// not current, auto-start is turned on and the player becomes current. Returns true
        /// whenever either slot holds the record, whether or not it plays.
        /// </summary>
        public static bool PlayerForRecordIsReady(VineTimelineRecord timelineRecord, bool play)
        {
            int index = -1;

            if (players[0].Record == timelineRecord)
                index = 0;
            else if (players[1].Record == timelineRecord)
                index = 1;

            if (index != -1)
            {
                if (play && !players[index]._isCurrent)
                {
                    players[index]._autoStart = true;
                    players[index].MakeCurrent();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the last SafeImage child found, or null when there is none.
        /// </summary>
        public void FindPoster(Panel playerContainer)
        {
            this._thumbnailImage = null;
            foreach (var child in playerContainer.Children)
            {
                if (child is SafeImage)
                {
                    this._thumbnailImage = child as SafeImage;
                }
            }
        }

        /// <summary>
        /// Stops both players, then assigns again any saved source the element has lost. Because
        /// the setter sees a new URI, it reloads the media and may start the current player.
        /// </summary>
        public static void Resume()
        {
            foreach (var player in players)
            {
                player.MediaElement.Stop();

                // Only the current player may start by itself again, so one video plays.
                player._autoStart = player._autoStart && player._isCurrent;
                if (player.Source == null && player._source != null)
                    player.Source = player._source;
            }
        }

        /// <summary>
        /// Does nothing without a record or when the record is marked explicit; the Source setter,
        /// MakeCurrent and MediaOpened all go through this check.
        /// </summary>
        public void Play()
        {
            if (this.Record != null && !this.Record.IsExplicitContent)
            {
                this.MediaElement.Play();
            }
        }

        public void Stop()
        {
            this.MediaElement.Stop();
        }

        #region MediaElement Events

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Looping rewinds to zero and plays again; the static MediaEnded event is raised
            // either way, with this player as the sender.
            if (this.IsLooping)
            {
                this.MediaElement.Pause();
                this.MediaElement.Position = TimeSpan.Zero;
                this.MediaElement.Play();
            }

            if (XLMediaPlayer.MediaEnded != null)
                XLMediaPlayer.MediaEnded(this, e);
        }

        private void HideThumbnail()
        {
            if (this._thumbnailImage != null && this._thumbnailImage.Visibility != Visibility.Collapsed)
            {
                // The work runs on the dispatcher after a 200 ms sleep, and the field is checked
                // again because it may have been cleared by then.
                this.Dispatcher.BeginInvoke(() =>
                {
                    Thread.Sleep(200);

                    if (this._thumbnailImage != null)
                        this._thumbnailImage.Visibility = Visibility.Collapsed;
                });
            }
        }

        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (XLMediaPlayer.MediaOpened != null)
                XLMediaPlayer.MediaOpened(this, e);

            // Opening completes asynchronously, so auto-start is honoured again here once the
            // media is ready.
            if (this._autoStart)
                this.Play();
        }

        private async void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.HideThumbnail();
            this.StatusIcon.Visibility = Visibility.Visible;

            // Drops the cached copy of the failing URI before retrying.
            if (this.MediaElement.Source != null)
                await VideoManager.Instance.DeleteCachedMedia(this.MediaElement.Source.AbsoluteUri);

            // The first failure switches to the record's low-quality URL through VideoManager;
            // later failures only leave the status icon shown.
            if (_tryLowVideoUrlOnFail)
            {
                _tryLowVideoUrlOnFail = false;
                await VideoManager.Instance.MediaElementForRemoteURI(this.Record.VideoLowURL, this.Record.ThumbnailUrl, this);
            }
        }

        private void MediaElement_Tap(object sender, GestureEventArgs e)
        {
        }

        private void MediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            var mediaElement = sender as MediaElement;
            // Reaching the Playing state is the signal to remove the poster.
            if (mediaElement.CurrentState == System.Windows.Media.MediaElementState.Playing)
            {
                this.HideThumbnail();
            }
        }

        #endregion
    }
}
