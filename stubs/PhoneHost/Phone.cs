// Stand-in of the phone itself (not a phone): it starts the app as the phone does (manifest, App,
// Launching, the first navigation), pumps its UI thread, and is its screen and touch: it describes
// the page shown and taps, types, presses and answers for the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace PhoneHost
{
    public sealed class Phone
    {
        private readonly XElement _app;

        public Phone()
        {
            Application.AppFolder = AppContext.BaseDirectory;
            Directory.SetCurrentDirectory(Application.AppFolder);
            _app = XDocument.Load(Path.Combine(Application.AppFolder, "WMAppManifest.xml")).Descendants("App").Single();
            Deployment.Current.Dispatcher.Attach();
        }

        /// <summary>How a modal message box is answered: given its text, caption and buttons.</summary>
        public Func<string, string, MessageBoxButton, MessageBoxResult> AnswerMessage { get; set; }

        public PhoneApplicationFrame Frame
        {
            get { return PhoneApplicationFrame.AppFrame; }
        }

        public PhoneApplicationPage Page
        {
            get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
        }

        /// <summary>Starts the app at its default page, or at the given URI as a tile or a link does.</summary>
        public void Start(string uri = null)
        {
            MessageBox.Host = (text, caption, button) => AnswerMessage == null ? MessageBoxResult.OK : AnswerMessage(text, caption, button);
            ShellTile.Created += (s, e) => ShowStart();
            new syterex.App();
            PhoneApplicationService.Current.RaiseLaunching();
            var page = "/" + (string)_app.Descendants("DefaultTask").Single().Attribute("NavigationPage");
            Frame.Navigate(new Uri(uri ?? page, UriKind.Relative));
            Settle();
        }

        /// <summary>Runs the UI thread's work until none comes for a while (network replies included).</summary>
        public void Settle()
        {
            // A timer's tick ahead of the work just queued does not end the wait.
            var dispatcher = Deployment.Current.Dispatcher;
            var start = DateTime.UtcNow;
            while (dispatcher.RunOne(TimeSpan.FromMilliseconds(500)) && DateTime.UtcNow - (dispatcher.LastWork > start ? dispatcher.LastWork : start) < TimeSpan.FromMilliseconds(500))
            {
            }
        }

        /// <summary>Runs the UI thread until the condition holds or the time is up.</summary>
        public bool SettleUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Deployment.Current.Dispatcher.RunOne(TimeSpan.FromMilliseconds(50));
            }
            Settle();
            return true;
        }

        /// <summary>
        /// The element shown with that name, or else the first one showing that text (a list row has
        /// no name); NAME#N is the N-th of them, counted from the top.
        /// </summary>
        public FrameworkElement Find(string nameOrText)
        {
            var shown = Shown().OfType<FrameworkElement>().Where(e => e.Visibility == Visibility.Visible).ToList();
            var hash = nameOrText.LastIndexOf('#');
            int nth;
            if (hash < 1 || !int.TryParse(nameOrText.Substring(hash + 1), out nth))
                nth = 1;
            else
                nameOrText = nameOrText.Substring(0, hash);
            var named = shown.Where(e => e.Name == nameOrText).ToList();
            var found = (named.Count > 0 ? named : shown.Where(e => TextOf(e) == nameOrText)).Skip(nth - 1).FirstOrDefault();
            if (found == null)
                throw new ArgumentException("No element named " + nameOrText + " is shown.");
            return found;
        }

        public void Tap(string name)
        {
            Find(name).RaiseTap();
            Settle();
        }

        /// <summary>Touch and hold: the context menu of the element (or of the first one holding it that has one) opens.</summary>
        public void Hold(string name)
        {
            DependencyObject element = Find(name);
            while (element != null && ContextMenuService.GetContextMenu(element) == null)
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            if (element == null)
                throw new ArgumentException(name + " has no menu.");
            ContextMenuService.GetContextMenu(element).IsOpen = true;
            Settle();
        }

        /// <summary>Puts a finger down on the element (at a point of it) and leaves it there: the UI thread runs on only briefly.</summary>
        public void Press(string name, Point position)
        {
            Find(name).RaisePress(position);
            Wait(TimeSpan.FromMilliseconds(100));
        }

        public void Release(string name)
        {
            Find(name).RaiseRelease();
            Settle();
        }

        /// <summary>Time passes as on the phone: the UI thread runs for that long.</summary>
        public void Wait(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            while (DateTime.UtcNow < end)
                Deployment.Current.Dispatcher.RunOne(TimeSpan.FromMilliseconds(10));
        }

        /// <summary>Focuses a text or password box, replaces its text, and moves the focus on (as tapping elsewhere does).</summary>
        public void Type(string name, string text)
        {
            var element = Find(name);
            var control = element as Control;
            if (control != null)
                control.Focus();
            if (element is TextBox)
                ((TextBox)element).Text = text;
            else if (element is PasswordBox)
                ((PasswordBox)element).Password = text;
            else
                throw new ArgumentException(name + " takes no text.");
            Settle();
        }

        /// <summary>Pulls a list down to refresh it, or scrolls it to its end.</summary>
        public void Scroll(string name, bool pull)
        {
            var list = Find(name) as Telerik.Windows.Controls.RadDataBoundListBox;
            if (list == null)
                throw new ArgumentException(name + " is not a list.");
            if (pull)
                list.Pull();
            else
                list.ScrollToEnd();
            Settle();
        }

        public void PressKey(string name, Key key)
        {
            Find(name).RaiseKey(key);
            Settle();
        }

        /// <summary>Presses an app-bar button or menu item, by its text or its position among the buttons.</summary>
        public void PressAppBar(string textOrIndex)
        {
            var bar = Page.ApplicationBar;
            if (bar == null)
                throw new ArgumentException("The page has no app bar.");
            var items = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).ToList();
            int index;
            var item = int.TryParse(textOrIndex, out index) ? items[index] : items.FirstOrDefault(i => String.Equals(i.Text, textOrIndex, StringComparison.OrdinalIgnoreCase));
            if (item == null)
                throw new ArgumentException("No app-bar item " + textOrIndex + ".");
            item.Press();
            Settle();
        }

        /// <summary>The Back key; false when it left the app.</summary>
        public bool Back()
        {
            if (CloseTask())
                return true;
            if (OnStart)
            {
                OnStart = false;
                PhoneApplicationService.Current.RaiseActivated();
                Frame.Return();
                Settle();
                return true;
            }
            if (Frame.PressBack())
            {
                Settle();
                return true;
            }
            PhoneApplicationService.Current.RaiseClosing();
            return false;
        }

        /// <summary>Answers the newest open toolkit message box with its left or right button.</summary>
        public void AnswerBox(CustomMessageBoxResult result)
        {
            var box = CustomMessageBox.Open.LastOrDefault();
            if (box == null)
                throw new InvalidOperationException("No message box is open.");
            box.Answer(result);
            Settle();
        }

        /// <summary>
        /// Fills the form of the page the shown browser holds with NAME=VALUE&amp;... (its hidden
        /// fields kept) and sends it, as typing into it and pressing its button does.
        /// </summary>
        public void Submit(string fields)
        {
            var browser = Shown().OfType<WebBrowser>().LastOrDefault(b => b.Visibility == Visibility.Visible && b.SaveToString() != null);
            var page = browser == null ? "" : browser.SaveToString();
            var form = Regex.Match(page, "<form [^>]*action=\"([^\"]+)\"");
            if (!form.Success)
                throw new InvalidOperationException("No browser shows a form.");
            var hidden = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"")
                .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
            var typed = fields.Split('&').Select(f => f.Split(new[] { '=' }, 2)).Select(f => f[0] + "=" + Uri.EscapeDataString(f.Length > 1 ? f[1] : ""));
            browser.Navigate(new Uri(WebUtility.HtmlDecode(form.Groups[1].Value) + "?" + String.Join("&", hidden.Concat(typed))));
            Settle();
        }

        /// <summary>Answers the newest photo chooser with a picture file, or cancels it.</summary>
        public void ChoosePhoto(string path)
        {
            var chooser = ShownTasks.All.OfType<PhotoChooserTask>().LastOrDefault();
            if (chooser == null)
                throw new InvalidOperationException("No photo chooser is open.");
            ShownTasks.All.Remove(chooser);
            chooser.Answer(path == null ? new PhotoResult(TaskResult.Cancel)
                : new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)), OriginalFileName = path });
            Settle();
        }

        /// <summary>
        /// What the phone does when the periodic task's time comes: the manifest's agent runs once, on
        /// its own (as in its own process: an error it leaves unhandled ends it, not the app), until it
        /// calls NotifyComplete. Gives how it ended and the tiles.
        /// </summary>
        public string RunAgent()
        {
            var agent = _app.Descendants("BackgroundServiceAgent").Single();
            var task = ScheduledActionService.Find((string)agent.Attribute("Name")) as ScheduledTask;
            if (task == null)
                throw new InvalidOperationException("No periodic task " + (string)agent.Attribute("Name") + " is registered.");
            var type = AppDomain.CurrentDomain.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
            var scheduled = (ScheduledTaskAgent)Activator.CreateInstance(type);
            var context = new AgentContext();
            context.Post(s => scheduled.Invoke(task), null);
            var completed = SettleUntil(() => scheduled.Completed.WaitOne(0) || context.Failure != null, TimeSpan.FromSeconds(90));
            // An error the agent rethrows after NotifyComplete comes a moment later.
            Thread.Sleep(200);
            return "agent " + task.Name + (context.Failure != null ? " ended by " + context.Failure.GetType().Name + ": " + context.Failure.Message
                : completed ? " completed" : " did not complete") + Environment.NewLine + Tiles();
        }

        /// <summary>Where the agent's code runs: on pool threads, its unhandled errors kept.</summary>
        private sealed class AgentContext : SynchronizationContext
        {
            public Exception Failure;

            public override void Post(SendOrPostCallback d, object state)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    catch (Exception ex)
                    {
                        Failure = Failure ?? ex;
                    }
                });
            }
        }

        /// <summary>The start screen the phone shows after a pin; Back returns to the app's page.</summary>
        public bool OnStart { get; private set; }

        private void ShowStart()
        {
            if (OnStart)
                return;
            OnStart = true;
            PhoneApplicationService.Current.RaiseDeactivated();
            Frame.Leave();
        }

        /// <summary>The start screen's tiles (address, then what each shows) and the registered background tasks.</summary>
        public string Tiles()
        {
            var text = new StringBuilder("start screen");
            foreach (var tile in ShellTile.ActiveTiles)
            {
                text.AppendLine().Append("  tile ").Append(tile.NavigationUri);
                foreach (var shown in tile.Shown)
                    text.AppendLine().Append("    ").Append(shown.Key).Append(": ")
                        .Append(shown.Key.EndsWith("Image") || shown.Key.EndsWith("Images") ? String.Join(", ", shown.Value.Split(' ').Select(ImageText)) : shown.Value);
            }
            var task = ScheduledActionService.Find((string)_app.Descendants("BackgroundServiceAgent").Single().Attribute("Name"));
            if (task != null)
                text.AppendLine().Append("  background task: ").Append(task.Name).Append(" - ").Append(task.Description);
            return text.ToString();
        }

        /// <summary>An image's URI, with the size of the file it names in the app's store or folder.</summary>
        private static string ImageText(string uri)
        {
            var path = uri.StartsWith("isostore:/") ? uri.Substring("isostore:/".Length) : uri;
            long size = -1;
            if (path != uri)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    if (store.FileExists(path))
                        using (var file = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                            size = file.Length;
            }
            else if (!uri.Contains("://") && File.Exists(path = Path.Combine(Application.AppFolder, uri.Replace('\\', '/').TrimStart('/'))))
                size = new FileInfo(path).Length;
            return uri + (size < 0 ? " (no file)" : " (" + size + " bytes)");
        }

        /// <summary>The elements on screen: the page, then what it holds, skipping what is collapsed.</summary>
        private IEnumerable<UIElement> Shown()
        {
            var roots = new List<UIElement>();
            if (Page != null)
                roots.Add(Page);
            var stack = new Stack<UIElement>(roots);
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                yield return element;
                if (element.Visibility == Visibility.Collapsed)
                    continue;
                var item = element as PivotItem;
                var pivot = item == null ? null : item.Parent as Pivot;
                if (pivot != null && pivot.SelectedItem != item)
                {
                    if (item.Header != null)
                        stack.Push((UIElement)System.Windows.Media.VisualTreeHelper.GetChild(item, 0));
                    continue;
                }
                var children = Enumerable.Range(0, System.Windows.Media.VisualTreeHelper.GetChildrenCount(element))
                    .Select(i => System.Windows.Media.VisualTreeHelper.GetChild(element, i)).OfType<UIElement>().Reverse();
                foreach (var child in children)
                    stack.Push(child);
                var menu = ContextMenuService.GetContextMenu(element);
                if (menu != null && menu.IsOpen)
                    stack.Push(menu);
                var popup = element as Popup;
                if (popup != null && popup.IsOpen && popup.Child != null)
                    stack.Push(popup.Child);
            }
        }

        /// <summary>The page as the user sees it: its type, the named elements with their texts, the app bar, the open boxes and tasks.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            if (OnStart)
                return Tiles();
            if (Page == null)
                return "(no page)";
            text.AppendLine("page " + Page.GetType().Name + "  " + Frame.CurrentSource);
            foreach (var element in Shown().Skip(1))
            {
                var fe = element as FrameworkElement;
                var content = TextOf(element);
                var hidden = element.Visibility == Visibility.Collapsed;
                var progress = element as ProgressBar;
                var value = progress != null && progress.Value > 0 ? " [" + progress.Value + " of " + progress.Maximum + "]" : null;
                if (fe == null || String.IsNullOrEmpty(fe.Name) && (String.IsNullOrEmpty(content) && value == null || hidden))
                    continue;
                text.Append("  ").Append(String.IsNullOrEmpty(fe.Name) ? "-" : fe.Name).Append(" (").Append(element.GetType().Name).Append(")");
                if (content != null)
                    text.Append(" \"").Append(content.Replace("\n", "\\n")).Append("\"");
                text.Append(value);
                if (hidden)
                    text.Append(" [hidden]");
                text.AppendLine();
            }
            var bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                var items = bar.Buttons.Cast<IApplicationBarMenuItem>().Select(i => "[" + i.Text + (i.IsEnabled ? "" : " (off)") + "]")
                    .Concat(bar.MenuItems.Cast<IApplicationBarMenuItem>().Select(i => "(" + i.Text + (i.IsEnabled ? "" : " (off)") + ")"));
                text.AppendLine("  app bar: " + String.Join(" ", items));
            }
            foreach (var box in CustomMessageBox.Open)
                text.AppendLine("  message box: " + (box.Title ?? box.Caption) + ": " + box.Message + " [" + box.LeftButtonContent + "] [" + box.RightButtonContent + "]");
            foreach (var task in ShownTasks.All)
                text.AppendLine("  task: " + TaskText(task));
            return text.ToString().TrimEnd();
        }

        /// <summary>A task with the fields the app filled: the SMS composer, or the mail composer a mailto: link opens.</summary>
        private static string TaskText(object task)
        {
            var sms = task as SmsComposeTask;
            var uri = task as Uri;
            if (sms != null)
                return "SmsComposeTask body \"" + sms.Body.Replace("\r", "").Replace("\n", "\\n") + "\"";
            if (uri == null || uri.Scheme != "mailto")
                return task.GetType().Name + (uri == null ? "" : " " + uri);
            var fields = uri.Query.TrimStart('?').Split('&').Select(f => f.Split(new[] { '=' }, 2)).Where(f => f.Length == 2)
                .Select(f => f[0] + " \"" + Uri.UnescapeDataString(f[1]).Replace("\r", "").Replace("\n", "\\n") + "\"");
            return "EmailComposeTask to \"" + Uri.UnescapeDataString(uri.OriginalString.Substring(7).Split('?')[0]) + "\" " + String.Join(" ", fields);
        }

        /// <summary>Back from a compose task the app opened: the user leaves it unsent and is back in the app.</summary>
        public bool CloseTask()
        {
            var task = ShownTasks.All.LastOrDefault(t => t is SmsComposeTask || t is Uri);
            if (task == null)
                return false;
            ShownTasks.All.Remove(task);
            return true;
        }

        /// <summary>Puts a contact in the phone's address book.</summary>
        public void AddContact(string name, string number)
        {
            lock (Microsoft.Phone.UserData.Contacts.OnDevice)
                Microsoft.Phone.UserData.Contacts.OnDevice.Add(new Microsoft.Phone.UserData.Contact
                {
                    DisplayName = name,
                    PhoneNumbers = new[] { new Microsoft.Phone.UserData.ContactPhoneNumber { PhoneNumber = number } }
                });
        }

        private static string TextOf(UIElement element)
        {
            if (element is TextBlock)
                return ((TextBlock)element).Text;
            if (element is TextBox)
                return ((TextBox)element).Text;
            if (element is RichTextBox)
                return ((RichTextBox)element).Xaml.Length == 0 ? "" : RichTextBox.Text(XElement.Parse(((RichTextBox)element).Xaml));
            if (element is PasswordBox)
                return new string('*', ((PasswordBox)element).Password.Length);
            if (element is ContentControl && ((ContentControl)element).Content is string)
                return (string)((ContentControl)element).Content;
            if (element is MenuItem)
                return ((MenuItem)element).Header as string;
            if (element is MediaElement && ((MediaElement)element).Source != null)
            {
                var media = (MediaElement)element;
                return Path.GetFileName(media.Source.OriginalString.Replace('\\', '/')) + " " + media.CurrentState + (media.IsMuted ? " muted" : "");
            }
            if (element is WebBrowser)
            {
                var browser = (WebBrowser)element;
                var fields = Regex.Matches(browser.SaveToString() ?? "", "<input type=\"(?:text|password)\" name=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
                return browser.Source + (fields.Count > 0 ? " form: " + String.Join(" ", fields) : "");
            }
            if (element is PivotItem && ((PivotItem)element).Header is string)
                return (string)((PivotItem)element).Header;
            return null;
        }
    }
}
