using System;
using System.Globalization;
using Core.Helpers.ConnectionParameters;

namespace Common.Helpers
{
    public class ArchiveConnectionParams : ChannelConnectionParams
    {
        public readonly ArchivePlayingParams ArchivePlayingParams;
        private const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";

        /// <summary>
        /// Конструктор для данных для создниае корректного URL-запроса.
        /// </summary>
        /// <param name="channelParams" >Параметры канала с данными.</param>
        /// <param name="serverParams" >Параметры сервера с данными.</param>
        /// <param name="videoParams" >Параметры содержащие информацию о качестве передачи видео изображения.</param>
        /// <param name="soundParams" >Параметры включения звука от камеры.</param>
        /// <param name="archiveParams" >Параметры включения асрхива в камере.</param>
        public ArchiveConnectionParams(
            ChannePlayingParams channelParams,
            ServerConnectionParams serverParams, 
            VideoPlayingParams videoParams,
            AudioPlayingParams soundParams, 
            ArchivePlayingParams archiveParams)
            : base(channelParams, serverParams, videoParams, soundParams)
        {
            ArchivePlayingParams = archiveParams;
        }

        public DateTime StartTime
        {
            get
            {
                return ArchivePlayingParams.StartTime;
            }
        }

        public ArchiveSpeedValue Speed
        {
            get
            {
                return ArchivePlayingParams.Speed;
            }
        }

        public bool IsArchiveForward
        {
            get
            {
                return ArchivePlayingParams.IsArchiveForward;
            }
        }

        /// <param name="requestType">Тип запроса к серверу. В большинстве случаев будет videodata.</param>
        protected override string CreateQuery(string requestType)
        {
            var uType = ServerParams.GetUserType();
            string query = $"{ServerParams.Url}/{requestType}?" +
                    $"mode=archive&" +
                    $"startTime={ArchivePlayingParams.StartTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture)}&" +
                    $"speed={ArchivePlayingParams.GetSpeedAsString()}&" +
                    $"channelid={Id}&usertype={uType}&" +
                    $"resolutionX={FrameSize.Width}&resolutionY={FrameSize.Height}&fps={Fps}&isForward={ArchivePlayingParams.IsArchiveForward}";
            // Включим звук, если это нормальная скорость воспроизведения.
            if (ArchivePlayingParams.Speed == ArchiveSpeedValue.Speed1 && IsSoundSupport == true)
            {
                query += "&sound=on&soundformat=g711u";
            }
            return query;
        }
    }

    public class ArchivePlayingParams
    {
        public DateTime StartTime { get; }
        public bool IsArchiveForward { get; }
        public ArchiveSpeedValue Speed { get; }

        public ArchivePlayingParams(DateTime startTime, ArchiveSpeedValue archiveSpeed, bool isArchiveForward)
        {
            StartTime = startTime;
            Speed = archiveSpeed;
            IsArchiveForward = isArchiveForward;
        }

        public string GetSpeedAsString()
        {
            return ArchiveHelper.SpeedValue(Speed).ToString(CultureInfo.InvariantCulture);
        }
    }
}
