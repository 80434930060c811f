/*
 * Declares an empty partial user control whose constructor has an empty body.
 */
using System.Windows.Controls;

namespace RichTextBlock
{
    public partial class RichTextBlockUserControl : UserControl
    {
        public RichTextBlockUserControl()
        {
        }
    }
}
