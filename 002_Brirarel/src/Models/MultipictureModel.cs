/*
 * Keeps a set of real-time camera streams for a multi-camera view and polls them for frames.
 * StartCameras reconciles the running set with the requested cameras: it stops those no longer
 * wanted and starts new ones at their requested size and at Fps frames per second. A timer ticking
 * every 1000 / Fps ms (250 ms at the default of 4) takes a snapshot of the cameras and raises
 * FramesReceived with the frames that are ready. Cameras without a frame are checked against the 5
 * s waiting timeout and the 15 s lost-connection timeout. The camera list is guarded by
 * AndroidApplicationManager.LockObj. Frame and timeout events fire on timer threads, and
 * NoAuthorizationDetected fires on the thread that calls StartCameras.
 */
using Common.Helpers;
using Core.Helpers;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Manager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Timers;

namespace Brirarel.Models
{
    public class MultipictureModel
    {
        private const int WaitingForFrameTimeoutSec = 5;
        private const int LostConnectionTimeoutSec = 15;

        private readonly IServer _connectedServer;
        /// <summary>
        /// Serializes FetchFrames so that a slow tick is not overlapped by the next one.
        /// </summary>
        private readonly object _lockObj = new object();

        private List<ActiveCamera> _cameras;
        private Timer _fetchFramesTimer;

        public MultipictureModel(IServer connectedServer, int fps = 4)
        {
            Fps = fps;
            _connectedServer = connectedServer;
            Initialize();
        }

        public event EventHandler<MultipitureFramesEventArgs> FramesReceived;
        public event EventHandler<WaitingConnectionEventArgs> WaitingFrameTimeoutElapsed;
        public event EventHandler<LostConnectionEventArgs> LostConnectionTimeoutElapsed;
        public event EventHandler<Guid> NoAuthorizationDetected;

        public int Fps { get; }

        /// <summary>
        /// Example: with {A, B} running and {B, C} requested, A is stopped and C is started. B
        /// keeps running even if its requested resolution has changed.
        /// </summary>
        public void StartCameras(ILookup<Guid, Size> camerasWithResolution)
        {
            var neededCameras = camerasWithResolution.Select(pair => pair.Key).ToList();
            var startedCameras = _cameras.Select(camera => camera.ChannelId).ToList();
            var intersectedCameras = neededCameras.Intersect(startedCameras);

            // Lazy queries over the copied id lists, so stopping cameras below does not disturb
            // their enumeration.
            var camerasToStop = startedCameras.Where(guid => !intersectedCameras.Contains(guid));

            var camerasToStart = neededCameras
                .Where(guid => !intersectedCameras.Contains(guid))
                .ToDictionary(guid => guid, guid => camerasWithResolution[guid]);

            foreach (Guid camerasId in camerasToStop)
            {
                StopCamera(camerasId);
            }

            foreach (KeyValuePair<Guid, IEnumerable<Size>> pair in camerasToStart)
            {
                // Each lookup key has at least one size. Only the first is used when several are
                // given for one camera.
                StartCamera(pair.Key, pair.Value.First());
            }
        }

        private void StartCamera(Guid camerasId, Size resolution)
        {
            // A camera missing from the server's active channels is skipped without raising any
            // event.
            Channel camera = _connectedServer.ServerConfig.ActiveChannels.FirstOrDefault(cam => cam.CameraId == camerasId);
            if (camera == null)
            {
                return;
            }

            if (!camera.AllowedRealtime)
            {
                RaiseNoAuthorizationDetected(camerasId);
                return;
            }

            ChannelConnectionParams connParams = CreateConnectionParams(camerasId, resolution, camera);
            try
            {
                // A camera with the same id and real-time mode is already streaming, so a second
                // stream is not opened.
                ActiveCamera camAlreadyStarted = _cameras.FirstOrDefault(cam => cam.ChannelId == connParams.Id && cam.Mode == connParams.VideoMode);
                if (camAlreadyStarted != null)
                {
                    return;
                }

                ActiveCamera activeCamera = new ActiveCamera(AndroidApplicationManager.AudioPlayerKeeper, Encoding.ASCII, AndroidApplicationManager.Log, SharedLogic.SharedHttpClient);
                activeCamera.StartReceivingFrames(connParams);
                // Added only after StartReceivingFrames returns. A throw there leaves the camera
                // out of the list and is logged below.
                lock (AndroidApplicationManager.LockObj)
                {
                    _cameras.Add(activeCamera);
                }
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "b65ace8c-3633-4746-b5af-f5c17806e7f2", "StartCamera", false);
            }

            // Reached after failed or new starts alike, so the poll timer is running once any
            // start gets past the checks above.
            if (!_fetchFramesTimer.Enabled)
            {
                _fetchFramesTimer.Start();
            }
        }

