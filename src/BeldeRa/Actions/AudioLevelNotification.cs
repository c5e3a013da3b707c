using System;

namespace BeldeRa.Actions
{
    /// <summary>
    /// Represents one "tick" of peak audio levels from a single logger.
    /// </summary>
    public class AudioLevelNotification : INotification
    {
        /// <summary>
        /// Logger instance that produced these levels.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Peak level for the left channel (0.0 - 1.0).
        /// </summary>
        public double LeftLevel { get; set; }

        /// <summary>
        /// Peak level for the right channel (0.0 - 1.0).
        /// </summary>
        public double RightLevel { get; set; }

        /// <summary>
        /// When the level was captured.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
