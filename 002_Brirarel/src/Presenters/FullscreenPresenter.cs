using System;
using System.Collections.Generic;
using System.Linq;
using Common.Helpers;
using Core.Helpers;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Localization;
using Core.Helpers.Settings;
using Core.Helpers.SharedLogic;
using Core.Helpers.Storage;
using Brirarel.Interfaces;
using Brirarel.Models;

namespace Brirarel.Presenters
{
    /// <summary>
    /// Drives the fullscreen player. It keeps the camera list, the mode and the audio, video and
    /// archive parameters, and raises VideoRequested whenever the stream must be reopened.
    /// </summary>
    public class FullscreenPresenter
    {
        private readonly IFullscreenView _view;
        private readonly IServer _server;
        private readonly HashSet<VideoStreamFormat> _availableFormats;
        private readonly int _fps; // количество кадров в секунду

        private readonly AppSettingsManager _appSettingsManager;

        //коллекция камер из выбранного представления
        private readonly List<Channel> _cameras;
        /// <summary>
        /// Last archive position. It is updated from every received frame, so speed, direction and
        /// date changes continue from where playback stands.
        /// </summary>
        private DateTime _archiveDateUtc;
        private bool _paused;

        public FullscreenPresenter(IFullscreenView view, IServer server, GridView currentView, int currentCameraIndex, DateTime archiveTimestamp,
            AppSettingsManager appSettingsManager, VideoModeTypes currentMode = VideoModeTypes.Realtime, 
            HashSet<VideoStreamFormat> availableFormats = null, int fps = 30)
        {
            _appSettingsManager = appSettingsManager;
            _view = view;
            _server = server;
            _availableFormats = availableFormats;
            _fps = fps;
            _archiveDateUtc = archiveTimestamp;

            //Если передано View- используем камеры из View.
            if (currentView == null)
            {
                // Without a grid, every active channel of the server can be browsed.
                _cameras = _server.ServerConfig.ActiveChannels.ToList();
            }
            else
            {
                _cameras = new List<Channel>();
                //Для MultipictureActivity - отображаем только те камеры, которые были активными в представлении
                foreach (var camera in currentView.Cameras.OrderBy(kvp => kvp.Key))
                {
                    var cameraId = camera.Value;
                    var targetCamera = _server.ServerConfig.ActiveChannels.FirstOrDefault(cam => cam.CameraId == cameraId);
                    if (targetCamera != null)
                    {
                        _cameras.Add(targetCamera);
                    }
                }
            }

            // Mode must be set before the parameters are built, because the stream selector
            // depends on whether archive mode is on.
            CurrentMode = currentMode;
            CurrentCameraIndex = currentCameraIndex;
            InitializeAudioAndVideoPlayingParams();

            LogVideoReceivingMetrics();
        }

        /// <summary>
        /// Индекс текущей камеры
        /// </summary>
        public int CurrentCameraIndex { get; private set; }

        /// <summary>
        /// Текущая активная камера
        /// </summary>
        public Channel CurrentCamera => GetCurrentCamera();

        /// <summary>
        /// Текущий сервер
        /// </summary>
        public IServer CurrentServer => _server;

        /// <summary>
        /// Текущий режим отображения видеопотока
        /// </summary>
        public VideoModeTypes CurrentMode { get; private set; }

        /// <summary>
        /// Текущие параметры воспроизведения аудио
        /// </summary>
        public AudioPlayingParams CurrentAudioParams { get; set; }
        
        /// <summary>
        /// Текущие параметры воспроизведения видео
        /// </summary>
        public VideoPlayingParams CurrentVideoParams { get; set; }
        /// <summary>
        /// Текущие параметры воспроизведения архива
        /// </summary>
        public ArchivePlayingParams CurrentArchiveParams { get; set; }

        /// <summary>
        /// Текущий тип видеопотока
        /// </summary>
        public StreamType CurrentStreamType { get; set; }

        public event EventHandler<VideoRequestedEventArgs> VideoRequested;

