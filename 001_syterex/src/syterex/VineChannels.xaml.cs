/*
 * Page that fetches the channel list when shown and either binds it to the list or shows a failure
 * indicator. On a tap it stores the chosen channel on the shared view model and returns to the
 * previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using syterex.View_Models;
using syterex.Models;
using jallevo;


using System.Threading.Tasks;
using Telerik.Windows.Controls;
using valritec.Models;
using valritec.Utilities;

namespace syterex
{
    public partial class VineChannels : PhoneApplicationPage
    {
        public VineChannels()
        {
            InitializeComponent();
        }

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            await LoadData();

            // The retry action is wired only after the first load finishes and reruns the same
            // LoadData.
            NetworkFailureIndicator.RefreshAction = async () =>
                {
                    await LoadData();
                };
        }

        private async Task LoadData()
        {
            VineBaseServerResponse<VineChannelData> response = await VineNetworkController.GetChannelList(false);

            // Only an explicit Success of true counts; a null response, a null Success or false
            // shows the failure indicator.
            if (response != null && response.Success != null && response.Success.Value == true)
            {
                // A null Records list is replaced with an empty collection so the list binds to an
                // empty set; a null Data leaves the DataContext null.
                if (response.Data != null && response.Data.Records == null)
                {
                    response.Data.Records = new System.Collections.ObjectModel.ObservableCollection<VineChannel>();
                }
                this.ListOfChannels.DataContext = response.Data;

                this.NetworkFailureIndicator.Visibility = Visibility.Collapsed;
                this.ListOfChannels.Visibility = Visibility.Visible;
            }
            else
            {
                this.NetworkFailureIndicator.Visibility = Visibility.Visible;
                this.ListOfChannels.Visibility = Visibility.Collapsed;
            }
        }

        private void ListOfChannels_ItemRealized(object sender, ItemRealizationEventArgs e)
        {
        }

        private void Tap_Channel(object sender, GestureEventArgs e)
        {
            // Takes the channel from the tapped element's data context; anything that is not a
            // VineChannel stores null.
            VineChannel channel = (sender as FrameworkElement).DataContext as VineChannel;
            VideoDataManager.Instance.ShareViewModel.Channel = channel;

            NavigationService.GoBack();
        }
    }
}
