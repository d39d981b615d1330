/*
 * A locked queue of decoded audio frames sitting between producer and consumer. With zero packet
 * duration it hands frames out one at a time. With a positive duration it waits until queued audio
 * covers that many milliseconds, then merges whole frames into one PCM packet. When queued audio
 * exceeds three times that duration, the queue is trimmed to 66 frames before the next frame is
 * added. Durations are estimated from byte counts using the sample rate and sample size.
 */
namespace Common.Sound
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Helpers;
    using Util;

    public sealed class SoundPacketAccumulator
    {
        private readonly int _soundPacketDurationToDequeueInMs;
        private readonly Queue<RawFrame> _queue = new Queue<RawFrame>();
        private readonly object _queueLocker = new object();
        private const int MaxItemsNumber = 100;

        private readonly int _bytesInMillisecond;
        private readonly int _maxQueueDuration;
        private readonly int _portionSizeInBytesToDequeue;

        /// <summary>
        /// <para>Конструктор для обработки входящего звука.</para>
        /// </summary>
        /// <param name="sampleRate">Частота дискретизации.</param>
        /// <param name="bitsPerSample">Размер звукового сэмпла.</param>
        /// <param name="soundPacketDurationToDequeueInMs">Длина порции, которая будет сформирована из очереди.</param>
        public SoundPacketAccumulator(int sampleRate = 8000, int bitsPerSample = 8, int soundPacketDurationToDequeueInMs = 0)
        {
            _soundPacketDurationToDequeueInMs = soundPacketDurationToDequeueInMs;
            // Integer math. For example, 8000 Hz at 16 bits gives 8*2 = 16 bytes per ms, and 11025
            // Hz at 8 bits gives 11.
            _bytesInMillisecond = (sampleRate / 1000) * (bitsPerSample / 8);
            _maxQueueDuration = _soundPacketDurationToDequeueInMs * 3;
            _portionSizeInBytesToDequeue = _soundPacketDurationToDequeueInMs * _bytesInMillisecond;
        }

        public void PutAudioFrame(RawFrame frame)
        {
            lock (_queueLocker)
            {
                // The check runs before enqueueing, so the queue can hold one frame beyond the
                // limit. In zero-duration mode it never trims.
                if (_soundPacketDurationToDequeueInMs > 0 && CalculateQueueDuration() > _maxQueueDuration)
                    ShrinkQueue();

                _queue.Enqueue(frame);
            }
        }

        public bool TryGetSoundPacket(out RawFrame audioFrame)
        {
            lock (_queueLocker)
            {
                audioFrame = null;

                if (!_queue.Any())
                    return false;

                if (_soundPacketDurationToDequeueInMs == 0)
                {
                    audioFrame = _queue.Dequeue();
                    return true;
                }

                // For example, with a 20 ms target at 16 bytes/ms, at least 320 queued bytes are
                // needed before a packet forms.
                if (CalculateQueueDuration() < _soundPacketDurationToDequeueInMs)
                    return false;

                var soundPacket = PrepareSoundPacket();

                // Merged packets are labelled plain PCM and stamped with the current UTC time, not
                // the source frames' times.
                audioFrame = new RawFrame(new ByteDataChunk(soundPacket), "audio, pcm", DateTime.UtcNow, DateTime.UtcNow);
                return true;
            }
        }

        private int CalculateQueueDuration()
        {
            return _queue.Sum(frame => GetSoundPacketDuration(frame.Data.Buffer.Length));
        }

        /// <summary>
        /// Очищает хвост при переполнении.
        /// </summary>
        private void ShrinkQueue()
        {
            lock (_queueLocker)
            {
                // Trims by count, not duration: the oldest frames at the head are removed until 66
                // remain. Re-entering the lock already held by PutAudioFrame works because Monitor
                // locks are re-entrant.
                while (_queue.Count > (MaxItemsNumber - 34))
                {
                    _queue.Dequeue();
                }
            }
        }

        private byte[] PrepareSoundPacket()
        {
            var currentBufferOffset = 0;
            var currentDuration = 0;
            // The buffer starts at twice the portion size and grows if whole frames overshoot it.
            var currentBuffer = new byte[_portionSizeInBytesToDequeue * 2];
            // Whole frames are taken until the target is reached, so a packet can run longer. For
            // example, a 20 ms target with 15 ms frames yields 30 ms. The duration check before
            // this call guarantees the queue holds enough frames.
            while (currentDuration < _soundPacketDurationToDequeueInMs)
            {
                var sample = _queue.Dequeue();
                var buffer = sample.Data.Buffer;

                if (currentBufferOffset + buffer.Length > currentBuffer.Length)
                    Array.Resize(ref currentBuffer, Math.Max(currentBuffer.Length * 2, currentBufferOffset + buffer.Length));

                Buffer.BlockCopy(buffer, 0, currentBuffer, currentBufferOffset, buffer.Length);
                currentBufferOffset = currentBufferOffset + buffer.Length;
                currentDuration += GetSoundPacketDuration(buffer.Length);
            }

            var soundPacket = new byte[currentBufferOffset];
            Buffer.BlockCopy(currentBuffer, 0, soundPacket, 0, currentBufferOffset);
            return soundPacket;
        }

        private int GetSoundPacketDuration(int packetSizeInBytes)
        {
            // Truncates. For example, 100 bytes at 16 bytes/ms counts as 6 ms.
            return packetSizeInBytes / _bytesInMillisecond;
        }
    }
}
