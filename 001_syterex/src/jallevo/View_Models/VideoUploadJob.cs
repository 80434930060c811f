/*
 * Drives one upload as a chain of asynchronous steps: the video file is uploaded, then the
 * thumbnail, then the post is submitted with the description, channel and sharing flags. Each step
 * sets State when it starts and again on success, then calls ExecuteNextState, which reads State,
 * the filenames and PerformSubmit to choose the next step. Setting State raises change
 * notifications. On Cancelled or VineSubmitted it also reports the job to VideoDataManager and
 * deletes the local files. A failed step sets Failed instead of advancing State, which halts the
 * chain until Retry restarts it from Idle.
 */
using GalaSoft.MvvmLight;
using System;
using System.Threading;
using syterex.Models;
using valritec.Models;
using valritec.Utilities;
using System.IO.IsolatedStorage;
using Windows.Storage;

namespace jallevo.View_Models
{
    public class VideoUploadJob : ViewModelBase
    {
        /// <summary>
        /// Set only while the video or thumbnail upload is being awaited and null otherwise, so a
        /// Cancel between steps or during submission has no request to abort.
        /// </summary>
        CancellationTokenSource _cts;
        private VideoUploadState _state;
        public VideoUploadState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
                RaisePropertyChanged("StateDescription");

                // Things to do after state change
                if (_state == VideoUploadState.VineSubmitted)
                {
                    VineNetworkController.ResetCachedGraph();
                }

