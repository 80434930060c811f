// Stand-in of the Windows Phone platform (not a phone): the phone's pages and frame.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
    }
}

namespace Microsoft.Phone.Controls
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Navigation;
    using Microsoft.Phone.StandIn;

    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A browser without a renderer: it fetches each page (through the phone's network), follows
    /// redirects with a Navigating event for each, and keeps the page's text.
    /// </summary>
    public class WebBrowser : Control
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

        public Uri Source { get; set; }
        public bool IsScriptEnabled { get; set; }

        /// <summary>The text of the page last loaded.</summary>
        public string Html { get; private set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;

        public void Navigate(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            if (Navigating != null)
                Navigating(this, args);
            if (args.Cancel)
                return;
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await Client.GetAsync(PhoneNetwork.Map(uri)))
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        var location = response.Headers.Location;
                        Dispatcher.BeginInvoke(() =>
                        {
                            if ((int)response.StatusCode / 100 == 3 && location != null)
                            {
                                Navigate(location.IsAbsoluteUri ? location : new Uri(uri, location));
                                return;
                            }
                            if (!response.IsSuccessStatusCode)
                            {
                                Failed(uri, new WebException(((int)response.StatusCode).ToString()));
                                return;
                            }
                            Source = uri;
                            Html = body;
                            if (Navigated != null)
                                Navigated(this, new NavigationEventArgs(null, uri));
                            if (LoadCompleted != null)
                                LoadCompleted(this, new NavigationEventArgs(null, uri));
                        });
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(() => Failed(uri, ex));
                }
            });
        }

        private void Failed(Uri uri, Exception ex)
        {
            if (NavigationFailed != null)
                NavigationFailed(this, new NavigationFailedEventArgs(uri, ex));
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            return null;
        }
    }
}
