/*
 * Builds a thumbnail view of one saved draft, identified by its index. Load first confirms that
 * all four draft files exist in isolated storage. It then reads the audio file's modified date and
 * size, and the last captured image, from the app's local folder. Load returns false when any file
 * is missing or any step throws, and true once every property is set.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using valritec.Utilities;
using jallevo.Resources;
using System.Windows.Media.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace jallevo.View_Models {
    /// <summary>
    /// Shows a basic thumbnail of a Vine draft
    /// </summary>
    class DraftsModel : ViewModelBase {
        private int _index;
        public int Index {
            get {
                return _index;
            }

            private set {
                _index = value;
            }
        }

        private double _progress;
        public double Progress {
            get {
                return _progress;
            }

            private set {
                _progress = value;
            }
        }

        private WriteableBitmap _thumbnail;
        public WriteableBitmap Thumbnail {
            get {
                return _thumbnail;
            }

            private set {
                _thumbnail = value;
            }
        }

        private DateTimeOffset _modificationDate;
        public DateTimeOffset ModificationDate {
            get {
                return _modificationDate;
            }

            private set {
                _modificationDate = value;
            }
        }

        /// <summary>
        /// The elapsed time is measured from _now, which is fixed when the model is built, so this
        /// text does not advance while the instance lives.
        /// </summary>
        public String ModificationDateString {
            get {
                return AppResources.LastUpdated + " " + DateTimeUtilities.FriendlyTime(_now.Subtract(_modificationDate.UtcDateTime));
            }
        }

        /// <summary>
        /// Kept in UTC so it lines up with the UTC form of the modification date it is subtracted
        /// from.
        /// </summary>
        private DateTime _now = DateTime.Now.ToUniversalTime();
        private double SIZE_OF_FULL_VINE = 192000;
        private int CONTAINER_WIDTH = 372;
        #region Ctor
        public DraftsModel(int index) {
            Index = index;
        }
        #endregion

        /// <summary>
        /// Load continues only if all four files exist, even though it reads just the audio and
        /// last-image files.
        /// </summary>
        private bool CheckIfNecessaryFilesExist() {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication()) {
                return (iso.FileExists(DraftsManager.Instance.GetFilename(DraftFileType.VideoData, Index)) &&
                    iso.FileExists(DraftsManager.Instance.GetFilename(DraftFileType.AudioData, Index)) &&
                    iso.FileExists(DraftsManager.Instance.GetFilename(DraftFileType.LastImage, Index)) &&
                    iso.FileExists(DraftsManager.Instance.GetFilename(DraftFileType.ThumbnailImage, Index)));
            }
        }

        public async Task<bool> Load() {
            if (!CheckIfNecessaryFilesExist())
                return false;

            try {
                StorageFile file = await ApplicationData.Current.LocalFolder.GetFileAsync(DraftsManager.Instance.GetFilename(DraftFileType.AudioData, Index));
                BasicProperties basic = await file.GetBasicPropertiesAsync();
                ModificationDate = basic.DateModified;
                // Audio size over the full-size constant, scaled to the container width; for
                // example, 96000 bytes gives 0.5 × 372 = 186. Larger files give values above 372.
                Progress = (basic.Size / SIZE_OF_FULL_VINE) * CONTAINER_WIDTH;

                Stream thumbnailStream = await ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(DraftsManager.Instance.GetFilename(DraftFileType.LastImage, Index));
                WriteableBitmap baseImage = new WriteableBitmap(480, 640);

                using (Stream str = thumbnailStream)
                    baseImage.LoadJpeg(str);

                // Takes a 480 × 480 square starting 80 pixels down the 480 × 640 image.
                Thumbnail = baseImage.Crop(0, 80, 480, 480);

                return true;
            } catch {
                return false;
            }
        }
    }
}
