/*
 * An abstract player that runs a configure, play, pause or stop lifecycle around abstract platform
 * hooks, and sends each incoming frame through the configured decoding strategy into the shared
 * packet accumulator. Configure copies the strategy, the accumulator and the frame info from the
 * config, and marks the player configured only if TryConfigureInternal succeeds. Play requires
 * that flag. Stop disposes the strategy and clears the flag, so Configure must run again before
 * the next Play. Pause keeps the configuration. Play, Stop, Pause and Dispose take one lock, but
 * Configure and EnqueueAudioFrame do not.
 */
using Common.Util;

namespace Common.Sound
{
    using System;
    using Helpers;

    public abstract class AudioPlayer : IDisposable
    {
        protected SoundPacketAccumulator SoundPacketAccumulator;
        protected BaseDecodingStrategy DecodingStrategy;
        protected AudioFrameInfo AudioFrameInfo;
        protected int SampleRate  = 8000;
        protected bool IsStarted;
        private readonly object _lockObj = new object();
        private bool _isConfigured;

        /// <summary>
        /// This is Unknown while no frame info is set, which is the case before Configure and after
        /// Dispose. A keeper comparing formats therefore reconfigures on the next frame.
        /// </summary>
        public AudioFormat AudioFormat => AudioFrameInfo?.AudioFormat ?? AudioFormat.Unknown;

        public abstract void SetVolume(float value);

        public abstract float GetVolume();

        public virtual void EnqueueAudioFrame(RawFrame audioFrame)
        {
            // Decoding happens on the caller's thread. Before the first Configure the accumulator
            // field is still null, so the call throws NullReferenceException.
            SoundPacketAccumulator.PutAudioFrame(PrepareAudioFrame(audioFrame));
        }

        public void Configure(AudioPlayerConfig config)
        {
            if (IsStarted)
                throw new InvalidOperationException("Попытка конфигурирования во время воспроизведения звука");

            // The flag is cleared first, so a failed TryConfigureInternal leaves the player
            // unplayable rather than marked configured with stale settings.
            _isConfigured = false;

            AudioFrameInfo = config.AudioFrameInfo;
            DecodingStrategy = config.DecodingStrategy;
            SoundPacketAccumulator = config.SoundPacketAccumulator;

            if (!TryConfigureInternal())
                throw new InvalidOperationException("Не удалось сконфигурировать плейер");

            _isConfigured = true;
        }

        public void Play()
        {
            lock (_lockObj)
            {
                if (!_isConfigured)
                    throw new InvalidOperationException("Аудиоплейер не сконфигурирован");

                if (IsStarted)
                    return;

                // If TryPlayInternal returns false, IsStarted stays false and a later Play tries
                // again.
                IsStarted = TryPlayInternal();
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                if (!IsStarted)
                    return;

                StopInternal();
                // Stop disposes the strategy but keeps the reference to it, which is why
                // _isConfigured is cleared below.
                DecodingStrategy.Dispose();
                IsStarted = false;
                _isConfigured = false;
            }
        }

        public void Pause()
        {
            lock (_lockObj)
            {
                if (!IsStarted)
                    return;

                PauseInternal();
                // Pause leaves _isConfigured set, so Play can resume without reconfiguring.
                IsStarted = false;
            }
        }

        public void Dispose()
        {
            lock (_lockObj)
            {
                AudioFrameInfo = null;
                DisposeInternal();
                IsStarted = false;
                _isConfigured = false;
            }
        }

        protected abstract void StopInternal();

        protected abstract void PauseInternal();

        protected abstract void DisposeInternal();

        protected abstract bool TryConfigureInternal();

        protected abstract bool TryPlayInternal();

        private RawFrame PrepareAudioFrame(RawFrame audioFrame)
        {
            var buffer = audioFrame.Data.Buffer;
            // The rebuilt frame keeps the original timestamps and labels its content with the
            // player's current format.
            return new RawFrame
            (
                new ByteDataChunk(DecodingStrategy.Decode(buffer)),
                $"audio, {AudioFormat}",
                audioFrame.TimeStamp,
                audioFrame.ReceivedTime
            );
        }
    }
}
