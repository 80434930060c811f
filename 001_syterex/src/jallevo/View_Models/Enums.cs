/*
 * Defines a draft file kind enumeration, plus the ordered states of uploading a video and its
 * thumbnail, submitting it, and cancellation.
 */
namespace jallevo.View_Models
{
    enum DraftFileType
    {
        RawVideoFrames = 0,
        VideoData = 1,
        AudioData = 2,
        LastImage = 3,
        ThumbnailImage = 4,
    }

    public enum VideoUploadState
    {
        Idle = 0,
        UploadingVideo = 1,
        VideoUploaded = 2,
        UploadingThumbnail = 3,
        ThumbnailUploaded = 4,
        SubmittingVine = 5,
        VineSubmitted = 6,
        Cancelled = 7,
    }
}
