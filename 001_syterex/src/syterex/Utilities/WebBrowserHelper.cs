using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LinqToVisualTree;

namespace syterex.Utilities
{
    /// <summary>
    /// Lets horizontal swipes over a WebBrowser inside a Pivot move to the neighbouring pivot item,
    /// and marks pinch gestures as handled.
    /// </summary>
    public class WebBrowserHelper
    {
        private WebBrowser _browser;
        private Pivot _pivot;
        private DispatcherTimer _timer;
        private bool _manipulationEventsAdded;

        public WebBrowserHelper(WebBrowser browser, Pivot pivot)
        {
            _browser = browser;
            _pivot = pivot;

            // Wait for the WebBrowser to load before wiring up the events.
            browser.Loaded += browser_Loaded;

            // Just in case the WebBrowser has already finished loading.
            _timer = new DispatcherTimer();
            // Polls every 200 ms until registration succeeds, for the case where Loaded has
            // already fired.
            _timer.Interval = TimeSpan.FromMilliseconds(200);
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        private void RegisterManipulationEvents()
        {
            // Both Loaded and the timer call this, so the flag keeps the handlers from being
            // attached twice. Attaching twice would run each swipe twice and skip two items.
            if (_manipulationEventsAdded || !_browser.Descendants<Border>().Any())
            {
                return;
            }

            // Handlers go on the last Border found among the descendants.
            var border = _browser.Descendants<Border>().Last() as Border;
            if (border == null)
            {
                return;
            }

            border.ManipulationDelta += Border_ManipulationDelta;
            border.ManipulationCompleted += Border_ManipulationCompleted;
            _manipulationEventsAdded = true;
            _timer.Tick -= timer_Tick;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            RegisterManipulationEvents();
        }

        private void browser_Loaded(object sender, RoutedEventArgs e)
        {
            RegisterManipulationEvents();
        }

        private void Border_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var border = sender as Border;

            // Prevent page from progressing forward in the browser by marking
            // all zooming and scaling as handled.
            if (e.DeltaManipulation.Scale.X != 0 || e.DeltaManipulation.Scale.Y != 0)
            {
                // Only the scale is marked handled here; the translation is still checked below.
                e.Handled = true;
            }

            // Look up the visual tree - if we reach a pivot item first then we're the ancestor of interest.
            DependencyObject parent = VisualTreeHelper.GetParent(border);
            // The walk stops at the first PivotItem or at the root. Null means the browser is not
            // inside a pivot item, so nothing switches.
            while (parent != null)
            {
                if (parent is PivotItem)
                    break;
                parent = VisualTreeHelper.GetParent(parent);
            }

            // We need the pivot item to determine if we are the currently selected pivot item - and so should swipe to next if appropriate.
            if (parent == null || _pivot.SelectedItem != parent)
                return;

            var X = e.DeltaManipulation.Translation.X;
            var Y = e.DeltaManipulation.Translation.Y;
            Double absX = Math.Abs(X);
            // Example: X = -30, Y = 4 gives 30 > 20 and counts as a swipe, while X = -30, Y = 8
            // gives 30 < 40 and is ignored. Because |X| must exceed 5|Y|, X < Y means leftward and
            // X > Y means rightward.
            Double absY = Math.Abs(Y);

            // Only attempt to handle the movement if the translation is significantly more horizontal than vertical.
            // 5x seems like a good number.
            if (absX > 5 * absY)
            {
                // Check for direction of movement to raise swipe left and swipe right
                if (X < Y)
                {
                    // Stop further manipulation events from bubbling up (e.g. swiping between pivot items inside the current pivot item)
                    e.Handled = true;

                    // Row (Pivot Item movement) from right to left 
                    int next = _pivot.SelectedIndex + 1;
                    // Wraps from the last item to the first.
                    if (next >= _pivot.Items.Count)
                        next = 0;
                    _pivot.SelectedIndex = next;
                }
                else if (X > Y)
                {
                    // Stop further manipulation events from bubbling up (e.g. swiping between pivot items inside the current pivot item)
                    e.Handled = true;

                    // Row (Navigation) from left to right
                    int previous = _pivot.SelectedIndex - 1;
                    // Wraps from the first item to the last.
                    if (previous < 0)
                        previous = _pivot.Items.Count - 1;
                    _pivot.SelectedIndex = previous;
                }
            }
        }

        private void Border_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Prevent occasional swipe like behavior which forces the browser to travel forward or back.
            if (e.FinalVelocities.ExpansionVelocity.X != 0.0 ||
                e.FinalVelocities.ExpansionVelocity.Y != 0.0)
            {
                // Nonzero expansion velocity at release means a pinch was still moving.
                e.Handled = true;
            }
        }
    }
}
