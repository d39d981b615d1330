// Stands in for Android.Media of Mono.Android. There is no sound device, decoder or microphone on
// this host: an audio track keeps what is written (for tests to read) and plays it to no one; a codec takes its input
// buffers and gives no output ("try again later"); a media player's clip ends as soon as it
// starts; a recorder without a microphone answers reads with ERROR_INVALID_OPERATION.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Java.Nio;

namespace Android.Media
{
    public enum TrackStatus
    {
        Ok = 0,
        Error = -1,
        ErrorBadValue = -2,
        ErrorInvalidOperation = -3
    }

    public enum AudioTrackMode
    {
        Static = 0,
        Stream = 1
    }

    public enum AudioContentType
    {
        Music = 2
    }

    public enum AudioUsageKind
    {
        Media = 1
    }

    [Flags]
    public enum ChannelIn
    {
        Mono = 0x10
    }

    [Flags]
    public enum ChannelOut
    {
        Mono = 0x4
    }

    public enum Encoding
    {
        Pcm16bit = 2
    }

    public enum AudioSource
    {
        Mic = 1
    }

    public enum MediaCodecProfileType
    {
        Aacobjectlc = 2
    }

    public enum MediaCodecInfoState
    {
        TryAgainLater = -1,
        OutputFormatChanged = -2,
        OutputBuffersChanged = -3
    }

    [Flags]
    public enum MediaCodecConfigFlags
    {
        None = 0
    }

