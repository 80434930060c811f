using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valritec.Models;
using System.Text;
using jallevo.Resources;
using jallevo;
using jallevo.Utilities;


namespace syterex
{
    /// <summary>
    /// Read-only rich text box whose content is rebuilt from the XamlSource string and the data
    /// context's entities each time XamlSource changes.
    /// </summary>
    public class RichXamlTextBlock : RichTextBox
    {
        public RichXamlTextBlock()
        {
            // Arrow cursor so the box reads as display text rather than an input field.
            this.Cursor = Cursors.Arrow;
        }

        #region Public properties
        public string XamlSource
        {
            get
            {
                return (string)this.GetValue(RichXamlTextBlock.XamlSourceProperty);
            }
            set
            {
                this.SetValue(RichXamlTextBlock.XamlSourceProperty, value);
            }
        }

        #endregion

        #region Public static dependency properties

        /// <summary>
        /// Changing this value rebuilds the whole Xaml content in OnXamlSourcePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty XamlSourceProperty = DependencyProperty.Register(
            "XamlSource",
            typeof(string),
            typeof(RichXamlTextBlock),
            new PropertyMetadata(null, OnXamlSourcePropertyChanged));
        #endregion

        #region Public static property changed event handlers
        /// <summary>
        /// Every generated fragment goes inside one Paragraph, so it must contain only inline
        /// elements such as Run and Hyperlink.
        /// </summary>
        private static string _xamlStart = "<Section xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph>";

        private static string _xamlEnd = "</Paragraph></Section>";

        /// <summary>
        /// Builds escaped inline XAML from the plain text: entity ranges become hyperlinks or
        /// labels, and comments get a linked author name in front.
        /// </summary>
        private static void OnXamlSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IVineRecordWithEntities contextObj = (d as FrameworkElement).DataContext as IVineRecordWithEntities;

            // If this object is a comment, we want to prepend the username (with link) before the rich text comment
            String usernameHyperlink = "";
            if (contextObj is VineTimelineComment)
            {
                var comment = contextObj as VineTimelineComment;
                // The username is escaped because it is placed as element text inside the markup.
                usernameHyperlink = "<Hyperlink Foreground=\"#FF15CC9D\" NavigateUri=\"" + VineConstants.URL_PROFILE_PAGE + "?" + VineConstants.KEY_USER_ID + "=" + comment.UserId + "\" TextDecorations=\"None\"  FontWeight=\"SemiBold\" MouseOverTextDecorations=\"None\" MouseOverForeground=\"#333333\">" + comment.Username.EscapeString() + "</Hyperlink> ";
            }

            // Get the RichXamlTextBlock object, which is the object that changed
            RichXamlTextBlock richTextBlock = (RichXamlTextBlock)d;

            String newValue = (e.NewValue as string) ?? "";

            // We will be updating the new value string (if it has entities)
            // However, we need to make sure that when doing string operations,
            // we don't break surrogate pairs (we will treat a surrogate pair as
            // one character). Since emoji are part of this set, 
            // we want to ensure points in the string are not done surrogate pairs, 
            // relating to the entity API returning the character count (not byte or string length)
            int[] charMap = new int[newValue.Length + 1];
            // charMap maps an entity character index to a UTF-16 index. For "a😀b" (length 4) it is
            // [0, 1, 3, 4], so entity index 2 ('b') maps to string index 3.
            int charMapIndex = 0;
            for (int i = 0; i < newValue.Length; i++)
            {
                // A low surrogate is the second half of a pair, so it gets no entry of its own.
                if (!Char.IsLowSurrogate(newValue[i]))
                {
                    charMap[charMapIndex++] = i;
                }
            }

            // Set the last value in the conversion map to the length of the new string
            charMap[charMapIndex] = newValue.Length;

            // This is a rich text block; we need to find and replace @username hyperlinks and #hashtag hyperlinks

