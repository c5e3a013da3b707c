/*
 * Entity mapped to the loggers table that configures one recording engine; the defaults apply to a
 * new instance. The engine reads it at start, and again on every archive pass and segment flip.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeldeRa.audio;

namespace BeldeRa.logger
{
    [Table("loggers")]
    public class Settings
    {
        public int Id { get; set; }
        public int Device { get; set; }
        public int Input { get; set; }
        public byte Type { get; set; }
        public string Description { get; set; } = "New Logger";
        public float Pan { get; set; }
        public string FolderPath { get; set; } = "";
        public int Bitrate { get; set; } = 128;
        public byte Channels { get; set; } = 2;
        public int SampleRate { get; set; } = 44100;
        public byte LoggerType { get; set; } //  0=Wave, 1=MP3, 3=AAC, 4=OGG, 5=Opus, 6=FLac
        public bool PushToStreamingServer { get; set; }
        public byte PushServerType { get; set; } // 1 = icecast, otherwise shoutcast
        public string PushServerAddress { get; set; }
        public string PushServerPassword { get; set; }
        public string PushServerUsername { get; set; }
        public int PushServerPort { get; set; }
        public bool PushServerPublic { get; set; }
        public string PushServerMountPoint { get; set; }
        public int PushServerBitRate { get; set; }
        /// <summary>
        /// Zero or less skips archiving and the cache purge.
        /// </summary>
        public int ArchiveDays { get; set; } = 30;
        /// <summary>
        /// Must be positive, because segment boundaries are whole multiples of this length counted
        /// from the Unix epoch in UTC.
        /// </summary>
        public int SegmentDurationSeconds { get; set; } = CommonAudio.SecondsPerHour;
        /// <summary>
        /// Compared with the meter's RMS level in dBV.
        /// </summary>
        public decimal SilenceThreshold { get; set; } = -40.0m;
        /// <summary>
        /// Zero or less turns silence monitoring off; fractions round up to whole seconds.
        /// </summary>
        public decimal SilenceDetectionSeconds { get; set; } = 20m;
        public string StreamingUrl { get; set; } = string.Empty;
        public string ZmqCategory { get; set; } = "";
        public string ZmqName { get; set; } = "";      
    }
}
