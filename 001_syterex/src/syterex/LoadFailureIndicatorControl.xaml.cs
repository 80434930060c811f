using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace syterex
{
    public partial class LoadFailureIndicatorControl : UserControl
    {
        public Action RefreshAction { get; set; }

        public LoadFailureIndicatorControl()
        {
            InitializeComponent();
        }

        async void NetworkRetry_Tap(object sender, GestureEventArgs e)
        {
          // With no RefreshAction set, a tap does nothing; otherwise the action is queued to run on
          // the UI thread.
          if (RefreshAction != null)
            this.Dispatcher.BeginInvoke(() => RefreshAction());
        }

        public void ShowButton(bool show)
        {
            // Collapsed also frees the button's layout space.
            buttonTryAgain.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public void SetErrorText(String text)
        {
            textErrorMessage.Text = text;
        }
    }
}
