/*
 * Splits outgoing sound frames into payloads no larger than a fixed size and buffers them in a
 * bounded queue for a sender to drain. Frames that already fit are queued unchanged. Larger ones
 * pass through BlocksReader, and each block is copied into its own array and wrapped in a frame
 * with the original content type and timestamps.
 */
namespace Common.Sound
{
    using System;
    using Util;
    using Helpers;

    public class OutputSoundSlicer
    {
        private readonly int _soundPayloadSize;
        private readonly BlocksReader _blocksReader;
        private readonly DataQueue<RawFrame> _portionQueue;

        public OutputSoundSlicer(int soundPayloadSize, int maxQueueSize)
        {
            _soundPayloadSize = soundPayloadSize;
            _blocksReader = new BlocksReader(_soundPayloadSize);
            _portionQueue = new DataQueue<RawFrame>(maxQueueSize);
        }

        public void SendSound(RawFrame frame)
        {
            if (frame.Data.Length <= _soundPayloadSize)
            {
                _portionQueue.Enqueue(frame);
                return;
            }

            var processedDatas = _blocksReader.ProcessDataBlockByBlock(frame.Data);
            if (processedDatas != null)
            {
                for (var index = 0; index < processedDatas.Length; index++)
                {
                    var buffer = new byte[processedDatas[index].Length];
                    // The block's slice is copied into a standalone array, so the new frame's
                    // buffer starts at offset zero.
                    Buffer.BlockCopy(processedDatas[index].Buffer, processedDatas[index].BeginOffset, buffer, 0, processedDatas[index].Length);
                    _portionQueue.Enqueue(new RawFrame
                    (
                        new ByteDataChunk(buffer),
                        frame.ContentType,
                        frame.TimeStamp,
                        frame.ReceivedTime
                    ));
                }
            }
        }

        public void ClearPortionQueueIfItIsFull()
        {
            // Once the count reaches three quarters of capacity, half the capacity is dequeued
            // from the head. For example, with capacity 100, at 75 items the 50 oldest go and 25
            // remain.
            if (_portionQueue.Count >= _portionQueue.Capacity * 3 / 4)
            {
                for (var i = 0; i < _portionQueue.Capacity / 2; i++)
                    _portionQueue.Dequeue();
            }
        }

        public RawFrame DequeueNextSoundPacket()
        {
            return _portionQueue.Dequeue();
        }

        public int PortionQueueCount()
        {
            return _portionQueue.Count;
        }

        /// <summary>
        /// Empties both the queued portions and the block reader's state.
        /// </summary>
        public void Reset()
        {
            _portionQueue.Clear();
            _blocksReader.Reset();
        }
    }
}
