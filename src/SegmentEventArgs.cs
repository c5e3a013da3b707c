using System;

/// <summary>
/// Describes one recording segment: its file name, start time and length.
/// </summary>
public class SegmentEventArgs : EventArgs
{
    /// <summary>
    /// The unique recording/segment identifier (e.g. "LoggerName - 250424-090000-3600.mp3")
    /// </summary>
    public string RecordingFilename { get; }

    /// <summary>
    /// The start time of this segment/recording (rounded).
    /// </summary>
    public DateTime SegmentStartTime { get; }

    /// <summary>
    /// The segment duration in seconds (e.g. 3600 for one hour).
    /// </summary>
    public int SegmentDurationSeconds { get; }

    /// <summary>
    /// The values are stored unchecked, so an empty name or a zero or negative duration is passed
    /// along as given.
    /// </summary>
    public SegmentEventArgs(string filename, DateTime startTime, int durationSeconds)
    {
        RecordingFilename = filename;
        SegmentStartTime = startTime;
        SegmentDurationSeconds = durationSeconds;
    }
}
