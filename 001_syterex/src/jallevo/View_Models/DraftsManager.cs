/*
 * Keeps up to five recording drafts in the app's local storage, each stored as a set of files
 * whose names carry a two-digit slot number. One shared instance exposes the loaded drafts as a
 * bindable collection, along with banner text and a thumbnail derived from it; all of these are
 * re-announced whenever the collection is replaced. Saving picks a free slot if the capture has
 * none, writes each part of the capture to that slot's files, and then rescans every slot.
 * Restoring reads one slot's files back into a new capture object, and deleting removes each file
 * of a slot and then rescans. The slot number is what ties the capture object, the file names and
 * the DraftsModel entries together.
 */
using Microsoft.Phone.Controls;
using RecorderEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using jallevo.Resources;
using Windows.Phone.Media.Capture;
using Windows.Storage;

namespace jallevo.View_Models
{
    class DraftsManager : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// -1 means "no slot". It is the default selection, and FindAvailableIndex returns it when
        /// all five slots are taken.
        /// </summary>
        public static readonly Int32 NO_DRAFT_SELECTED          = -1;
        const int MAX_NUM_OF_DRAFTS                             = 5;

        static DraftsManager _instance                          = null;

        /// <summary>
        /// Each pattern formats the slot index with two digits, so slot 3 gives
        /// "Drafts\\draft_audio03.pcm". All of these files live under the Drafts folder that the
        /// constructor creates.
        /// </summary>
        const string RAW_VIDEO_FILE_NAME                        = "Drafts\\draft_raw_video{0:00}.jpeg";
        const string VIDEO_FILE_NAME                            = "Drafts\\draft_video{0:00}.bin";
        const string AUDIO_FILE_NAME                            = "Drafts\\draft_audio{0:00}.pcm";
        const string LAST_IMAGE_FILE_NAME                       = "Drafts\\draft_image{0:00}.jpeg";
        const string THUMBNAIL_IMAGE_FILE_NAME                  = "Drafts\\draft_thumbnail{0:00}.jpeg";

        private ObservableCollection<DraftsModel> _drafts       = new ObservableCollection<DraftsModel>();
        private Int32 _selectedDraft                            = NO_DRAFT_SELECTED;

        public enum SaveDraftResult
        {
            Success,
            Failed,
            TooMany
        }

        /// <summary>
        /// Created on first access and returned unchanged on every later access.
        /// </summary>
        public static DraftsManager Instance
        {
            get
            {
                if (_instance == null)
                {  
                    _instance = new DraftsManager();
                }
                return _instance;
            }
        }

        public ObservableCollection<DraftsModel> Drafts 
        {
            get
            {
                return _drafts;
            }

            // Replacing the collection also raises change notifications for the read-only
            // properties below, because their values are computed from _drafts and nothing else
            // announces them.
            set
            {
                _drafts = value;  
                base.RaisePropertyChanged("Drafts");

                // raise property changed for read-only properties
                base.RaisePropertyChanged("DraftsAvailable");
                base.RaisePropertyChanged("DraftsAvailableText");
                base.RaisePropertyChanged("FirstDraftThumbnail");
            }
        }

        public bool DraftsAvailable
        {
            get
            {
                return _drafts != null && _drafts.Count > 0;
            }
        }

        public string DraftsAvailableText
        {
            get
            {
                // Chooses among three resource strings. For three drafts, the multiple-drafts text
                // is formatted with the count 3.
                if (_drafts.Count == 0)
                {
                    return AppResources.NoDraftsBannerText;
                }
                else
                {
                    if (_drafts.Count == 1)
                    {
                        return AppResources.OneDraftBannerText;
                    }
                    else
                    {
                        return string.Format(AppResources.MultipleDraftsBannerText, _drafts.Count);
                    }
                }
            }
        }

        /// <summary>
        /// UpdateDrafts adds drafts in slot order, so this is the thumbnail of the lowest-numbered
        /// slot that loaded successfully.
        /// </summary>
        public WriteableBitmap FirstDraftThumbnail
        {
            get
            {
                if (_drafts != null && _drafts.Count > 0)
                {
                    return _drafts[0].Thumbnail;
                }
                else
                {
                    return null;
                }
            }
        }

        public Int32 SelectedDraft
        {
            set
            {
                _selectedDraft = value;
            }
            get
            {
                return _selectedDraft;
            }
        }