        /// <summary>
        /// Builds real-time parameters for the channel: substream, the requested size, this model's
        /// Fps and no rotation, together with the channel's own server connection parameters.
        /// </summary>
        private ChannelConnectionParams CreateConnectionParams(Guid cameraId, Size resolution, Channel channel)
        {
            ChannePlayingParams channePlayingParams = new ChannePlayingParams(cameraId, VideoModeTypes.ShowRealTime);
            VideoPlayingParams videoPlayingParams = new VideoPlayingParams(StreamType.Substream, VideoStreamFormat.VideoOnDemand, new CustomSize(resolution.Width, resolution.Height), Fps, RotationMode.NoRotation);
            AudioPlayingParams audioPlayingParams = new AudioPlayingParams(false);

            return new ChannelConnectionParams(channePlayingParams, channel.GetServerConnectionParams(), videoPlayingParams, audioPlayingParams);
        }

        private void StopCamera(Guid cameraId)
        {
            lock (AndroidApplicationManager.LockObj)
            {
                // Only a real-time entry is matched. An unknown id returns without error.
                ActiveCamera activeCamera = _cameras.FirstOrDefault(cam => cam.ChannelId == cameraId && cam.Mode == VideoModeTypes.ShowRealTime);
                if (activeCamera == null)
                {
                    return;
                }

                activeCamera.StopReceivingFrames();
                _cameras.Remove(activeCamera);
            }
        }

        public void StopCameras()
        {
            _fetchFramesTimer.Stop();

            // Iterates over a copy because StopCamera removes entries from _cameras.
            foreach (ActiveCamera activeCamera in new List<ActiveCamera>(_cameras))
            {
                StopCamera(activeCamera.ChannelId);
            }

            // Also drops any entries that StopCamera did not match by id and real-time mode.
            _cameras.Clear();
        }

        private void Initialize()
        {
            _cameras = new List<ActiveCamera>();
            _fetchFramesTimer = new Timer(1000.0f / Fps);
            _fetchFramesTimer.Elapsed += (sender, args) => FetchFrames();
        }

        private void RaiseFramesReceived(MultipitureFramesEventArgs e)
        {
            FramesReceived?.Invoke(this, e);
        }

        private Dictionary<Guid, RawFrame> CreateFramesDictionary()
        {
            var frames = new Dictionary<Guid, RawFrame>();
            // Runs on the timer thread under _lockObj; the list is copied under the manager lock
            // taken by start and stop.
            List<ActiveCamera> cameras;
            lock (AndroidApplicationManager.LockObj)
            {
                // The copy keeps slow GetRawFrame calls from holding the lock that StartCamera and
                // StopCamera need.
                cameras = new List<ActiveCamera>(_cameras);
            }

            foreach (ActiveCamera camera in cameras)
            {
                Guid id = camera.ChannelId;
                RawFrame frame = camera.GetRawFrame();
                if (frame != null)
                {
                    // Add throws if two cameras share a ChannelId. FetchFrames catches the
                    // exception, and that tick sends no frames.
                    frames.Add(id, frame);
                }
                else
                {
                    // Only cameras with no frame on this tick are checked, so a camera that is
                    // delivering frames never raises a timeout.
                    CheckLastReceivedFrameTimestamp(camera);
                }
            }

            return frames;
        }

        private void CheckLastReceivedFrameTimestamp(ActiveCamera camera)
        {
            DateTime lastDraw = camera.LastDrawnFrameTime;
            // Example: a 7 s gap raises the waiting event, a 20 s gap raises lost connection, and
            // a 3 s gap raises nothing.
            double waitingTime = (DateTime.Now - lastDraw).TotalSeconds;
            // Checked first, so a long gap raises only the lost event. The event repeats on every
            // tick that finds no frame.
            if (waitingTime > LostConnectionTimeoutSec)
            {
                RaiseLostConnectionTimeoutElapsed(new LostConnectionEventArgs(camera.ChannelId));
            }
            else if (waitingTime > WaitingForFrameTimeoutSec)
            {
                RaiseWaitingFrameTimeoutElapsed(new WaitingConnectionEventArgs(camera.ChannelId));
            }
        }

        private void FetchFrames()
        {
            try
            {
                lock (_lockObj)
                {
                    Dictionary<Guid, RawFrame> frames = CreateFramesDictionary();
                    // Empty polls raise nothing, so subscribers never receive an empty frame set.
                    if (frames.Any())
                    {
                        RaiseFramesReceived(new MultipitureFramesEventArgs(frames));
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from polling or from a FramesReceived handler are logged, and the
                // timer keeps ticking.
                AndroidApplicationManager.Log?.LogError(exception, "5A1EBE1B-AE48-4CB7-B14C-2960834CE0C3", "Получение кадров в мультикартинке", false);
            }
        }

        private void RaiseWaitingFrameTimeoutElapsed(WaitingConnectionEventArgs e)
        {
            WaitingFrameTimeoutElapsed?.Invoke(this, e);
        }

        private void RaiseLostConnectionTimeoutElapsed(LostConnectionEventArgs e)
        {
            LostConnectionTimeoutElapsed?.Invoke(this, e);
        }

        private void RaiseNoAuthorizationDetected(Guid channelId)
        {
            NoAuthorizationDetected?.Invoke(this, channelId);
        }
    }
}
