/*
 * Holds a fixed text that embeds inline Run elements and exposes it through a read-only property
 * with no change notification.
 */
namespace syterex
{
    public class RichTextBlockViewModel
    {
        /// <summary>
        /// A markup fragment with no root element, so a consumer must wrap it before parsing.
        /// </summary>
        string _xamlSource = "This is a demonstration of the <Run Text=\"RichTextBlock\" " + 
                             "FontWeight=\"Bold\" Foreground=\"Green\"/>. The control's XAML can be data " + 
                             "bound unlike a normal <Run Text=\"RichTextBox\" FontWeight=\"Bold\" Foreground" +
                             "=\"Red\"/>.";

        public string XamlSource
        {
            get
            {
                return _xamlSource;
            }
        }
    }
}
