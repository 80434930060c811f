/*
 * Holds the state of the share screen after a capture and sends the finished clip onward. Each
 * property raises a change notification so bound controls update. The screen reads its starting
 * thumbnail, and later the upload context, from the VideoDataManager singleton. SubmitVine uploads
 * the thumbnail right away and returns the new post id. SubmitCurrentUploadJob instead copies the
 * form fields into the manager's current job and lets the manager submit it. DismissPage closes
 * the screen by navigating back.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using syterex.Models;
using System.Threading.Tasks;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using Microsoft.Phone.Controls;
using jallevo;
using jallevo.Resources;
using System.Windows;

namespace syterex.View_Models
{
    public class CaptureShareViewModel : ViewModelBase
    {
        #region Properties

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private Uri _localThumbnailUri;
        public Uri LocalThumbnailUri
        {
            get { return _localThumbnailUri; }
            set
            {
                _localThumbnailUri = value;
                RaisePropertyChanged("LocalThumbnailUri");
            }
        }

        /// <summary>
        /// Posting to Vine starts selected. The sharing options start cleared, and Description
        /// starts empty rather than null.
        /// </summary>
        private bool _postToVineFlag = true;
        public bool PostToVine
        {
            get { return _postToVineFlag; }
            set
            {
                _postToVineFlag = value;
                RaisePropertyChanged("PostToVine");
            }
        }

        private bool _shareOnTwitterFlag;
        public bool ShareOnTwitter
        {
            get { return _shareOnTwitterFlag; }
            set
            {
                _shareOnTwitterFlag = value;
                RaisePropertyChanged("ShareOnTwitter");
            }
        }

        private bool _shareOnFacebookFlag;
        public bool ShareOnFacebook
        {
            get { return  _shareOnFacebookFlag; }
            set
            {
                _shareOnFacebookFlag = value;
                RaisePropertyChanged("ShareOnFacebook");
            }
        }

        private string _description = String.Empty;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        private VineChannel _channel;
        public VineChannel Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                RaisePropertyChanged("Channel");
            }
        }

        private bool _submitInProgress;
        public bool SubmitInProgress
        {
            get { return _submitInProgress; }
            set
            {
                _submitInProgress = value;
                RaisePropertyChanged("SubmitInProgress");
            }
        }

        #endregion
        
        #region Constructor
        
        public CaptureShareViewModel()
        {
            // With no current job the thumbnail stays null, so the page opens without a preview
            // instead of failing.
            if (VideoDataManager.Instance.CurrentJob != null)
                this.LocalThumbnailUri = VideoDataManager.Instance.CurrentJob.LocalThumbnailUri;
        }

        #endregion
        
        #region Public Methods

        public async Task<string> SubmitVine()
        {
            // The JPEG comes from the manager's ThumbnailImage, not from LocalThumbnailUri.
            var stream = ImageUtilities.ConvertToJpeg(VideoDataManager.Instance.ThumbnailImage);

            //channelId default is 0
            int channelId = 0;
            // The channel is read from the manager's ShareViewModel, which need not be this
            // instance. With no channel chosen, id 0 is sent.
            if (VideoDataManager.Instance.ShareViewModel.Channel != null)
                channelId = VideoDataManager.Instance.ShareViewModel.Channel.ChannelId;

            // Both flags are raised before the await so bound controls show progress during the
            // upload, and both are cleared after it returns.
            this.SubmitInProgress = true;
            this.IsBusy = true;

            var response = await VineNetworkController.UploadThumbnailAndSubmit(stream, VideoDataManager.Instance.VideoUrl, this.Description, channelId);

            this.IsBusy = false;
            this.SubmitInProgress = false;
            
            // Success must be present and true. A null response or a null Success counts as
            // failure.
            if (response != null &&
                response.Success.HasValue && 
                response.Success.Value)
            {
                // Vine Id 
                return response.Data.PostId;
            }
            else
            {
                // On failure the user sees a network error and the caller gets null in place of a
                // post id.
                MessageBox.Show(AppResources.NetworkError, VineConstants.APP_NAME, MessageBoxButton.OK);
                return null;
            }
        }

        public void SubmitCurrentUploadJob()
        {
            // CurrentJob must be non-null here; unlike the constructor, this method does not check
            // it. The form values must be set on the job before SubmitCurrentJob runs so they go
            // out with it.
            VideoDataManager.Instance.CurrentJob.Description = this.Description;
            VideoDataManager.Instance.CurrentJob.Channel = this.Channel;
            VideoDataManager.Instance.CurrentJob.PostToTwitter = this.ShareOnTwitter;
            VideoDataManager.Instance.CurrentJob.PostToFacebook = this.ShareOnFacebook;

            VideoDataManager.Instance.SubmitCurrentJob();
        }

        /// <summary>
        /// Removing the entry behind this page before going back returns two pages, skipping the
        /// one that led here. With one back entry it goes back one page; with none nothing
        /// happens.
        /// </summary>
        public void DismissPage(PhoneApplicationPage page)
        {
            if (page.NavigationService.CanGoBack)
            {
                if (page.NavigationService.BackStack.Count() > 1)
                    page.NavigationService.RemoveBackEntry();
                page.NavigationService.GoBack();
            }
        }

        #endregion
    }
}