        /// <summary>
        /// Переключение отображаемой камеры
        /// </summary>
        /// <param name="cameraIndex">Индекс выбранной камеры</param>
        public void OnSwitchCamera(int cameraIndex)
        {
            CurrentCameraIndex = cameraIndex;
            InitializeAudioAndVideoPlayingParams();
            RaiseVideoRequested(new VideoRequestedEventArgs(GetConnectionParamsForCurrentCamera(), IsRealtimeAllowed()));

            LogVideoReceivingMetrics();
        }

        /// <summary>
        /// Переключение режима расширенного видеопотока
        /// </summary>
        /// <param name="mode">Режим отображения потока</param>
        public void OnSwitchMode(VideoModeTypes mode)
        {
            if (mode == CurrentMode)
            {
                return;
            }
            // Modes missing from the availability table count as available.
            bool isAvailable = GetVideoModesAvailability().GetValueOrDefault(mode, true);
            // Realtime and archive are entered even when the camera reports them unavailable; only
            // the other modes, such as PTZ, are blocked.
            bool requiredActiveChannel = mode != VideoModeTypes.Realtime && mode != VideoModeTypes.Archive;
            if (!isAvailable && requiredActiveChannel)
            {
                return;
            }

            // Переключение между PTZ и реалтаймом внутри канала не требует переинициализации параметров плеера
            var switchRealtimePtz = mode == VideoModeTypes.Ptz && CurrentMode == VideoModeTypes.Realtime
                                        || mode == VideoModeTypes.Realtime && CurrentMode == VideoModeTypes.Ptz;

            CurrentMode = mode;
            _view.SwitchVideoModeTo(CurrentMode);
            if (!switchRealtimePtz)
            {
                // Any other mode change rebuilds the player parameters and reopens the stream.
                _view.ClearChannelInfo();
                InitializeAudioAndVideoPlayingParams();
                var connectionParams = GetConnectionParamsForCurrentCamera();
                RaiseVideoRequested(new VideoRequestedEventArgs(connectionParams, IsRealtimeAllowed()));
            }
        }

        /// <summary>
        /// Вызывается после окончания/отмены выбора типа видеопотока
        /// </summary>
        public void OnStreamTypeChanged()
        {
            InitializeAudioAndVideoPlayingParams();
            RaiseVideoRequested(new VideoRequestedEventArgs(GetConnectionParamsForCurrentCamera(), IsRealtimeAllowed()));

            LogVideoReceivingMetrics();
        }

        /// <summary>
        /// Вызывается после окончания/отмены выбора скорости проигрывания архива
        /// </summary>
        /// <param name="speed"></param>
        public void OnArchiveSpeedChanged(ArchiveSpeedValue speed)
        {
            //проверяем, что выбрана та же скорость
            if (speed == CurrentArchiveParams.Speed)
            {
                return;
            }

            // The current archive position is kept, so a speed change does not jump back to the
            // initial start time.
            CurrentArchiveParams = new ArchivePlayingParams(
                _archiveDateUtc, speed, CurrentArchiveParams.IsArchiveForward);
            RaiseVideoRequested(new VideoRequestedEventArgs(GetConnectionParamsForCurrentCamera(), IsRealtimeAllowed()));
        }

        /// <summary>
        /// При нажатии на кнопку 'Назад'
        /// </summary>
        public void OnBackwardCommand()
        {
            OnArchiveDirectionChanged(isForward: false);
            // The pause flag is cleared only after the direction call. While it is still set,
            // pressing the already active direction resumes playback instead of being ignored.
            _paused = false;

        }

        /// <summary>
        /// При нажатии на кнопку 'Вперед'
        /// </summary>
        public void OnForwardCommand()
        {
            OnArchiveDirectionChanged(isForward: true);
            _paused = false;
        }

        /// <summary>
        /// При нажатии кнопки 'Пауза' на клиенте
        /// </summary>
        public void OnPauseCommand()
        {
            if (_paused)
            {
                return;
            }
            // Pause only records the state and raises no request; the next direction press resumes
            // playback.
            _paused = true;
        }

