/*
 * Decodes G.726 bytes into 16-bit PCM. Input is split into groups of eight codewords, each group
 * taking bitrate/8000 bytes. Each group is unpacked in the configured bit order, and every
 * codeword is run through a bitrate-specific sample decoder that updates the adaptive state. That
 * state lives as long as the decoder, so successive calls continue one stream. Trailing bytes that
 * do not fill a group are dropped.
 */
using Common.Util;
using System;
using System.IO;

namespace Common.Sound.G726
{
    /// <summary>
    /// Предлагается рекомендуемый метод декодирования G.726 (и G.727).
    /// </summary>
    public class G726Decoder
    {
        private const int G726FrameSize = 8; // Размер G.726 фрейма в отсчетах

        private readonly G726State _decoderState;
        private readonly G726SampleDecoder _sampleDecoder;
        private readonly AudioFrameInfo _frameInfo;
        private readonly int _bitrate;

        public G726Decoder(AudioFrameInfo frameInfo)
        {
            _frameInfo = frameInfo;
            _bitrate = frameInfo.Bitrate;
            _decoderState = new G726State();
            // An unsupported bitrate throws here, so Decode never sees the zero frame size that
            // OutFrameSize returns for it.
            _sampleDecoder = G726SampleDecoderFactory.GetSampleDecoder(_bitrate);
        }

        /// <summary>
        /// Перебирает весь входящий поток данных.
        /// </summary>
        /// <param name="undecodedFrame">Входящий поток данных, который формируется из неизвестного количества кадров.</param>
        public void Decode(byte[] undecodedFrame, Stream outputStream)
        {
            int outFrameSize = OutFrameSize(_bitrate);
            // Example: 10 bytes at 32000 bps gives 10/4 = 2 groups, which is 16 samples; the
            // remaining 2 bytes are ignored.
            var undecodedSampleCount = undecodedFrame.Length / outFrameSize * G726FrameSize;
            var position = 0;

            while (undecodedSampleCount >= G726FrameSize)
            {
                byte[] codeSamplesArray;
                if (_frameInfo.BitOrder == GBitOrder.BigEndian)
                {
                    G726Depacketizer.UnpackCodewordBigEndian(undecodedFrame, position, _bitrate, out codeSamplesArray);
                } else
                {
                    G726Depacketizer.UnpackCodewordLittleEndian(undecodedFrame, position, _bitrate, out codeSamplesArray);
                }
                for (int i = 0; i < G726FrameSize; i++)
                {
                    var g726s_sample = _sampleDecoder.Decode(codeSamplesArray[i], _decoderState);
                    // BitConverter writes the platform's byte order, two bytes per sample, so each
                    // group produces 16 output bytes.
                    outputStream.Write(BitConverter.GetBytes(g726s_sample), 0, 2);
                } 
                position = position + outFrameSize;
                undecodedSampleCount = undecodedSampleCount - G726FrameSize;
            }
        }

        /// <summary>
        /// <para>Получить размер кодирующего кадра.</para>
        /// <para>Нужен при разбивке потока данных по фреймам.</para>
        /// </summary>
        /// <param name="bitrateBps">Параметр, определяющий выходной битрейт.</param>
        /// <returns>Размер кодирующего фрейма.</returns>
        private static int OutFrameSize(int bitrateBps)
        {
            // Each codeword holds bitrate/8000 bits and a group holds eight codewords, so the
            // group size in bytes equals bits per codeword. For example, 24000 bps gives 3 bits,
            // which is 3 bytes.
            switch (bitrateBps)
            {
                case 16000:
                    return 2;
                case 24000:
                    return 3;
                case 32000:
                    return 4;
                case 40000:
                    return 5;
                default:
                    return 0;
            }
        }
    }
}
