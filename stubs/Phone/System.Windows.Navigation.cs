// Stand-in of the Windows Phone platform (not a phone): navigation events and the URI mapper base.
using System;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Forward is missing here, so Refresh and Reset have numbers one lower than on the platform,
    /// where the order is New, Back, Forward, Refresh, Reset.
    /// </summary>
    public enum NavigationMode { New, Back, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// The platform's arguments also carry the new page as Content, but these carry only the
        /// URI and the mode.
        /// </summary>
        public NavigationEventArgs(Uri uri) : this(uri, NavigationMode.New) { }

        public NavigationEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }
}

namespace System.Windows.Navigation
{
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

namespace System.Windows.Navigation
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }

        internal Page Page { get; private set; }
    }

    /// <summary>A page's way to its frame.</summary>
    public sealed class NavigationService
    {
        private readonly Frame _frame;

        internal NavigationService(Frame frame)
        {
            _frame = frame;
        }

        public Uri Source
        {
            get { return _frame.Source; }
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return _frame.BackStack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return _frame.RemoveBackEntry();
        }
    }
}

namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Windows.Navigation;
    using System.Xml.Linq;

    /// <summary>
    /// Shows one page at a time. A URI, after the UriMapper, names the page whose XAML has that
    /// path; pages left by a new navigation wait in the back stack until Back returns to them.
    /// </summary>
    public class Frame : ContentControl
    {
        private static Dictionary<string, Type> _pages;
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        private NavigationService _service;

        public UriMapperBase UriMapper { get; set; }
        /// <summary>
        /// Setting Source here only stores the URI and starts no navigation, unlike the platform's
        /// Frame, where setting Source navigates to it.
        /// </summary>
        public Uri Source { get; set; }
        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>The newest entry first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(_backStack).ToList(); }
        }

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Navigates on the UI thread once the current work is done, as the phone does.</summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("There is no entry in the back stack to navigate to.");
            Dispatcher.BeginInvoke(() =>
            {
                if (CanGoBack)
                    Go(_backStack[_backStack.Count - 1].Source, NavigationMode.Back, _backStack[_backStack.Count - 1]);
            });
        }

        public JournalEntry RemoveBackEntry()
        {
            if (_backStack.Count == 0)
                return null;
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        /// <summary>The phone shows another screen (the start screen): the page is left, and kept.</summary>
        public void Leave()
        {
            var page = Content as Page;
            var uri = new Uri("app://external/");
            if (page == null)
                return;
            page.OnNavigatingFrom(new NavigatingCancelEventArgs(uri, NavigationMode.New));
            page.OnNavigatedFrom(new NavigationEventArgs(uri, NavigationMode.New));
        }

        /// <summary>Back from the other screen: the kept page is shown again.</summary>
        public void Return()
        {
            var args = new NavigationEventArgs(CurrentSource, NavigationMode.Back);
            if (Navigated != null)
                Navigated(this, args);
            ((Page)Content).OnNavigatedTo(args);
        }

        private void Go(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            if (Navigating != null)
                Navigating(this, navigating);
            var current = Content as Page;
            if (!navigating.Cancel && current != null)
                current.OnNavigatingFrom(navigating);
            if (navigating.Cancel)
                return;

            var mapped = UriMapper == null ? uri : UriMapper.MapUri(uri);
            var page = entry != null ? entry.Page : CreatePage(mapped);
            if (page == null)
            {
                var failed = new NavigationFailedEventArgs(new InvalidOperationException("No XAML resource was found at " + mapped));
                if (NavigationFailed != null)
                    NavigationFailed(this, failed);
                throw failed.Exception;
            }

            var args = new NavigationEventArgs(uri, mode);
            if (current != null)
            {
                current.OnNavigatedFrom(args);
                if (mode == NavigationMode.New)
                    _backStack.Add(new JournalEntry(CurrentSource, current));
            }
            if (entry != null)
                _backStack.Remove(entry);

            if (!IsLoaded)
                RaiseLoaded();
            page.NavigationService = _service ?? (_service = new NavigationService(this));
            page.NavigationContext = new NavigationContext(ParseQuery(mapped));
            Content = page;
            Source = uri;
            CurrentSource = uri;
            if (Navigated != null)
                Navigated(this, args);
            page.OnNavigatedTo(args);
        }

        private static Dictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            var text = uri.OriginalString;
            var at = text.IndexOf('?');
            if (at < 0)
                return query;
            foreach (var pair in text.Substring(at + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                query[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return query;
        }

        /// <summary>The page class whose XAML path ends the URI's path.</summary>
        private static Page CreatePage(Uri uri)
        {
            var path = uri.OriginalString.Split('?')[0].Replace('\\', '/');
            var type = Pages().Where(p => ("/" + p.Key).EndsWith(path.StartsWith("/") ? path : "/" + path, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();
            return type == null ? null : (Page)Activator.CreateInstance(type);
        }

        /// <summary>The app's XAML files by path, with the class each one defines.</summary>
        internal static Dictionary<string, Type> Pages()
        {
            if (_pages != null)
                return _pages;
            var pages = new Dictionary<string, Type>();
            var assembly = Application.Current.GetType().Assembly;
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                var root = XElement.Parse(Markup.XamlReader.ReadXaml(assembly, new Uri(name, UriKind.Relative)));
                var className = (string)root.Attribute(XName.Get("Class", Markup.XamlBuilder.XamlNs));
                var type = className == null ? null : assembly.GetType(className);
                if (type != null && typeof(Page).IsAssignableFrom(type))
                    pages[name] = type;
            }
            return _pages = pages;
        }
    }
}
