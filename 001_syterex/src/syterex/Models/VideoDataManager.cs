/*
 * Tracks video upload jobs through one shared instance. PrepareNewUploadJob creates a job with
 * generated video and thumbnail filenames and makes it current. StartUploadJob writes the
 * thumbnail JPEG to isolated storage and then starts that job's upload, and SubmitCurrentJob moves
 * the job into the pending list. JobCompleted removes finished jobs, and each change this class
 * makes to the pending list is followed by CheckForFailedUpload, which recomputes UploadHasFailed
 * for binding. SaveJobQueue and RestoreJobQueue keep the pending list in application settings.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Threading;
using GalaSoft.MvvmLight;
using Microsoft.Phone.BackgroundTransfer;
using syterex.Utilities;
using syterex.View_Models;
using jallevo.View_Models;
using System.Collections.ObjectModel;
using jallevo;

namespace syterex.Models
{
    public class VideoDataManager : ViewModelBase
    {
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set by CancelUpload just before the token is cancelled; volatile, so a write on one
        /// thread is visible to reads on other threads.
        /// </summary>
        private volatile bool _cancelledUpload;

        private ObservableCollection<VideoUploadJob> _pendingJobs =
            new ObservableCollection<VideoUploadJob>();

        public ObservableCollection<VideoUploadJob> PendingJobs
        {
            get { return _pendingJobs; }
            set
            {
                _pendingJobs = value;
                // Recomputes the failure flag from the new collection before notifying, so
                // listeners of PendingJobs see a matching UploadHasFailed.
                CheckForFailedUpload();
                RaisePropertyChanged("PendingJobs");
            }
        }

        private bool _uploadHasFailed;

        public bool UploadHasFailed
        {
            get { return _uploadHasFailed; }
            set
            {
                // Notifies only on an actual change, so repeated CheckForFailedUpload calls with
                // the same result raise nothing.
                if (_uploadHasFailed != value)
                {
                    _uploadHasFailed = value;
                    RaisePropertyChanged("UploadHasFailed");
                }
            }
        }

        /// <summary>
        /// Returns the first pending job's thumbnail whether or not that job failed, and null for a
        /// null or empty list; no change notification is raised for it.
        /// </summary>
        public Uri FirstFailedThumbnail
        {
            get
            {
                if ((_pendingJobs != null) && (_pendingJobs.Count > 0))
                    return _pendingJobs[0].LocalThumbnailUri;
                else
                    return null;
            }
        }

        private VideoFrame _thumbnailImage;

        public VideoFrame ThumbnailImage
        {
            get { return _thumbnailImage; }
            set
            {
                _thumbnailImage = value;
                RaisePropertyChanged("ThumbnailImage");
            }
        }

        #region MISCELLANEOUS

        private int startTimestamp;
        private bool _videoIsUploading;

        public bool VideoIsUploading
        {
            get { return _videoIsUploading; }
            set
            {
                _videoIsUploading = value;
                if (_videoIsUploading)
                {
                    // Each time uploading is set to true, the start time is recorded as
                    // milliseconds since system start.
                    startTimestamp = Environment.TickCount;
                }
                RaisePropertyChanged("VideoIsUploading");
            }
        }

        #endregion

        private CaptureShareViewModel _shareViewModel;

        /// <summary>
        /// for the currently recording video. Used to gather meta data from the post information.
        /// </summary>
        public CaptureShareViewModel ShareViewModel
        {
            get
            {
                // Created on first read, so a null assigned through the setter is replaced by a
                // new instance on the next read.
                if (_shareViewModel == null)
                {
                    _shareViewModel = new CaptureShareViewModel();
                }
                return _shareViewModel;
            }
            set { _shareViewModel = value; }
        }

        public string VideoUrl { get; private set; }



        private static VideoDataManager _instance = null;

        public static VideoDataManager Instance
        {
            get
            {
                // Created on first access; the constructor is public, so separately constructed
                // instances do not share this one's state.
                if (_instance == null)
                {
                    _instance = new VideoDataManager();
                }
                return _instance;
            }
        }

        public VideoDataManager()
        {
        }

        public void CancelUpload()
        {
            // Does nothing when no token source exists; the flag is set before Cancel so code
            // reacting to cancellation already sees it true.
            if (_cts != null)
            {
                _cancelledUpload = true;
                _cts.Cancel();
            }
        }

        public void CancelCurrentJob()
        {
            if (CurrentJob != null)
            {
                CurrentJob.Cancel();
            }
        }

        // Handler for the TransferStatusChanged event for the upload request
        void request_TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            // Only the Completed status ends the uploading state; every other status leaves it
            // unchanged.
            if (e.Request.TransferStatus == TransferStatus.Completed)
            {
                VideoIsUploading = false;
            }
        }

        private string GenerateUniqueFilename()
        {
            return VineConstants.VINE_CAPTURE_FILENAME_BASE + Guid.NewGuid();
        }

        private VideoUploadJob _currentJob;

        public VideoUploadJob CurrentJob
        {
            get { return _currentJob; }
            set { _currentJob = value; }
        }

        public VideoUploadJob PrepareNewUploadJob()
        {
            var newJob = new VideoUploadJob();
            // Each call makes its own GUID, so the video and thumbnail names of one job differ.
            newJob.VideoFilename = GenerateUniqueFilename() + ".mp4";
            newJob.ThumbnailFilename = GenerateUniqueFilename() + ".jpg";
            CurrentJob = newJob;
            return newJob;
        }

        /// <summary>
        /// save the thumbnail and start background upload
        /// </summary>
        public async void StartUploadJob()
        {
            // The thumbnail file is fully written and closed before StartUpload runs. Needs
            // CurrentJob and ThumbnailImage set. Errors here are not returned to the caller
            // because the method is async void. The job is kept, since CurrentJob may be submitted
            // or replaced during the copy.
            VideoUploadJob job = _currentJob;
            // The thumbnail is read from the shared instance, not necessarily from this object.
            using (Stream thumbStream = ImageUtilities.ConvertToJpeg(VideoDataManager.Instance.ThumbnailImage))
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream thumbFileStream =
                        isolatedStorage.CreateFile(job.ThumbnailFilename))
                    {
                        await thumbStream.CopyToAsync(thumbFileStream);
                    }
                }
            }
            job.StartUpload();
        }

        public void SubmitCurrentJob()
        {
            // Requires a current job; after submission CurrentJob is cleared, so the next job must
            // be prepared first.
            _pendingJobs.Add(_currentJob);
            _currentJob.PerformSubmit = true;
            CurrentJob = null;
            // A submitted job may already be failed, so the flag is recomputed.
            CheckForFailedUpload();
        }

        public void JobCompleted(VideoUploadJob job)
        {
            // Removing a job that is not in the list leaves it unchanged; the flag is still
            // recomputed.
            _pendingJobs.Remove(job);
            CheckForFailedUpload();
        }

        public void CheckForFailedUpload()
        {
            var uploadFailed = false;
            foreach (var job in _pendingJobs)
                uploadFailed |= job.Failed;
            UploadHasFailed = uploadFailed;
        }

        public void SaveJobQueue()
        {
            // Stores the live collection reference; it reaches disk when the settings store is
            // saved.
            IsolatedStorageSettings.ApplicationSettings["PendingJobs"] = _pendingJobs;
        }

        public void RestoreJobQueue()
        {
            object storedJobs;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("PendingJobs", out storedJobs))
            {
                // A stored value of any other type is ignored and the current queue is kept.
                var jobs = storedJobs as ObservableCollection<VideoUploadJob>;
                if (jobs != null)
                {
                    foreach (var job in jobs)
                    {
                        // Each restored job is marked failed before it replaces the queue, so any
                        // non-empty restored queue sets UploadHasFailed to true through the
                        // PendingJobs setter.
                        job.Failed = true;
                    }

                    PendingJobs = jobs;
                }
            }
        }
    }
}
