using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using valritec.Utilities;
using jallevo;
using jallevo.Resources;

namespace valritec.Models
{
    /// <summary>
    /// Collection model for a post's comments; the server's "records" hold them oldest to newest,
    /// while the view shows only the newest few.
    /// </summary>
    public class VineTimelineComments : VineTimelineCollectionModel
    {
        /// <summary>
        /// Upper bound on comments shown inline; LimitedComments, ReturnOlderComments and
        /// FormattedCommentCount all depend on it.
        /// </summary>
        public const int kNumCommentsToDisplay = 5;
        public static bool COMMENTS_UPDATED = false;

        #region These are modified when we load or append data to the Timeline

        /// <summary>
        /// This maintains a collection of all comments
        /// Comments order from oldest to newest
        /// </summary>
        private ObservableCollection<VineTimelineComment> _comments;
        private ObservableCollection<VineTimelineComment> _listOf5Comments;

        /// <summary>
        /// This maintains a collection of all comments
        /// Comments order from oldest to newest
        /// </summary>
        [JsonProperty("records")]
        public ObservableCollection<VineTimelineComment> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                // LimitedComments is computed from Comments, so bindings to it must be told to
                // refresh whenever the list is replaced.
                this.RaisePropertyChanged("Comments");
                this.RaisePropertyChanged("LimitedComments");
            }
        }

        /// <summary>
        /// This maintains a collection of limited comments
        /// Reversing the Comment order to display comments from newest to oldest
        /// </summary>
        public ObservableCollection<VineTimelineComment> LimitedComments
        {
            get
            {
                // Builds a new collection on every read, so edits made to the returned list are
                // lost. Throws if Comments is null.
                _listOf5Comments = new ObservableCollection<VineTimelineComment>(Comments.Reverse().Take(kNumCommentsToDisplay));
                return _listOf5Comments;
            }
        }

        public bool ReturnOlderComments
        {
            get
            {
                // Also true when _count is null, because a lifted comparison with null is false
                // and so "<=" here reads as not-above.
                return (_count <= kNumCommentsToDisplay);
            }
        }

        public string FormattedCommentCount
        {
            get
            {
                // An unknown count shows no link.
                if (!_count.HasValue)
                {
                    return "";
                }

                // Example: with a count of 5 or fewer nothing is shown; the second test is already
                // covered by the first.
                if (ReturnOlderComments || _count < kNumCommentsToDisplay)
                {
                    return "";
               }
                // Singular text only when exactly one comment is hidden. Example: a count of 6
                // shows "1" older comment, 12 shows 7.
                var message = _count == kNumCommentsToDisplay + 1 ? AppResources.SeeOlderComment : AppResources.SeeOlderComments;
                return string.Format(message, ((long?)(_count - kNumCommentsToDisplay)).FormatNumberForDisplay());
            }
        }

        #endregion

    }
}
