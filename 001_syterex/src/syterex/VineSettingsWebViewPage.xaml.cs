using jallevo;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using System;
using System.Text;
using System.Windows;
using System.Windows.Navigation;

namespace syterex
{
    /// <summary>
    /// This page shows a web page in a browser control and, for the terms of service and privacy policy pages,
    /// injects additional CSS passed in the query string
    /// </summary>
    public partial class VineSettingsWebViewPage : PhoneApplicationPage
    {
        /// <summary>
        /// CSS taken from the query string on the latest navigation, appended after the text-size
        /// rule when the page finishes loading.
        /// </summary>
        string css = string.Empty;

        public VineSettingsWebViewPage()
        {
            InitializeComponent();
        }

        private void SettingsWebView_Navigating(object sender, NavigatingEventArgs e)
        {
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ProgressIndicator.Visibility = Visibility.Visible;
            ProgressIndicator.IsIndeterminate = true;

            string url = NavigationContext.QueryString[VineConstants.KEY_URL_TYPE];

            SettingsWebView.Source = new Uri(url, UriKind.RelativeOrAbsolute);

            // Reset on every visit so CSS from an earlier navigation is not carried into a page
            // opened without it.
            css = string.Empty;

            if (NavigationContext.QueryString.ContainsKey(VineConstants.KEY_CSS))
            {
                // When CSS is supplied the progress bar is hidden right away instead of waiting
                // for LoadCompleted.
                ProgressIndicator.IsIndeterminate = false;
                ProgressIndicator.Visibility = Visibility.Collapsed;

                css = NavigationContext.QueryString[VineConstants.KEY_CSS] ?? string.Empty;
            }

            base.OnNavigatedTo(e);
        }

        private void SettingsWebView_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Only these two exact URLs get the injected style; a redirect or any difference in
            // the URL string skips injection.
            if (e.Uri.ToString() == VineConstants.VINE_TOS_URL || e.Uri.ToString() == VineConstants.PRIVACY_POLICY_URL)
            {
                // From December 09, 2010 
                // WebBrowser looses tablet dimentions and resolution | Windows Phone Developer Blog
                //http://blogs.msdn.com/b/wpdevsupp/archive/2010/12/09/webbrowser-looses-tablet-dimentions-and-resolution.aspx
                //Maybe you have been wondering about the “-ms-text-size-adjust:270%” CSS attribute that you may have missed on your HTML CSS.
                //So as a preliminary step, add the “-ms-text-size-adjust:270%” CSS to the style of the “body element” of your targeted webpage.
                //To do this in JavaScript, you can dynamically insert the following script:

                string injectString =
                "body { -ms-text-size-adjust:270% } " + css;

                // Builds a style element holding the CSS and appends it to the first head element;
                // the text is escaped so quotes or line breaks in the CSS cannot end the
                // JavaScript string literal early.
                string script = "{styleText = \"" + EscapeJavaScriptString(injectString) + "\";styleTextNode = document.createTextNode(styleText);styleNode = document.createElement(\"style\");styleNode.appendChild(styleTextNode);document.getElementsByTagName(\"head\")[0].appendChild(styleNode);};";
                try
                {
                    // InvokeScript throws if the page has no head element or scripting fails; the
                    // failure is swallowed so the progress bar is still hidden.
                    SettingsWebView.InvokeScript("eval", script);
                }
                catch (Exception)
                {
                }
            }
            ProgressIndicator.IsIndeterminate = false;
            ProgressIndicator.Visibility = Visibility.Collapsed;
        }

        private static string EscapeJavaScriptString(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\'': sb.Append("\\'"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default:
                        if (c < 0x20 || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
