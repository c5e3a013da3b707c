/*
 * Contract for an audio logging engine that callers start with StartAsync and a cancellation token
 * and stop with StopAsync. While it runs, it reports through events for segment changes, status,
 * errors, audio levels, silence events and silence duration. Its properties hold the engine's id
 * and name, output file name, segment timing, settings and silence-detection switch and threshold,
 * and disposing it releases the engine.
 */
using BeldeRa.audio;
using BeldeRa.Data;
using BeldeRa.logger;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Un4seen.Bass;
using Un4seen.BassAsio;

namespace BeldeRa.logger
{
    /// <summary>
    /// Defines the contract for the audio logging engine, with methods and properties
    /// that any implementing class must provide.
    /// </summary>
    public interface IAudioLoggerEngine : IDisposable
    {
        // Events
        event EventHandler<SegmentEventArgs> SegmentFlipped;
        event EventHandler<LoggerEventArgs> LoggerStatusUpdated;
        event EventHandler<ErrorEventArgs> LoggerErrorOccurred;
        event EventHandler<AudioLevelEventArgs> AudioLevelsUpdated;
        event EventHandler<SilenceEventArgs> SilenceEventOccurred;
        event EventHandler<SilenceDurationArgs> SilenceDurationUpdated;

        // Methods
        Task StartAsync(CancellationToken cancellationToken);
        Task StopAsync();

        // Properties
        int Id { get; set; }
        string LoggerName { get; set; }
        string LoggerFilename { get; set; }
        string SegmentDurationText { get; set; }
        DateTime NextSegmentSwitch { get; set; }
        Settings LoggerSettings { get; set; }
        bool SilenceDetectionActive { get; set; }
        decimal SilenceDetectionSeconds { get; set; }
    }
}
