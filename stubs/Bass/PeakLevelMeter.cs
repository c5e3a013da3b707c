// Stands in for the BASS audio library: the peak level meter DSP of its .NET helpers.
using System;

namespace Un4seen.Bass.Misc
{
    /// <summary>
    /// Works out levels from the samples its channel hands it, over each UpdateTime window, then
    /// raises Notification on the feeder thread. Levels are in dBV: 20*log10(amplitude), 0 at full
    /// scale, negative infinity for zero.
    /// </summary>
    public class DSP_PeakLevelMeter : ISink
    {
        private readonly object _sync = new object();
        private int _handle;
        private Channel _channel;
        private float _peakL, _peakR;
        private double _sumSquares, _sumAbs;
        private long _samples, _frames;

        /// <summary>priority is not used: a channel has no other DSPs to order against.</summary>
        public DSP_PeakLevelMeter(int channel, int priority)
        {
            _handle = channel;
        }

        /// <summary>Length of a measuring window, in seconds.</summary>
        public float UpdateTime { get; set; } = 0.1f;
        public bool CalcRMS { get; set; }
        public double LevelL_dBV { get; private set; } = double.NegativeInfinity;
        public double LevelR_dBV { get; private set; } = double.NegativeInfinity;
        /// <summary>RMS over all channels; only worked out with CalcRMS.</summary>
        public double RMS_dBV { get; private set; } = double.NegativeInfinity;
        /// <summary>Mean absolute amplitude over all channels.</summary>
        public double AVG_dBV { get; private set; } = double.NegativeInfinity;

        public event EventHandler Notification;

        /// <summary>Setting it while started moves the meter to that channel.</summary>
        public int ChannelHandle
        {
            get { return _handle; }
            set
            {
                lock (_sync)
                {
                    _handle = value;
                    if (_channel == null) return;
                    _channel.RemoveSink(this);
                    _channel = Channel.Find(value);
                    _channel?.AddSink(this);
                }
            }
        }

        public bool Start()
        {
            lock (_sync)
            {
                if (_channel != null) return Bass.Fail(BASSError.BASS_ERROR_ALREADY);
                _channel = Channel.Find(_handle);
                if (_channel == null) return Bass.Fail(BASSError.BASS_ERROR_HANDLE);
                _channel.AddSink(this);
                return Bass.Ok();
            }
        }

        public bool Stop()
        {
            lock (_sync)
            {
                _channel?.RemoveSink(this);
                _channel = null;
                return Bass.Ok();
            }
        }

        void ISink.Receive(float[] buffer, int count)
        {
            bool notify = false;
            lock (_sync)
            {
                if (_channel == null) return;
                int chans = _channel.Chans;
                long window = Math.Max(1, (long)(UpdateTime * _channel.Rate));
                for (int i = 0; i + chans <= count; i += chans)
                {
                    for (int c = 0; c < chans; c++)
                    {
                        float a = Math.Abs(buffer[i + c]);
                        if (c == 0) _peakL = Math.Max(_peakL, a);
                        if (c == 1 || chans == 1) _peakR = Math.Max(_peakR, a);
                        _sumSquares += a * a;
                        _sumAbs += a;
                    }
                    _samples += chans;
                    if (++_frames < window) continue;

                    LevelL_dBV = DBV(_peakL);
                    LevelR_dBV = DBV(_peakR);
                    if (CalcRMS) RMS_dBV = DBV(Math.Sqrt(_sumSquares / _samples));
                    AVG_dBV = DBV(_sumAbs / _samples);
                    _peakL = _peakR = 0;
                    _sumSquares = _sumAbs = 0;
                    _samples = _frames = 0;
                    notify = true;
                }
            }
            if (notify) Notification?.Invoke(this, EventArgs.Empty);
        }

        private static double DBV(double amplitude) => 20 * Math.Log10(amplitude);
    }
}
