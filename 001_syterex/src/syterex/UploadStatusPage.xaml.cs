using System.Windows;
using Microsoft.Phone.Controls;
using syterex.Models;
using jallevo.View_Models;

namespace syterex
{
    /// <summary>
    /// Lists the upload jobs waiting in VideoDataManager; a failed job can be retried, and any
    /// job can be cancelled, which removes it and its files.
    /// </summary>
    public partial class UploadStatusPage : PhoneApplicationPage
    {
        public UploadStatusPage()
        {
            InitializeComponent();
            DataContext = VideoDataManager.Instance;
        }

        private void Click_Retry(object sender, RoutedEventArgs e)
        {
            var job = (sender as FrameworkElement).DataContext as VideoUploadJob;
            job.Retry();
        }

        private void Click_Cancel(object sender, RoutedEventArgs e)
        {
            var job = (sender as FrameworkElement).DataContext as VideoUploadJob;
            job.Cancel();
        }
    }
}
