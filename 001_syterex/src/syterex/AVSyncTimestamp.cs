/*
 * Defines three ways a timestamp is set: none, from the previous video, or from the previous
 * audio.
 */
using System.IO.IsolatedStorage;
using RecorderEngine;
using Windows.Storage;
using System.Windows;
using syterex.Utilities;

namespace syterex
{
    enum AVSyncTimestamp
    {
        NoTimestamp = 0,
        TimestampBasedOnPreviousVideo = 1,
        TimestampBasedOnPreviousAudio = 2,
    }
}