    [Flags]
    public enum MediaCodecBufferFlags
    {
        None = 0
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetContentType(AudioContentType contentType) => this;
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    public class AudioFormat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetEncoding(Encoding encoding) => this;
            public Builder SetSampleRate(int sampleRate) => this;
            public Builder SetChannelMask(ChannelOut channelMask) => this;
            public Builder SetChannelIndexMask(int channelIndexMask) => this;
            public AudioFormat Build() => new AudioFormat();
        }
    }

    public class AudioTrack : Java.Lang.Object
    {
        private readonly System.IO.MemoryStream _written = new System.IO.MemoryStream();

        private AudioTrack()
        {
        }

        /// <summary>The PCM written so far, in order: what a device would have played.</summary>
        public byte[] Written
        {
            get { lock (_written) return _written.ToArray(); }
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }

        public TrackStatus SetVolume(float gain) => TrackStatus.Ok;

        /// <summary>Takes all it is given, as a device that plays at once would.</summary>
        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (offsetInBytes < 0 || sizeInBytes < 0 || offsetInBytes + sizeInBytes > audioData.Length)
                return (int)TrackStatus.ErrorBadValue;
            lock (_written) _written.Write(audioData, offsetInBytes, sizeInBytes);
            return sizeInBytes;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetAudioAttributes(AudioAttributes attributes) => this;
            public Builder SetAudioFormat(AudioFormat format) => this;
            public Builder SetBufferSizeInBytes(int bufferSizeInBytes) => this;
            public Builder SetTransferMode(AudioTrackMode mode) => this;
            public AudioTrack Build() => new AudioTrack();
        }
    }

    public class AudioRecord : Java.Lang.Object
    {
        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
        }

        public void StartRecording()
        {
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }

        /// <summary>No microphone: the recorder never got initialized, so reads fail.</summary>
        public Task<int> ReadAsync(byte[] audioData, int offsetInBytes, int sizeInBytes) =>
            Task.FromResult((int)TrackStatus.ErrorInvalidOperation);
    }

    public class MediaPlayer : Java.Lang.Object
    {
        public event EventHandler Completion;

        public PlaybackParams PlaybackParams { get; set; } = new PlaybackParams();

        public Task SetDataSourceAsync(Context context, Android.Net.Uri uri) => Task.CompletedTask;

        public void Prepare()
        {
        }

        public void Reset()
        {
        }

        /// <summary>Played to no device, the clip is over at once: completion follows on the main thread.</summary>
        public void Start() => Looper.MainLooper.Enqueue(() => Completion?.Invoke(this, EventArgs.Empty));

        public void Stop()
        {
        }
    }

    public class PlaybackParams : Java.Lang.Object
    {
        public PlaybackParams SetSpeed(float speed) => this;
    }

    public sealed class MediaFormat : Java.Lang.Object
    {
        public const string KeyChannelCount = "channel-count";
        public const string KeyHeight = "height";
        public const string KeyMime = "mime";
        public const string KeySampleRate = "sample-rate";
        public const string KeyWidth = "width";
        public const string MimetypeAudioAac = "audio/mp4a-latm";

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var format = new MediaFormat();
            format.SetString(KeyMime, mime);
            format.SetInteger(KeyWidth, width);
            format.SetInteger(KeyHeight, height);
            return format;
        }

        public void SetInteger(string name, int value) => _values[name] = value;

        public void SetString(string name, string value) => _values[name] = value;

        public void SetByteBuffer(string name, ByteBuffer bytes) => _values[name] = bytes;

        /// <summary>
        /// A value of another type also throws NullPointerException in this stub, where Android
        /// throws ClassCastException; a missing key throws NullPointerException in both.
        /// </summary>
        public int GetInteger(string name) =>
            _values.TryGetValue(name, out var value) && value is int i ? i : throw new Java.Lang.NullPointerException(name);

        public override string ToString() =>
            "{" + string.Join(", ", System.Linq.Enumerable.Select(_values, v => v.Key + "=" + v.Value)) + "}";
    }

    public sealed class MediaCodecInfo : Java.Lang.Object
    {
        internal MediaCodecInfo()
        {
        }

        /// <summary>
        /// The type is not checked, so every type gets the same capabilities, where Android throws
        /// IllegalArgumentException for a type the codec does not support.
        /// </summary>
        public CodecCapabilities GetCapabilitiesForType(string type) => new CodecCapabilities();

        public sealed class CodecCapabilities : Java.Lang.Object
        {
            public VideoCapabilities VideoCapabilities { get; } = new VideoCapabilities();
        }

        public sealed class VideoCapabilities : Java.Lang.Object
        {
            /// <summary>
            /// These bounds are fixed for every codec, where Android reports the limits of the
            /// device's own codec.
            /// </summary>
            public Android.Util.Range SupportedWidths { get; } = new Android.Util.Range(16, 4096);

            public Android.Util.Range SupportedHeights { get; } = new Android.Util.Range(16, 2304);
        }
    }

    public class MediaCrypto : Java.Lang.Object
    {
    }

    /// <summary>Takes input and, with no decoder behind it, never has output ready.</summary>
    public sealed class MediaCodec : Java.Lang.Object
    {
        public const int InfoTryAgainLater = -1;
        public const int InfoOutputFormatChanged = -2;
        public const int InfoOutputBuffersChanged = -3;

        private const int BufferCount = 4;
        private const int BufferSize = 1 << 20;

        private readonly ByteBuffer[] _inputBuffers = new ByteBuffer[BufferCount];
        private readonly Queue<int> _freeInputs = new Queue<int>();
        private bool _started;

        private MediaCodec()
        {
            for (var i = 0; i < BufferCount; i++)
            {
                _inputBuffers[i] = ByteBuffer.Allocate(BufferSize);
                _freeInputs.Enqueue(i);
            }
        }

        /// <summary>
        /// Any type, even an unknown one, gives a codec in this stub, where Android throws when it
        /// has no decoder for the type.
        /// </summary>
        public static MediaCodec CreateDecoderByType(string type) => new MediaCodec();

        public MediaCodecInfo CodecInfo { get; } = new MediaCodecInfo();

        public void Configure(MediaFormat format, Surface surface, MediaCrypto crypto, MediaCodecConfigFlags flags)
        {
        }

        /// <summary>
        /// No Configure is needed first here, where Android throws IllegalStateException when start
        /// comes before configure.
        /// </summary>
        public void Start() => _started = true;

        public void Stop() => _started = false;

        /// <summary>
        /// A released codec can be started again here, where Android throws IllegalStateException
        /// on any later use of it.
        /// </summary>
        public void Release() => _started = false;

        public ByteBuffer[] GetInputBuffers() => _inputBuffers;

        public ByteBuffer[] GetOutputBuffers() => new ByteBuffer[0];

        public ByteBuffer GetInputBuffer(int index) => _inputBuffers[index];

        /// <summary>A free input buffer's index, or -1 when none is free.</summary>
        public int DequeueInputBuffer(long timeoutUs)
        {
            if (!_started) throw new Java.Lang.IllegalStateException("codec not started");
            lock (_freeInputs)
            {
                // The answer comes at once, whatever the timeout, where Android may wait up to
                // timeoutUs for a free buffer.
                if (_freeInputs.Count == 0) return InfoTryAgainLater;
                var index = _freeInputs.Dequeue();
                _inputBuffers[index].Clear();
                return index;
            }
        }

        public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags)
        {
            if (!_started) throw new Java.Lang.IllegalStateException("codec not started");
            lock (_freeInputs)
                _freeInputs.Enqueue(index);
        }

        public int DequeueOutputBuffer(BufferInfo info, long timeoutUs)
        {
            if (!_started) throw new Java.Lang.IllegalStateException("codec not started");
            // There is never output and never a wait, where Android returns decoded buffers and
            // may wait up to timeoutUs for one.
            return InfoTryAgainLater;
        }

        public void ReleaseOutputBuffer(int index, bool render)
        {
        }

        public sealed class BufferInfo : Java.Lang.Object
        {
            public int Offset { get; set; }
            public int Size { get; set; }
        }
    }
}
