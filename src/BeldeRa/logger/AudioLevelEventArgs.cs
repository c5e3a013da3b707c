/*
 * Carries one snapshot of stereo audio levels together with the local time it was created. All
 * three constructors feed into the six-value one. The shorter forms repeat values: the two-value
 * form copies one pair into the level, peak and RMS slots, and the four-value form uses the peaks
 * as LeftLevel and RightLevel.
 */
using System;

namespace BeldeRa.logger
{
    public class AudioLevelEventArgs : EventArgs
    {
        public double LeftLevel { get; }
        public double RightLevel { get; }
        public double PeakLeft { get; }
        public double PeakRight { get; }
        public double RmsLeft { get; }
        public double RmsRight { get; }
        public DateTime Timestamp { get; }
        /// <summary>
        /// For example, (-6, -8) sets LeftLevel, PeakLeft and RmsLeft to -6, and the right-side
        /// values to -8.
        /// </summary>
        public AudioLevelEventArgs(double leftLevel, double rightLevel) : this(leftLevel, rightLevel, leftLevel, rightLevel, leftLevel, rightLevel) { }

        public AudioLevelEventArgs(double peakLeft, double peakRight, double rmsLeft, double rmsRight) : this(peakLeft, peakRight, peakLeft, peakRight, rmsLeft, rmsRight) { }

        public AudioLevelEventArgs(double leftLevel, double rightLevel, double peakLeft, double peakRight, double rmsLeft, double rmsRight)
        {
            LeftLevel = leftLevel;
            RightLevel = rightLevel;
            PeakLeft = peakLeft;
            PeakRight = peakRight;
            RmsLeft = rmsLeft;
            RmsRight = rmsRight;
            // DateTime.Now is taken at construction, so it marks when the arguments were built,
            // not when a handler runs.
            Timestamp = DateTime.Now;
        }
    }
}
