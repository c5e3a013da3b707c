/*
 * Shows one audio logger's state in a control: name, status, current recording file, errors or
 * silence warnings, and left and right level meters. InitializeEngine attaches the control to an
 * IAudioLoggerEngine's six events and then fills in the name and filename. Each event handler
 * checks InvokeRequired and, when called off the UI thread, re-posts itself through BeginInvoke,
 * so controls are only touched on the UI thread. Error messages and silence reports share
 * lblError, so each one overwrites the other. FormatSeconds turns the durations into wording.
 */
using System;
using System.Windows.Forms;
using BeldeRa.logger;
using UI;

namespace BeldeRa
{
    public sealed partial class LoggerUI : UserControl
    {
        /// <summary>
        /// InitializeComponent has to run before anything else, because every handler below writes
        /// to the labels and meters it creates.
        /// </summary>
        public LoggerUI()
        {
            InitializeComponent();
            // Smooth repaint
            DoubleBuffered = true;

        }

        /// <summary>
        /// The engine this control listens to; it is null until InitializeEngine is called.
        /// </summary>
        private IAudioLoggerEngine _loggerEngine;
        /// <summary>
        /// Holds the Alert flag from the most recent silence event.
        /// </summary>
        private bool _inAlert = false;
        /// <summary>
        /// Holds the latest silence duration in seconds reported by the engine.
        /// </summary>
        private double _silenceSeconds = 0;

        /// <summary>
        /// engine must not be null, because the subscriptions below dereference it.
        /// </summary>
        public void InitializeEngine(IAudioLoggerEngine engine)
        {
            // Detaching the old engine's handlers stops it from updating this control. Passing the
            // same engine again leaves exactly one subscription per event, not two.
            if (_loggerEngine != null)
            {
                _loggerEngine.LoggerStatusUpdated -= LoggerEngine_LoggerStatusUpdated;
                _loggerEngine.LoggerErrorOccurred -= LoggerEngine_LoggerErrorOccurred;
                _loggerEngine.AudioLevelsUpdated -= LoggerEngine_AudioLevelsUpdated;
                _loggerEngine.SegmentFlipped -= LoggerEngine_SegmentFlipped;
                _loggerEngine.SilenceEventOccurred -= LoggerEngineOnSilenceEventOccurred;
                _loggerEngine.SilenceDurationUpdated -= LoggerEngineSilenceDuration;
            }

            _loggerEngine = engine;
            _loggerEngine.LoggerStatusUpdated += LoggerEngine_LoggerStatusUpdated;
            _loggerEngine.LoggerErrorOccurred += LoggerEngine_LoggerErrorOccurred;
            _loggerEngine.AudioLevelsUpdated += LoggerEngine_AudioLevelsUpdated;
            _loggerEngine.SegmentFlipped += LoggerEngine_SegmentFlipped;
            _loggerEngine.SilenceEventOccurred += LoggerEngineOnSilenceEventOccurred;
            _loggerEngine.SilenceDurationUpdated += LoggerEngineSilenceDuration;

            // Name and filename are read only once here; after this, the filename changes only
            // through SegmentFlipped.
            InitialUI();
        }

        private void LoggerEngineSilenceDuration(object sender, SilenceDurationArgs e)
        {
            // BeginInvoke queues the call and returns at once, so the engine's thread never waits
            // for the UI. The re-entered call runs on the UI thread, where InvokeRequired is
            // false.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => LoggerEngineSilenceDuration(sender, e)));
                return;
            }

            _silenceSeconds = e.DurationSeconds;
            // For example, 75 seconds shows "Silence on logger for 1 minute, 15 seconds".
            lblError.Text = "Silence on logger for " + FormatSeconds(e.DurationSeconds);
        }

