/*
 * Shows queued error messages one at a time with a prompt, taking the first on arrival and the
 * next on each button press. When the queue is empty, a press goes back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace syterex
{
    public partial class ScrollableErrorTextPage : PhoneApplicationPage
    {
        private const string Prompt = "\r\nLog this message?";

        public ScrollableErrorTextPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Expects at least one queued error when the page is reached.
            Message.Text = App.ErrorList.Dequeue() + Prompt;
        }


        private bool Dismiss()
        {
            // False tells the caller nothing remains, so it navigates back.
            if (App.ErrorList.Count == 0)
            {
                return false;
            }

            Message.Text = App.ErrorList.Dequeue() + Prompt;
            return true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!Dismiss())
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Takes the same path as OK.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (!Dismiss())
            {
                NavigationService.GoBack();
            }
        }

    }
}