                // Cancelled and VineSubmitted end the job: it is passed to
                // VideoDataManager.JobCompleted and both local files are deleted, and this repeats
                // on every assignment of either state.
                if (_state == VideoUploadState.Cancelled || _state == VideoUploadState.VineSubmitted)
                {
                    VideoDataManager.Instance.JobCompleted(this);

                    RemoveFile();
                }
            }
        }

        public string StateDescription
        {
            get
            {
                // A failure overrides the state text, so a job left at UploadingThumbnail after an
                // error shows the failed text, not the in-progress one.
                if (this.Failed)
                    return jallevo.Resources.AppResources.UploadFailed;

                switch (State)
                {
                    case VideoUploadState.Idle:
                        return jallevo.Resources.AppResources.UploadIdle;
                    case VideoUploadState.UploadingVideo:
                    case VideoUploadState.VideoUploaded:
                    case VideoUploadState.UploadingThumbnail:
                    case VideoUploadState.ThumbnailUploaded:
                    case VideoUploadState.SubmittingVine:
                        return jallevo.Resources.AppResources.UploadInProgress;
                    case VideoUploadState.VineSubmitted:
                        return jallevo.Resources.AppResources.UploadSuccess;
                    case VideoUploadState.Cancelled:
                        return jallevo.Resources.AppResources.UploadCancelled;
                    default:
                        return "";
                }
            }
        }

        private bool _failed;
        public bool Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                // Assigning the current value is ignored, so notifications and the
                // CheckForFailedUpload call happen once per actual change.
                if (_failed != value)
                {
                    _failed = value;
                    RaisePropertyChanged("Failed");
                    RaisePropertyChanged("NotFailed");
                    RaisePropertyChanged("StateDescription");

                    VideoDataManager.Instance.CheckForFailedUpload();
                }
            }
        }
        public bool NotFailed
        {
            get
            {
                return !_failed;
            }
        }

        public string VideoFilename { get; set; }
        public string ThumbnailFilename { get; set; }

        public Uri LocalThumbnailUri
        {
            get
            {
                // Joins the app's local folder path and ThumbnailFilename with a slash, so a name
                // of thumb.jpg yields the local folder path followed by /thumb.jpg.
                return new Uri(
                    ApplicationData.Current.LocalFolder.Path + "/" + ThumbnailFilename,
                    UriKind.RelativeOrAbsolute);
            }
        }
        public string Description { get; set; }
        public VineChannel Channel { get; set; }

        private bool _performSubmit;
        public bool PerformSubmit
        {
            get
            {
                return _performSubmit;
            }
            set
            {
                _performSubmit = value;
                // Submission can be requested before or after the thumbnail finishes: if it is
                // already uploaded, submission starts here; otherwise ExecuteNextState picks up
                // the flag when UploadThumbnail completes.
                if (_performSubmit && State == VideoUploadState.ThumbnailUploaded)
                {
                    ExecuteNextState();
                }
            }
        }

        string VideoUrl { get; set; }
        string ThumbnailUrl { get; set; }

        public bool PostToTwitter { get; set; }
        public bool PostToFacebook { get; set; }

        public VideoUploadJob()
        {
            State = VideoUploadState.Idle;
        }

        ~VideoUploadJob()
        {
            // Only idle, cancelled or submitted jobs delete their files here; a job left
            // mid-upload or failed keeps them.
            if (State == VideoUploadState.Cancelled ||
                State == VideoUploadState.VineSubmitted ||
                State == VideoUploadState.Idle)
            {
                RemoveFile();
            }
        }

        public void StartUpload()
        {
            ExecuteNextState();
        }

        public void Retry()
        {
            // Failed is cleared before State returns to Idle so StateDescription stops reporting
            // failure; the chain then restarts from the video upload even if later steps had
            // succeeded.
            Failed = false;
            State = VideoUploadState.Idle;
            ExecuteNextState();
        }

        public void Cancel()
        {
            // Cancel any working upload job
            if (_cts != null)
                _cts.Cancel();

            // Files are removed and the job completed at once; the step still awaiting sees
            // Cancelled when its call returns and does not advance.
            State = VideoUploadState.Cancelled;
        }

        private void RemoveFile()
        {
            // Each file is deleted in its own try, so an error on the thumbnail still lets the
            // video be removed; a filename is cleared only if its block runs without throwing.
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Delete local thumbnail
                try
                {
                    if (ThumbnailFilename != null)
                    {
                        if (isf.FileExists(ThumbnailFilename))
                        {
                            isf.DeleteFile(ThumbnailFilename);
                        }
                    }
                    ThumbnailFilename = null;
                }
                catch { }

                // Delete local video
                try
                {
                    if (VideoFilename != null)
                    {
                        if (isf.FileExists(VideoFilename))
                        {
                            isf.DeleteFile(VideoFilename);
                        }
                    }
                    VideoFilename = null;
                }
                catch { }
            }
        }






        private void ExecuteNextState()
        {
            // Each branch starts one step and returns. A missing filename or unset PerformSubmit
            // leaves the job parked; for example, at VideoUploaded with no thumbnail name, nothing
            // further runs.
            if (State == VideoUploadState.Idle && !String.IsNullOrEmpty(VideoFilename))
            {
                UploadVideo();
                return;
            }
            if (State == VideoUploadState.VideoUploaded && !String.IsNullOrEmpty(ThumbnailFilename))
            {
                UploadThumbnail();
                return;
            }
            if (State == VideoUploadState.ThumbnailUploaded && PerformSubmit)
            {
                SubmitVine();
                return;
            }
        }



        private async void UploadVideo()
        {
            State = VideoUploadState.UploadingVideo;

            _cts = new CancellationTokenSource();
            VideoUrl = await VineNetworkController.UploadVideo(VideoFilename, _cts.Token);
            // Dropped once the call returns, so a later Cancel cannot reach a finished request.
            _cts = null;

            // A null URL and a cancel that arrived during the await both take the else branch and
            // set Failed; State is then not VideoUploaded, so the ExecuteNextState below matches
            // no branch.
            if (VideoUrl != null && State != VideoUploadState.Cancelled)
            {
                State = VideoUploadState.VideoUploaded;
            }
            else
            {
                Failed = true;
            }

            ExecuteNextState();
        }

        private async void UploadThumbnail()
        {
            State = VideoUploadState.UploadingThumbnail;

            _cts = new CancellationTokenSource();
            ThumbnailUrl = await VineNetworkController.UploadThumbnail(ThumbnailFilename, _cts.Token);
            _cts = null;

            // As with the video, only a non-null URL without a cancel reaches ThumbnailUploaded,
            // which lets ExecuteNextState submit if PerformSubmit is already set.
            if (ThumbnailUrl != null && State != VideoUploadState.Cancelled)
            {
                State = VideoUploadState.ThumbnailUploaded;
            }
            else
            {
                Failed = true;
            }

            ExecuteNextState();
        }

        private async void SubmitVine()
        {
            State = VideoUploadState.SubmittingVine;

            // 0 is sent when no channel was chosen.
            int channelId = 0;
            if (Channel != null)
                channelId = Channel.ChannelId;

            // No cancellation token is passed, so Cancel during this await only changes State.
            var response = await VineNetworkController.SubmitVine(VideoUrl, ThumbnailUrl, Description,
                channelId, PostToTwitter, PostToFacebook);

            if (response != null && State != VideoUploadState.Cancelled)
            {
                // Success is nullable; null counts as failure just like false. This is the last
                // step, so no ExecuteNextState follows.
                if (response.Success != null && response.Success.Value)
                {
                    State = VideoUploadState.VineSubmitted;
                }
                else
                {
                    Failed = true;
                }
            }
            else
            {
                Failed = true;
            }
        }
    }
}