        private void LoggerEngineOnSilenceEventOccurred(object sender, SilenceEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => LoggerEngineOnSilenceEventOccurred(sender, e)));
                return;
            }

            // Only the colours depend on the flag; the message text itself comes from the duration
            // updates.
            _inAlert = e.Alert;

            if (e.Alert)
            {
                lblError.BackColor = System.Drawing.Color.Red;
                lblError.ForeColor = System.Drawing.Color.White;
            }
            else
            {
                lblError.BackColor = System.Drawing.Color.Transparent;
                lblError.ForeColor = System.Drawing.Color.Black;
                // Clearing the alert blanks lblError, and that also removes any error message
                // written there by LoggerErrorOccurred.
                lblError.Text = "";
            }
        }

        private void InitialUI()
        {
            // Requires _loggerEngine to be set, which InitializeEngine does before calling this.
            lblName.Text = _loggerEngine.LoggerName;
            lblFilename.Text = _loggerEngine.LoggerFilename;
        }

        private void LoggerEngine_LoggerStatusUpdated(object sender, LoggerEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => LoggerEngine_LoggerStatusUpdated(sender, e)));
                return;
            }

            lblStatus.Text = e.Message;

        }

        private void LoggerEngine_LoggerErrorOccurred(object sender, ErrorEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => LoggerEngine_LoggerErrorOccurred(sender, e)));
                return;
            }
            // This message stays only until the next silence duration update or alert clear
            // replaces it.
            lblError.Text = e.ErrorMessage;

        }

        private void LoggerEngine_AudioLevelsUpdated(object sender, AudioLevelEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => LoggerEngine_AudioLevelsUpdated(sender, e)));
                return;
            }
            // The meters get the LeftLevel and RightLevel values as decibels; the separate peak
            // and RMS values are not shown here.
            peakMeterLeft.ValueDB = e.LeftLevel;
            peakMeterRight.ValueDB = e.RightLevel;
        }

        private void LoggerEngine_SegmentFlipped(object sender, SegmentEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => LoggerEngine_SegmentFlipped(sender, e)));
                return;
            }

            // For example, file "a.mp3" with 3600 seconds gives "Recording to a.mp3 for 1 hour, 0
            // minutes, 0 seconds".
            lblFilename.Text = "Recording to " + e.RecordingFilename + " for " + FormatSeconds(e.SegmentDurationSeconds);

        }

        /// <summary>
        /// Smart formatter:
        ///  • 0–59 sec      → "17 seconds"
        ///  • 1+ min        → "3 minutes, 12 seconds"
        ///  • 1+ hours      → "2 hours, 3 minutes, 18 seconds"
        ///  • 1+ days       → "1 day, 3 hours, 27 minutes, 14 seconds"
        /// Ensures proper singular/plural wording.
        /// </summary>
        private string FormatSeconds(double seconds)
        {
            // The Total* properties choose the branch, and the Days/Hours/Minutes/Seconds
            // components fill it in. Fractional seconds are dropped, so 59.9 gives "59 seconds".
            // 90061 gives "1 day, 1 hour, 1 minute, 1 second", and zero middle units still appear.
            var ts = TimeSpan.FromSeconds(seconds);

            if (ts.TotalDays >= 1)
            {
                return $"{ts.Days} day{(ts.Days == 1 ? "" : "s")}, " +
                       $"{ts.Hours} hour{(ts.Hours == 1 ? "" : "s")}, " +
                       $"{ts.Minutes} minute{(ts.Minutes == 1 ? "" : "s")}, " +
                       $"{ts.Seconds} second{(ts.Seconds == 1 ? "" : "s")}";
            }

            if (ts.TotalHours >= 1)
            {
                return $"{ts.Hours} hour{(ts.Hours == 1 ? "" : "s")}, " +
                       $"{ts.Minutes} minute{(ts.Minutes == 1 ? "" : "s")}, " +
                       $"{ts.Seconds} second{(ts.Seconds == 1 ? "" : "s")}";
            }
            
            if (ts.TotalMinutes >= 1)
            {
                return $"{ts.Minutes} minute{(ts.Minutes == 1 ? "" : "s")}, " +
                       $"{ts.Seconds} second{(ts.Seconds == 1 ? "" : "s")}";
            }

            // If under a minute, show seconds only.
            return $"{ts.Seconds} second{(ts.Seconds == 1 ? "" : "s")}";
        }

        private void lblFilename_Click(object sender, System.EventArgs e)
        {

        }

        private void LoggerUI_Load(object sender, System.EventArgs e)
        {

        }
    }
}