            if (contextObj != null && contextObj.Entities != null)
            {
                StringBuilder sb = new StringBuilder();
                // Start is a UTF-16 index just past the last entity consumed. Text before the
                // first entity is copied as plain text.
                int start = 0;
                // Ensure entities are sorted by start index (using the LINQ OrderBy method) for use later
                var entities = contextObj.Entities.OrderBy(ent => (ent.Range)[0]);
                // Entities with a null Title are skipped, so their text is copied as plain text
                // with the next gap.
                foreach (var entity in entities)
                {
                    // Since all properties of entity are optional according to Vine, we have to check all possible entity data members
                    if (entity.Title != null)
                    {
                        // Get string until entity
                        if (charMap[entity.Range[0]] > start)
                        {
                            // This runs only when the entity starts after start, so an entity that
                            // overlaps the previous one adds no text.
                            sb.Append((e.NewValue as string).Substring(start, charMap[entity.Range[0]] - start).EscapeString());
                        }

                        // Append hyperlink object
                        if (entity.Type == EntityType.User && entity.Id != null)
                        {
                            sb.Append(createUserHyperlink(entity.Title.EscapeString(), entity.Id.ToString()));
                        }
                        else if (entity.Type == EntityType.VerifiedUser && entity.Id != null)
                        {
                            sb.Append(createUserHyperlink(entity.Title.EscapeString(), entity.Id.ToString(), true));
                        }
                        else if (entity.Type == EntityType.Tag)
                        {
                            sb.Append(createTagHyperlink(entity.Title.EscapeString()));
                        }
                        else if (entity.Type == EntityType.Video)
                        {
                            // A video reference shows the resource label instead of its original
                            // text.
                            sb.Append(AppResources.Post);
                        }

                        // Reset start index for next search
                        start = charMap[entity.Range[1]];
                    }
                }

                // Get rest of string from end
                if (start < newValue.Length)
                {
                    // This is the trailing text after the last entity. It is skipped when an
                    // entity ends at the string's end.
                    sb.Append(newValue.Substring(start, newValue.Length - start).EscapeString());
                }

                newValue = sb.ToString();
            }
            else
            {
                // Escape new value, since it's in the set range [<,  &]
                newValue = newValue.EscapeString();
            }

            try
            {
                // If the markup fails to parse, the exception is caught here and does not reach
                // the binding; the box is emptied rather than keeping the previous item's text.
                richTextBlock.Xaml = String.Format("{0}{1}{2}", _xamlStart, usernameHyperlink + newValue, _xamlEnd);
            }
            catch (Exception)
            {
                richTextBlock.Xaml = String.Format("{0}{1}", _xamlStart, _xamlEnd);
            }
        }

        /// <summary>
        /// Builds a profile link. Verified users are shown SemiBold, others Normal. The caller
        /// passes an already escaped username.
        /// </summary>
        private static string createUserHyperlink(string username, string userId, bool isBold = false)
        {
            return "<Hyperlink Foreground=\"#FF15CC9D\" NavigateUri=\""
                + VineConstants.URL_PROFILE_PAGE
                + "?"
                + VineConstants.KEY_USER_ID
                + "="
                + userId
                + "\" TextDecorations=\"None\" MouseOverTextDecorations=\"None\" MouseOverForeground=\"#333333\" FontWeight=\""
                + (isBold ? "SemiBold" : "Normal")
                + "\"><Run Foreground=\"#FF15CC9D\" Text=\"" + username + "\"/></Hyperlink>";
        }

        /// <summary>
        /// The tag is inserted into both the URI query and the visible text, prefixed with "#".
        /// </summary>
        private static string createTagHyperlink(string tag)
        {
            return "<Hyperlink Foreground=\"#FF15CC9D\" NavigateUri=\""
                + VineConstants.URL_TAGS_TIMELINE_PAGE
                + "?"
                + VineConstants.KEY_TAG
                + "="
                + tag
                + "\" TextDecorations=\"None\"  MouseOverTextDecorations=\"None\" MouseOverForeground=\"#333333\">#" + tag + "</Hyperlink>";
        }
        #endregion
    }
}