        /// <summary>
        /// Makes sure the Drafts folder exists before any file is created in it, since every file
        /// path below starts with that folder.
        /// </summary>
        public DraftsManager()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.DirectoryExists("Drafts"))
                {
                    storage.CreateDirectory("Drafts");
                }
            }
        }

        /// <summary>
        /// Maps a file kind and slot to its relative path. Any type not matched by a case gives
        /// null.
        /// </summary>
        public string GetFilename(DraftFileType type, int index)
        {
            switch (type)
            {
                case DraftFileType.AudioData:
                    return string.Format(AUDIO_FILE_NAME, index);

                case DraftFileType.VideoData:
                    return string.Format(VIDEO_FILE_NAME, index);

                case DraftFileType.RawVideoFrames:
                    return string.Format(RAW_VIDEO_FILE_NAME, index);

                case DraftFileType.LastImage:
                    return string.Format(LAST_IMAGE_FILE_NAME, index);

                case DraftFileType.ThumbnailImage:
                    return string.Format(THUMBNAIL_IMAGE_FILE_NAME, index);
            }
            return null;
        }

        /// <summary>
        /// Probes each of the five slots by asking a DraftsModel to load it, keeps only the ones
        /// that load, and swaps the new collection in through the Drafts setter so bindings
        /// refresh. Because the method is async void, callers cannot await it, and they carry on
        /// before the rescan finishes.
        /// </summary>
        public async void UpdateDrafts()
        {
            var updatedDrafts = new ObservableCollection<DraftsModel>();
            for (int i = 0; i < MAX_NUM_OF_DRAFTS; i++)
            {
                DraftsModel draft = new DraftsModel(i);
                if (await draft.Load())
                {
                    updatedDrafts.Add(draft);
                }
            }
            this.Drafts = updatedDrafts;
        }

        /// <summary>
        /// Marks every slot used by a current draft, then returns the lowest unmarked slot. For
        /// example, drafts in slots 0, 1 and 3 give 2. The result is only correct if Drafts
        /// reflects the files on disk, which UpdateDrafts keeps up to date.
        /// </summary>
        private int FindAvailableIndex()
        {
            bool[] indexIsAlreadyUsed = new bool[MAX_NUM_OF_DRAFTS];

            foreach (var draft in Drafts)
            {
                indexIsAlreadyUsed[draft.Index] = true;
            }

            for (int i = 0; i < MAX_NUM_OF_DRAFTS; i++)
            {
                if (indexIsAlreadyUsed[i] == false)
                {
                    return i;
                }
            }

            return DraftsManager.NO_DRAFT_SELECTED;
        }

        public async Task<SaveDraftResult> SaveDraft(VineCaptureData captureData, bool useDiskForVideo)
        {
            if (captureData != null)
            {
                // A capture restored from a draft keeps its slot, so saving it again overwrites
                // that slot instead of taking a new one.
                if (captureData.DraftIndex == NO_DRAFT_SELECTED)
                {
                    captureData.DraftIndex = FindAvailableIndex();
                }

                if (captureData.DraftIndex != NO_DRAFT_SELECTED)
                {
                    // Stays Failed if any write throws. Files already written for this slot before
                    // the exception are left in place.
                    SaveDraftResult result = SaveDraftResult.Failed;

                    try
                    {
                        // The raw frame file exists only when video is kept on disk; RestoreDraft
                        // expects it under the same flag.
                        if (useDiskForVideo)
                        {
                            await SaveRawVideo(captureData);
                        }

                        await SaveVideoStream(captureData);
                        await SaveAudioStream(captureData);
                        await SaveLastCapturedBitmap(captureData);
                        await SaveThumbnailImage(captureData);

                        result = SaveDraftResult.Success;
                    }
                    catch (Exception)
                    {
                    }

                    // The rescan runs whether or not the writes succeeded, so Drafts reflects
                    // whatever files now exist.
                    UpdateDrafts();

                    return result;
                }
                else
                {
                    return SaveDraftResult.TooMany;
                }
            }
            else
            {
                return SaveDraftResult.Failed;
            }
        }

        /// <summary>
        /// Copies the capture page's shared frames file into this slot's raw-video file, replacing
        /// any earlier copy.
        /// </summary>
        private async Task SaveRawVideo(VineCaptureData captureData)
        {
            StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(GetFilename(DraftFileType.RawVideoFrames, captureData.DraftIndex), CreationCollisionOption.ReplaceExisting);
            
            using (Stream stream = await file.OpenStreamForWriteAsync())
            using (Stream framesStream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(syterex.View_Models.CaptureViewModel.VIDEO_FRAMES_FILENAME))
            {
                await framesStream.CopyToAsync(stream);
            }
        }

        private async Task SaveThumbnailImage(VineCaptureData captureData)
        {
            // Skipped when there is no thumbnail bitmap, in which case this slot gets no thumbnail
            // file. When it does run, the JPEG is written at full size with quality 100.
            if ((captureData.ThumbnailImage != null) && (captureData.ThumbnailImage._bitmap != null))
            {
                WriteableBitmap bitmap = captureData.ThumbnailImage._bitmap;
                StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(GetFilename(DraftFileType.ThumbnailImage, captureData.DraftIndex), CreationCollisionOption.ReplaceExisting);
                using (Stream stream = await file.OpenStreamForWriteAsync())
                {
                    bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                }
            }
        }

        private async Task SaveLastCapturedBitmap(VineCaptureData captureData)
        {
            // Skipped when there is no last-captured bitmap, in which case the slot's last-image
            // file is not written.
            if ((captureData.LastCapturedBitmap != null) && (captureData.LastCapturedBitmap._bitmap != null))
            {
                WriteableBitmap bitmap = captureData.LastCapturedBitmap._bitmap;
                StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(GetFilename(DraftFileType.LastImage, captureData.DraftIndex), CreationCollisionOption.ReplaceExisting);
                using (Stream stream = await file.OpenStreamForWriteAsync())
                {
                    // Rotate the image.
                    if (captureData.LastCapturedBitmap._cameraSensorLocation == CameraSensorLocation.Back)
                    {
                        bitmap = bitmap.Rotate(90);
                    }
                    else
                    {
                        bitmap = bitmap.Rotate(270);
                    }

                    bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                }
            }
        }

        private async Task SaveAudioStream(VineCaptureData captureData)
        {
            if (captureData.AudioStream != null)
            {
                StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(GetFilename(DraftFileType.AudioData, captureData.DraftIndex), CreationCollisionOption.ReplaceExisting);
                using (Stream stream = await file.OpenStreamForWriteAsync())
                {
	                // The stream is copied from its start, and the old position is then put back
	                // so that recording into the same stream continues where it left off.
	                var oldPosition = captureData.AudioStream.Position;
                    captureData.AudioStream.Position = 0;
                    await captureData.AudioStream.CopyToAsync(stream);
	                captureData.AudioStream.Position = oldPosition;
                }
            }
        }

        private async Task SaveVideoStream(VineCaptureData captureData)
        {
            if (captureData.Frames != null)
            {
                // The frame list is written as data-contract XML. LoadVideoData reads it back
                // using the same List<VideoFrame> type.
                var serializer = new DataContractSerializer(typeof(List<VideoFrame>));
                StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(GetFilename(DraftFileType.VideoData, captureData.DraftIndex), CreationCollisionOption.ReplaceExisting);
                using (Stream stream = await file.OpenStreamForWriteAsync())
                {
                    serializer.WriteObject(stream, captureData.Frames);
                }
            }
        }

        /// <summary>
        /// The parts are loaded in a fixed order. Video data comes first because both image loaders
        /// read the camera location from Frames. Any missing file or read error discards everything
        /// loaded so far and returns a fresh VineCaptureData whose DraftIndex is not set to
        /// selectedDraft.
        /// </summary>
        public async Task<VineCaptureData> RestoreDraft(bool useDiskForVideo, int selectedDraft)
        {
            VineCaptureData captureData;
            try
            {
                captureData = new VineCaptureData();
                captureData.DraftIndex = selectedDraft;

                // Must match the flag used when the draft was saved, or the raw-video file will be
                // missing and the restore falls into the catch.
                if (useDiskForVideo)
                {
                    await LoadRawVideo(captureData);
                }

                await LoadVideoData(captureData);
                await LoadAudioData(captureData);
                await LoadLastCapturedImage(captureData);
                await LoadThumbnailImage(captureData);
            }
            catch (Exception)
            {
                return new VineCaptureData();
            }
            
            return captureData;
        }

        private async Task LoadRawVideo(VineCaptureData captureData)
        {
            // This is the reverse of SaveRawVideo: the slot's copy overwrites the shared frames
            // file that the capture page reads.
            using (Stream stream = await ApplicationData.Current.LocalFolder.OpenStreamForWriteAsync(syterex.View_Models.CaptureViewModel.VIDEO_FRAMES_FILENAME, CreationCollisionOption.ReplaceExisting))
            using (Stream fileStream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(GetFilename(DraftFileType.RawVideoFrames, captureData.DraftIndex)))
            {
                await fileStream.CopyToAsync(stream);
            }
        }

        private async Task LoadThumbnailImage(VineCaptureData captureData)
        {
            // The camera location is copied from the first frame when frames exist; otherwise it
            // stays at the VideoFrame default.
            VideoFrame frame = new VideoFrame();
            WriteableBitmap thumbnailBitmap = new WriteableBitmap(640, 480);
            using (Stream stream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(GetFilename(DraftFileType.ThumbnailImage, captureData.DraftIndex)))
            {
                thumbnailBitmap.LoadJpeg(stream);
            }
            frame._bitmap = thumbnailBitmap;
            if (captureData.HasFrames)
            {
                frame._cameraSensorLocation = captureData.Frames[0]._cameraSensorLocation;
            }
            captureData.ThumbnailImage = frame;
        }

        private async Task LoadLastCapturedImage(VineCaptureData captureData)
        {
            // Defaults to the back camera when there are no frames. Otherwise the location is
            // taken from the last frame, which matches the image saved as the last capture.
            CameraSensorLocation cameraLocation = CameraSensorLocation.Back;
            if (captureData.HasFrames)
            {
                cameraLocation = captureData.Frames[captureData.Frames.Count - 1]._cameraSensorLocation;
            }

            int rotationAngleNeeded = 270;
            if (cameraLocation == CameraSensorLocation.Front)
            {
                rotationAngleNeeded = 90;
            }

            VideoFrame frame = new VideoFrame();
            WriteableBitmap lastCapturedBitmap = new WriteableBitmap(480, 640);
            using (Stream stream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(GetFilename(DraftFileType.LastImage, captureData.DraftIndex)))
            {
                lastCapturedBitmap.LoadJpeg(stream);
            }
            frame._bitmap = lastCapturedBitmap.Rotate(rotationAngleNeeded);
            frame._cameraSensorLocation = cameraLocation;
            captureData.LastCapturedBitmap = frame;
        }

        private async Task LoadAudioData(VineCaptureData captureData)
        {
            // The whole audio file is read into memory, so the capture owns a stream that stays
            // independent of the storage file.
            MemoryStream ms = new MemoryStream();
            using (Stream stream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(GetFilename(DraftFileType.AudioData, captureData.DraftIndex)))
            {
                await stream.CopyToAsync(ms);
            }
            captureData.AudioStream = ms;
	        // Placing the position at the end means further recording appends after the restored
	        // audio. This matches SaveAudioStream, which copies from the start regardless of
	        // position.
	        captureData.AudioStream.Position = ms.Length;
        }

        private async Task LoadVideoData(VineCaptureData captureData)
        {
            // Uses the same serializer type as SaveVideoStream. If the content is not a
            // List<VideoFrame>, the 'as' cast leaves Frames null.
            var serializer = new DataContractSerializer(typeof(List<VideoFrame>));
            using (Stream stream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(GetFilename(DraftFileType.VideoData, captureData.DraftIndex)))
            {
                captureData.Frames = serializer.ReadObject(stream) as List<VideoFrame>;
            }
        }

        /// <summary>
        /// Every error, including a file that does not exist, is swallowed. This lets DeleteDraft
        /// attempt all five deletions even when some parts were never written.
        /// </summary>
        private async Task SafeFileDelete(string filename)
        {
            try
            {
                var local = Windows.Storage.ApplicationData.Current.LocalFolder;
                Windows.Storage.StorageFile file = await local.GetFileAsync(filename);
                if (file != null)
                {
                    await file.DeleteAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes every file kind for the slot, then rescans so the slot disappears from Drafts
        /// and becomes free for FindAvailableIndex.
        /// </summary>
        public async Task DeleteDraft(int index)
        {
            await SafeFileDelete(GetFilename(DraftFileType.VideoData, index));
            await SafeFileDelete(GetFilename(DraftFileType.AudioData, index));
            await SafeFileDelete(GetFilename(DraftFileType.ThumbnailImage, index));
            await SafeFileDelete(GetFilename(DraftFileType.LastImage, index));
            await SafeFileDelete(GetFilename(DraftFileType.RawVideoFrames, index));

            UpdateDrafts();
        }
    }
}
