// Stand-in of the Windows Phone platform (not a phone): the rich text box keeps its content as XAML; nothing is drawn.
// Its hyperlinks are children the user can tap, each navigating as a hyperlink button does.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class RichTextBox : Control
    {
        private string _xaml = "";
        private List<HyperlinkButton> _links = new List<HyperlinkButton>();

        /// <summary>The content as XAML; markup that does not parse is refused, as on the phone.</summary>
        public string Xaml
        {
            get { return _xaml; }
            set
            {
                XElement content = null;
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        content = XElement.Parse(value);
                    }
                    catch (XmlException ex)
                    {
                        throw new XamlParseException(ex.Message, ex);
                    }
                }
                _xaml = value ?? "";
                foreach (var link in _links)
                    Release(link);
                _links = content == null ? new List<HyperlinkButton>() : content.Descendants().Where(e => e.Name.LocalName == "Hyperlink").Select(e => new HyperlinkButton
                {
                    Content = Text(e),
                    NavigateUri = new Uri((string)e.Attribute("NavigateUri") ?? "", UriKind.RelativeOrAbsolute)
                }).ToList();
                foreach (var link in _links)
                    Adopt(link);
            }
        }

        /// <summary>The text of some content: its text and the texts of its runs.</summary>
        public static string Text(XElement content)
        {
            return String.Concat(content.DescendantNodes().Select(n => n is XText ? ((XText)n).Value
                : n is XElement && ((XElement)n).Name.LocalName == "Run" ? (string)((XElement)n).Attribute("Text") : ""));
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _links; }
        }
    }
}
