// Stands in for the BASS audio library: the channels that carry float samples from a source
// (recording, push stream, network stream) to its splits and sinks, and the handle registry.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Un4seen.Bass
{
    /// <summary>Takes interleaved float samples; count is in floats, buffer is only lent.</summary>
    internal interface ISink
    {
        void Receive(float[] buffer, int count);
    }

    /// <summary>
    /// A channel hands every chunk it gets to its sinks (encoders, meters, splits). A source
    /// channel is fed by its own thread; a split is a sink of its source and passes chunks on only
    /// while it is playing.
    /// </summary>
    internal class Channel : ISink
    {
        private static readonly Dictionary<int, Channel> Registry = new Dictionary<int, Channel>();
        private static int _lastHandle;

        private readonly SemaphoreSlim _delivery = new SemaphoreSlim(1, 1);
        private readonly object _lockSync = new object();
        private readonly object _sinkSync = new object();
        private ISink[] _sinks = new ISink[0];
        private bool _locked;
        private int _ended;
        private readonly List<KeyValuePair<SYNCPROC, IntPtr>> _endSyncs = new List<KeyValuePair<SYNCPROC, IntPtr>>();

        internal Channel(int rate, int chans, Channel source)
        {
            Rate = rate;
            Chans = chans;
            Source = source;
            // Sources run from the start; a split waits for BASS_ChannelPlay.
            Playing = source == null;
            lock (Registry)
            {
                do _lastHandle = _lastHandle == int.MaxValue ? 1 : _lastHandle + 1;
                while (Registry.ContainsKey(_lastHandle));
                Handle = _lastHandle;
                Registry[Handle] = this;
            }
            source?.AddSink(this);
        }

        internal int Handle { get; }
        internal int Rate { get; }
        internal int Chans { get; }
        internal Channel Source { get; }
        internal volatile bool Playing;
        internal bool Ended => _ended != 0;
        /// <summary>Stops whatever feeds a source (thread, ffmpeg process); run once at the end.</summary>
        internal Action Feeder;

        internal static Channel Find(int handle)
        {
            lock (Registry)
                return Registry.TryGetValue(handle, out Channel ch) ? ch : null;
        }

        internal void AddSink(ISink sink)
        {
            lock (_sinkSync)
            {
                var list = new List<ISink>(_sinks) { sink };
                _sinks = list.ToArray();
            }
        }

        internal void RemoveSink(ISink sink)
        {
            lock (_sinkSync)
            {
                var list = new List<ISink>(_sinks);
                list.Remove(sink);
                _sinks = list.ToArray();
            }
        }

        void ISink.Receive(float[] buffer, int count) => Deliver(buffer, count);

        /// <summary>Hands a chunk to every sink, unless the channel is stopped or ended.</summary>
        internal void Deliver(float[] buffer, int count)
        {
            if (!Playing || Ended) return;
            _delivery.Wait();
            try
            {
                foreach (ISink sink in _sinks)
                {
                    try { sink.Receive(buffer, count); }
                    catch (Exception) { /* one failing sink must not stop the others */ }
                }
            }
            finally
            {
                _delivery.Release();
            }
        }

        /// <summary>While locked, delivery waits; taking the lock waits for a delivery in progress.</summary>
        internal void Lock(bool on)
        {
            lock (_lockSync)
            {
                if (on == _locked) return;
                if (on) _delivery.Wait(); else _delivery.Release();
                _locked = on;
            }
        }

        /// <summary>Returns the sync's handle, its number on this channel.</summary>
        internal int AddEndSync(SYNCPROC proc, IntPtr user)
        {
            lock (_endSyncs)
            {
                _endSyncs.Add(new KeyValuePair<SYNCPROC, IntPtr>(proc, user));
                return _endSyncs.Count;
            }
        }

        /// <summary>
        /// Called by the feeder when its input has run out: fires the end syncs once, unless the
        /// channel was ended before.
        /// </summary>
        internal void ReachedEnd()
        {
            if (Interlocked.Exchange(ref _ended, 1) == 0)
            {
                KeyValuePair<SYNCPROC, IntPtr>[] syncs;
                lock (_endSyncs) syncs = _endSyncs.ToArray();
                foreach (var s in syncs) s.Key(Handle, Handle, 0, s.Value);
            }
            End();
        }

        /// <summary>Stops a split; ends a source (its feeder stops, no end syncs).</summary>
        internal void Stop()
        {
            Playing = false;
            if (Source == null) End();
        }

        internal void End()
        {
            Playing = false;
            Interlocked.Exchange(ref _ended, 1);
            Interlocked.Exchange(ref Feeder, null)?.Invoke();
        }

        internal void Free()
        {
            lock (Registry) Registry.Remove(Handle);
            End();
            Source?.RemoveSink(this);
        }
    }
}
