/*
 * Serializable camera settings record, marked obsolete and kept for compatibility. Public fields
 * hold the stored settings, and read-only properties expose them under other names, some combined.
 * The stream helpers choose between the main and alternative stream settings by stream type and
 * fall back to fixed values for any other type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Common.Helpers;
using Core.Common.UserScenarios;


namespace Manager
{
    [Serializable]
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class Camera
    {
        public Guid Id;
        public Guid AttachedToServer;
        public string Name;
        public bool IsDisabled;
        public bool IsSoundOn;
        public bool IsPtzOn;
        public bool IsArchivingEnabled;
        public bool AllowedRealtime;
        public bool AllowedArchive;
        public VideoStreamFormat MainStreamFormat;
        public VideoStreamFormat AlternativeStreamFormat;
        public RotationMode MainStreamRotationMode;
        public RotationMode AlternativeStreamRotationMode;

        /// <summary>
        /// OptionalField lets data serialized without this field still deserialize, leaving it
        /// null.
        /// </summary>
        [OptionalField]
        public IEnumerable<UserScenario> UserScenarios;

        /// <summary>
        /// Not written when serializing, so after deserialization it holds the enum's default
        /// value.
        /// </summary>
        [NonSerialized]
        public StreamType SelectedStreamType;

        public Camera(Guid id)
        {
            Id = id;
        }

        public bool IsSoundEnabled => IsSoundOn;

        public bool IsPtzEnabled => IsPtzOn;

        public string CameraName => Name;

        public Guid CameraId => Id;

        public bool IsEnabled => !IsDisabled;

        /// <summary>
        /// The archive counts as enabled only when it is both allowed and switched on.
        /// </summary>
        public bool IsArchiveEnabled => AllowedArchive && IsArchivingEnabled;

        public IEnumerable<UserScenario> CameraUserScenarios => UserScenarios;

        public bool NeedRotateStream(StreamType streamType)
        {
            // Any stream type other than main or secondary never needs rotation.
            return streamType == StreamType.MainStream && MainStreamRotationMode != RotationMode.NoRotate ||
                   streamType == StreamType.SecondaryStream && AlternativeStreamRotationMode != RotationMode.NoRotate;
        }

        public RotationMode GetRotationMode(StreamType streamType)
        {
            switch (streamType)
            {
                case StreamType.MainStream:
                    return MainStreamRotationMode;
                case StreamType.SecondaryStream:
                    return AlternativeStreamRotationMode;
                default:
                    // Stream types other than main and secondary get no rotation.
                    return RotationMode.NoRotate;
            }
        }

        public VideoStreamFormat GetVideoStreamFormat(StreamType streamType)
        {
            switch (streamType)
            {
                case StreamType.MainStream:
                    return MainStreamFormat;
                case StreamType.SecondaryStream:
                    return AlternativeStreamFormat;
            }

            // Any stream type other than main or secondary falls back to Mjpeg.
            return VideoStreamFormat.Mjpeg;
        }
    }
}
