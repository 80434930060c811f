// Stand-in of the Windows Phone platform (not a phone): the phone's pages and frame.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Microsoft.Phone.Shell;

    /// <summary>A page of the phone: its app bar, its state kept while the app lives, and the Back key.</summary>
    public class PhoneApplicationPage : Page
    {
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar { get; set; }

        public IDictionary<string, object> State
        {
            get { return _state; }
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        /// <summary>The Back key while this page is shown; true when the page kept it for itself.</summary>
        internal bool PressBack()
        {
            var args = new CancelEventArgs();
            OnBackKeyPress(args);
            return args.Cancel;
        }
    }

    /// <summary>The app's frame; the host presses Back on it.</summary>
    public class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame()
        {
            AppFrame = this;
        }

        /// <summary>The frame the phone navigates: the one the app created last.</summary>
        public static PhoneApplicationFrame AppFrame { get; private set; }

        /// <summary>The Back key: the page may keep it; else Back goes to the previous page, and false means the app is left.</summary>
        public bool PressBack()
        {
            var page = Content as PhoneApplicationPage;
            if (page != null && page.PressBack())
                return true;
            if (!CanGoBack)
                return false;
            GoBack();
            return true;
        }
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
    /// A browser without a renderer: it fetches each page (through the phone's network) and follows
    /// redirects with a Navigating event for each; a relative address is a file of the isolated store.
    /// </summary>
    public class WebBrowser : Control
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

        private Uri _source;
        private string _page;

        /// <summary>The address shown; setting it navigates there, as the control does.</summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                if (value != null)
                    Navigate(value);
            }
        }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;

        public void Navigate(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            if (Navigating != null)
                Navigating(this, args);
            if (args.Cancel)
                return;
            _source = uri;
            if (!uri.IsAbsoluteUri)
            {
                // A relative address names a file of the app's isolated store.
                using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var path = uri.OriginalString.TrimStart('/');
                    _page = null;
                    if (store.FileExists(path))
                        using (var reader = new System.IO.StreamReader(store.OpenFile(path, System.IO.FileMode.Open)))
                            _page = reader.ReadToEnd();
                }
                Dispatcher.BeginInvoke(() => Loaded(uri, _page == null ? new WebException("404") : null));
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await Client.GetAsync(PhoneNetwork.Map(uri)))
                    {
                        var location = response.Headers.Location;
                        var page = await response.Content.ReadAsStringAsync();
                        Dispatcher.BeginInvoke(() =>
                        {
                            if ((int)response.StatusCode / 100 == 3 && location != null)
                            {
                                Navigate(location.IsAbsoluteUri ? location : new Uri(uri, location));
                                return;
                            }
                            _page = page;
                            Loaded(uri, response.IsSuccessStatusCode ? null : new WebException(((int)response.StatusCode).ToString()));
                        });
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(() => Failed(ex));
                }
            });
        }

        private void Loaded(Uri uri, Exception failure)
        {
            if (failure != null)
                Failed(failure);
            else if (LoadCompleted != null)
                LoadCompleted(this, new NavigationEventArgs(uri));
        }

        /// <summary>The page shown, as its HTML text.</summary>
        public string SaveToString()
        {
            return _page;
        }

        private void Failed(Exception ex)
        {
            if (NavigationFailed != null)
                NavigationFailed(this, new NavigationFailedEventArgs(ex));
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            return null;
        }
    }
}

namespace Microsoft.Phone.Controls
{
    using System;
    using System.Collections.Generic;

    public enum CustomMessageBoxResult { LeftButton, RightButton, None }

    public class DismissedEventArgs : EventArgs
    {
        public DismissedEventArgs(CustomMessageBoxResult result)
        {
            Result = result;
        }

        public CustomMessageBoxResult Result { get; private set; }
    }

    /// <summary>The toolkit's message box: shown without blocking, answered by the host.</summary>
    public class CustomMessageBox : ContentControl
    {
        /// <summary>The boxes being shown, oldest first.</summary>
        public static readonly List<CustomMessageBox> Open = new List<CustomMessageBox>();

        public string Title { get; set; }
        public string Caption { get; set; }
        public string Message { get; set; }
        public object LeftButtonContent { get; set; }
        public object RightButtonContent { get; set; }

        public event EventHandler<DismissedEventArgs> Dismissed;

        public void Show()
        {
            lock (Open)
                Open.Add(this);
        }

        public void Dismiss()
        {
            Answer(CustomMessageBoxResult.None);
        }

        /// <summary>The user's choice: closes the box and raises Dismissed.</summary>
        public void Answer(CustomMessageBoxResult result)
        {
            lock (Open)
            {
                if (!Open.Remove(this))
                    return;
            }
            if (Dismissed != null)
                Dismissed(this, new DismissedEventArgs(result));
        }
    }
}
