/*
 * Base for the codec-specific controllers. It holds the camera, connection parameters and
 * no-connection checker that they share, and raises player-state and frame-metadata events for
 * them. Subclasses implement Play and Stop and call the protected raise helpers from their own
 * handlers.
 */
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Util;
using Core.Helpers.VideoPlayer;
using Brirarel.Models;
using Manager;
using Common.Helpers;
using Core.Helpers;
using System;
using System.Text;

namespace Brirarel.VideoPlayer
{
    public abstract class PlayerController
    {
        public event EventHandler<PlayerState> PlayerStateChanged;
        public event EventHandler<FrameMetaInfoEventArgs> FrameReceived;

        protected ActiveCamera Camera;
        protected ChannelConnectionParams ConnectionParams;
        protected NoConnectionChecker NoConnectionChecker;

        public abstract void Play(ChannelConnectionParams connectionParams);
        public abstract void Stop();

        /// <summary>
        /// Creates the camera on first use and starts it with ConnectionParams, so ConnectionParams
        /// must be set first. Any exception is logged and swallowed, so the caller gets no sign
        /// that the start failed.
        /// </summary>
        public void StartCamera()
        {
            try
            {
                if (Camera == null)
                {
                    Camera = new ActiveCamera(AndroidApplicationManager.AudioPlayerKeeper,
                        Encoding.ASCII, AndroidApplicationManager.Log, SharedLogic.SharedHttpClient);
                }
                Camera.StartReceivingFrames(ConnectionParams);
            }
            catch (Exception exception)
            {
                AndroidApplicationManager.Log.LogError(exception,
                    "b65ace8c-3633-4746-b5af-f5c17806e7f2", "StartCamera");
            }
        }
        
        public void StopCamera()
        {
            // Does nothing when no camera has been created.
            Camera?.StopReceivingFrames();
        }

        protected void RaisePlayerStateChanged(PlayerState newState)
        {
            PlayerStateChanged?.Invoke(this, newState);
        }

        /// <summary>
        /// Raised with this controller as sender, so listeners can tell which player sent it.
        /// </summary>
        protected void RaiseFrameReceived(FrameMetaInfoEventArgs args)
        {
            FrameReceived?.Invoke(this, args);
        }
    }
}