        /// <summary>
        /// Вызывается после окончания/отмены выбора даты проигрывания архива
        /// </summary>
        /// <param name="date">Новое время воспроизведения</param>
        public void OnArchiveDateChanged(DateTime date)
        {
            //проверяем, что новое время отличается от предыдущего
            if (date == _archiveDateUtc)
            {
                return;
            }

            _archiveDateUtc = date;
            CurrentArchiveParams = new ArchivePlayingParams(
                _archiveDateUtc, CurrentArchiveParams.Speed, CurrentArchiveParams.IsArchiveForward);
            RaiseVideoRequested(new VideoRequestedEventArgs(GetConnectionParamsForCurrentCamera(), IsRealtimeAllowed()));
        }

        public ChannelConnectionParams GetConnectionParamsForCurrentCamera()
        {
            if (CurrentCamera == null)
            {
                return null;
            }

            //Если режим не задан - включаем реалтайм
            var mode = CurrentMode == default(VideoModeTypes) ? VideoModeTypes.Realtime : CurrentMode;
            var channeParams = new ChannePlayingParams(CurrentCamera.CameraId, mode);
            ServerConnectionParams serverParams = CurrentCamera.GetServerConnectionParams();
            if (CurrentMode == VideoModeTypes.Archive)
            {
                //если не было воспроизведения видеопотока (садится батарея), то 
                // при попытке переключить на архив выдается следующее исключение
                // System.NullReferenceException: Object reference not set to an instance of an object
                if (CurrentArchiveParams == null)
                {
                    // Fallback: play forward at x10 from the stored archive time.
                    CurrentArchiveParams = new ArchivePlayingParams(
                        _archiveDateUtc, ArchiveSpeedValue.x10, true);
                }
                // From the last frame's time: play after pause, and any restart, go on where playback stands.
                CurrentArchiveParams = new ArchivePlayingParams(_archiveDateUtc, CurrentArchiveParams.Speed, CurrentArchiveParams.IsArchiveForward);
                return new ArchiveConnectionParams(channeParams, serverParams, CurrentVideoParams, CurrentAudioParams, 
                    CurrentArchiveParams);
            }

            return new ChannelConnectionParams(channeParams, serverParams, CurrentVideoParams, CurrentAudioParams)
            {
                Name = CurrentCamera.Name
            };
        }

        // вызывается при получении очередного кадра
        public void OnFrameReceived(DateTime time)
        {
            // Remembering the frame time lets later direction, speed or date changes continue from
            // the displayed moment.
            _archiveDateUtc = time;
            // Shown in local time as day.month.two-digit year and 24-hour time, e.g. 05.03.21
            // 14:07:09.
            var str = LocalizationResource.Archive + " " + time.ToLocalTime().ToString("dd.MM.yy HH:mm:ss");
            _view.SetTimeInfo(str);
        }

        public bool IsRealtimeAllowed()
        {
            // When the camera index is out of range, CurrentCamera is null after the error dialog
            // and realtime is reported as not allowed.
            return this.CurrentCamera?.AllowedRealtime ?? false;
        }

        public bool IsArchiveAllowed()
        {
            return this.CurrentCamera.IsArchiveEnabled;
        }

        /// <summary>
        /// Maps the stored quality choice to the frame size requested from the server. Maxres and
        /// unknown values use the device screen size.
        /// </summary>
        private CustomSize GetActualVideoStreamResolution(StreamType requestedStreamQuality)
        {
            switch (requestedStreamQuality)
            {
                case StreamType.highres:
                    return new CustomSize(_server.ServerConfig.HighResolution.Width,
                        _server.ServerConfig.HighResolution.Height);
                case StreamType.midres:
                case StreamType.autoqua: // пока автоматический выбор качества видео использует среднее
                    return new CustomSize(_server.ServerConfig.MiddleResolution.Width,
                        _server.ServerConfig.MiddleResolution.Height);
                case StreamType.maxres:
                default:
                    return _view.GetScreenSize();
            }
        }

