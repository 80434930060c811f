/*
 * Holds what a capture session records: the video frames in capture order, a stream of raw audio
 * bytes, a chosen thumbnail frame, the most recent frame and a draft slot. VideoFrame marks which
 * fields are serialized, and VineCaptureData appends frames and audio as they arrive.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;

using Windows.Phone.Media.Capture;
using System.Runtime.Serialization;

namespace jallevo.View_Models
{
    [DataContractAttribute]
    public class VideoFrame
    {
        /// <summary>
        /// The bitmap is skipped by serialization; only the raw bytes, sensor location and
        /// timestamp are written.
        /// </summary>
        [IgnoreDataMember]
        public WriteableBitmap _bitmap;
        [DataMemberAttribute]
        public byte[] _raw;
        [DataMemberAttribute]
        public CameraSensorLocation _cameraSensorLocation;
        [DataMemberAttribute]
        public int _timestamp;

        public VideoFrame() { }
    }

/// <summary>
/// This class holds the captured video frames and audio of a vine.
/// </summary>
internal class VineCaptureData
{
    private VideoFrame _thumbnailImage;
    private VideoFrame _lastCapturedBitmap;

    public System.IO.MemoryStream AudioStream
    {
        get { return _audioStream; }
        set { _audioStream = value; }
    }

    public System.Collections.Generic.List<VideoFrame> Frames
    {
        get { return _frames; }
        set { _frames = value; }
    }

    public VideoFrame ThumbnailImage
    {
        get { return _thumbnailImage; }
        set { _thumbnailImage = value; }
    }
    public VideoFrame LastCapturedBitmap
    {
        get { return _lastCapturedBitmap; }
        set { _lastCapturedBitmap = value; }
    }

    public int DraftIndex
    {
        get { return _draftIndex; }
        set { _draftIndex = value; }
    }

    public bool HasFrames
    {
        // The public Frames setter can assign null, so a null list and an empty one both count as
        // having no frames.
        get { return (_frames != null) && _frames.Count > 0; }
    }

    public int LastTimestamp
    {
        get
        {
            if (HasFrames)
            {
                // Frames are appended in order, so the last entry holds the latest timestamp; with
                // no frames the result is 0.
                return _frames[_frames.Count - 1]._timestamp;
            }

            return 0;
        }
    }

    /// <summary>
    /// Adds the video frame to the list
    /// </summary>
    /// <param name="frame"></param>
    public void AddFrame(VideoFrame frame)
    {
        // Needs a non-null Frames list; the field initializer provides one.
        _frames.Add(frame);
    }

    /// <summary>
    /// Adds the audio buffer to the stream
    /// </summary>
    /// <param name="rawBuffer"></param>
    /// <param name="length"></param>
    public void AddAudio(byte[] rawBuffer, int length)
    {
        // Writes the first length bytes of rawBuffer at the stream's current position; length must
        // not exceed the buffer size.
        _audioStream.Write(rawBuffer, 0, length);
    }

    System.IO.MemoryStream _audioStream = new MemoryStream();
    System.Collections.Generic.List<VideoFrame> _frames = new List<VideoFrame>();
    /// <summary>
    /// Starts as DraftsManager.NO_DRAFT_SELECTED until a draft index is assigned.
    /// </summary>
    int _draftIndex = DraftsManager.NO_DRAFT_SELECTED;
}
}
