// Stand-in of the Windows Phone platform (not a phone): the rich text box keeps its content as XAML; nothing is drawn.
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class RichTextBox : Control
    {
        private string _xaml = "";

        /// <summary>The content as XAML; markup that does not parse is refused, as on the phone.</summary>
        public string Xaml
        {
            get { return _xaml; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        XElement.Parse(value);
                    }
                    catch (XmlException ex)
                    {
                        throw new XamlParseException(ex.Message, ex);
                    }
                }
                _xaml = value ?? "";
            }
        }
    }
}