        /// <summary>
        /// Rebuilds the stream, audio and video parameters for the current camera and mode. Without
        /// a camera the old values stay.
        /// </summary>
        private void InitializeAudioAndVideoPlayingParams()
        {
            var streamSelector = GetStreamSelectorForCurrentCamera();
            if (streamSelector == null)
            {
                return;
            }

            var settings = _appSettingsManager.GetVideoSettings();
            var videoSize = GetActualVideoStreamResolution(settings.LastSelectedStreamType);
            var streamInfo = streamSelector.SelectStreamForStreamType(settings.LastSelectedStreamType);
            CurrentStreamType = streamInfo.Type;
            //настройки звука получаются после переключения камеры
            CurrentAudioParams = new AudioPlayingParams(CurrentCamera.IsSoundEnabled);
            CurrentVideoParams = new VideoPlayingParams(streamInfo.Type, streamInfo.Format, videoSize, _fps);
            _view.ClearChannelInfo();
        }

        /// <summary>
        /// Если тыщкнули на уже выставленную кнопку перемотки назад или вперед, 
        /// то воспроизведение архива возобновляется
        /// </summary>
        /// <param name="isForward">Направление воспроизведения</param>
        private void OnArchiveDirectionChanged(bool isForward)
        {
            // Choosing the same direction while playing is ignored. While paused, it sends the
            // request again and resumes playback.
            if (isForward == CurrentArchiveParams.IsArchiveForward && !_paused)
            {
                return;
            }

            CurrentArchiveParams = new ArchivePlayingParams(
                _archiveDateUtc, CurrentArchiveParams.Speed, isForward);
            RaiseVideoRequested(new VideoRequestedEventArgs(GetConnectionParamsForCurrentCamera(), IsRealtimeAllowed()));
        }

        private Dictionary<VideoModeTypes, bool> GetVideoModesAvailability()
        {
            Channel currentCamera = CurrentCamera;
            return new Dictionary<VideoModeTypes, bool>
            {
                {VideoModeTypes.Archive, currentCamera?.IsArchiveEnabled ?? false},
                {VideoModeTypes.Realtime, currentCamera?.AllowedRealtime ?? false},
                {VideoModeTypes.Ptz, currentCamera?.IsPtzEnabled ?? false},
            };
        }

        private VideoStreamSelector GetStreamSelectorForCurrentCamera()
        {
            var camera = GetCurrentCamera();
            return camera == null 
                ? null 
                : new VideoStreamSelector(camera.MainStreamFormat, camera.AlternativeStreamFormat, _availableFormats, true, isArchiveMode: CurrentMode == VideoModeTypes.Archive);
        }

        /// <summary>
        /// An out-of-range index shows an error dialog and yields null. Every read of CurrentCamera
        /// can show it again.
        /// </summary>
        private Channel GetCurrentCamera()
        {
            if (CurrentCameraIndex >= 0 && CurrentCameraIndex < _cameras.Count)
            {
                return _cameras[CurrentCameraIndex];
            }
            _view.ShowErrorDialog(LocalizationResource.CameraNotFound, true);
            return null;
        }

        private void RaiseVideoRequested(VideoRequestedEventArgs e)
        {
            // Without a camera there is nothing to play; its error dialog is already shown.
            if (e?.ChannelConnectionParams == null)
            {
                return;
            }
            VideoRequested?.Invoke(this, e);
        }

        private void LogVideoReceivingMetrics()
        {
            // Video parameters may still be null if no camera was found, so the quality and codec
            // values are then null.
            var paramsForReport = new Dictionary<string, string>
            {
                {Resources.Loc.Localization.Resources.LogParams_ServerType, CurrentServer.ServerType.GetDescription()},
                {Resources.Loc.Localization.Resources.LogParams_VideoQuality, CurrentVideoParams?.VideoStreamType.GetDescription()},
                {Resources.Loc.Localization.Resources.LogParams_VideoStreamCodec, CurrentVideoParams?.VideoFormat.GetDescription()}
            };
            YandexMetricaReporter.ReportEvent(Resources.Loc.Localization.Resources.LogClick_VideoStream, paramsForReport);
        }
    }
}
