/*
 * Event payloads for the silence monitor. SilenceDurationArgs carries the running count of silent
 * seconds, which drops to zero once audio returns. SilenceEventArgs marks the start of an alert
 * with Alert true and its end with Alert false.
 */
using System;

namespace BeldeRa.logger
{
    public class SilenceDurationArgs : EventArgs
    {
        public string Message { get; }
        public DateTime Timestamp { get; }
        public double Level { get; }
        public double DurationSeconds { get; }

        public SilenceDurationArgs(string message, double audioLevel, double duration)
        {
            Message = message;
            Level = audioLevel;
            DurationSeconds = duration;
            // DateTime.Now, so the timestamp is local time taken when the event is built.
            Timestamp = DateTime.Now;
        }
    }

    public class SilenceEventArgs : EventArgs
    {
        public string Message { get; }
        public DateTime Timestamp { get; }
        public double Level { get; }
        public double DurationSeconds { get; }
        public bool Alert { get; }

        public SilenceEventArgs(string message, double audioLevel, double duration, bool alert)
        {
            Message = message;
            Level = audioLevel;
            DurationSeconds = duration;
            Alert = alert;
            Timestamp = DateTime.Now;
        }
    }
}
