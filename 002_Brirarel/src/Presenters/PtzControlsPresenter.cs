/*
 * Connects a PTZ view to a camera's pan-tilt-zoom control. The constructor builds a requester for
 * the channel from the connection parameters and wraps it in a controller, and the On methods
 * forward user gestures to that controller. The requester reports capabilities and presets through
 * events. Their handlers show toolbar buttons and build the joystick and zoom slider, so those
 * controls appear only after the events fire.
 */
using System;
using System.Drawing;
using Common.Helpers;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Logging;
using Core.Helpers.Ptz;
using Core.Helpers.Util;
using Brirarel.Controllers;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.Network;
using Brirarel.Util;

namespace Brirarel.Presenters
{
    public class PtzControlsPresenter
    {
        private readonly IPtzView _ptzView;
        private readonly PtzRequester _ptzRequester;
        private readonly PtzController _controller; 

        public PtzControlsPresenter(IPtzView ptzView, ChannelConnectionParams connectionParams, ILogger logger)
        {
            _ptzView = ptzView;

            ServerConnectionParams serverConnectionParams = connectionParams.ServerParams;
            ChannePlayingParams channelParams = connectionParams.ChannelParams;
            // Two separate clients are created, each gating its own downloads one at a time, so
            // requests sent through one never queue behind the other.
            var webClient = new AndroidWebClient();
            var pollWebClient = new AndroidWebClient();
            IThreadPool threadPool = new AndroidThreadPool();
            _ptzRequester = new PtzRequester(serverConnectionParams, channelParams.ChannelId, logger, pollWebClient, webClient, threadPool);
            _ptzRequester.GotPtzCaps += PtzRequesterOnGotPtzCaps;
            _ptzRequester.GotPtzPresets += PtzRequesterOnGotPtzPresets;
            _controller = new PtzController(_ptzRequester);
        }

        public void OnGoToPreset(int presetIndex)
        {
            _controller.GoToPreset(presetIndex);
        }

        public void OnShowPresets()
        {
            _ptzView.ShowPresets(_ptzRequester.Presets);
        }

        public void OnJoystickMoved(Point point)
        {
            _controller.StartMove(point.X, point.Y);
        }

        public void OnManipulatorStopped()
        {
            _controller.StopPtz();
        }

        public void OnContiniousZoom(Point point)
        {
            // Only the vertical offset of the touch point drives continuous zoom.
            _controller.StartZoom(point.Y);
        }

        public void OnStepZoom(bool zoomIn)
        {
            _controller.StepZoom(zoomIn);
        }

        public void OnFocusNear()
        {
            // Near and far use the same speed and stop timeout and differ only in the direction
            // flag.
            _controller.FocusChange(true, speed: 25, stopTimeOut: 300);
        }

        public void OnFocusFar()
        {
            _controller.FocusChange(false, speed: 25, stopTimeOut: 300);
        }

        public void OnAutoFocus()
        {
            _controller.AutoFocus();
        }

        public void OnGoHome()
        {
            _controller.GoHome();
        }

        public void OnToggleMoveToMode()
        {
            _ptzView.ToggleMoveToMode();
        }

        public void OnMoveTo(Point touchPosition, Size videoDisplaySize)
        {
            // The touch position becomes a fraction of the displayed video. For example, (320,
            // 180) on a 640×360 display gives (0.5, 0.5), so the controller gets coordinates that
            // do not depend on display size.
            float normalizeX = (float)touchPosition.X / videoDisplaySize.Width;
            float normalizeY = (float)touchPosition.Y / videoDisplaySize.Height;

            _controller.MoveTo(normalizeX, normalizeY);
        }

        private void PtzRequesterOnGotPtzPresets(object sender, EventArgs eventArgs)
        {
            // The presets button is shown once presets arrive. OnShowPresets then reads the
            // requester's current list.
            _ptzView.SetToolbarButtonVisibility(ToolbarButtonType.PresetsButton, isVisible: true);
        }

        private void PtzRequesterOnGotPtzCaps(object sender, EventArgs eventArgs)
        {
            var capabilities = _ptzRequester.PtzCapabilities;
            // Without capabilities, the toolbar and manipulators stay as they are.
            if (capabilities == null)
            {
                return;
            }
            _ptzView.SetToolbarButtonVisibility(ToolbarButtonType.MoveToButton, capabilities.MoveToSupports);
            _ptzView.SetToolbarButtonVisibility(ToolbarButtonType.GoHomeButton, capabilities.HomePositionSupports);
            _ptzView.SetToolbarButtonVisibility(ToolbarButtonType.FocusAutoButton, capabilities.AutoFocusSupports);
            // The near and far buttons both follow manual focus support.
            _ptzView.SetToolbarButtonVisibility(ToolbarButtonType.FocusNearButton, capabilities.ManualFocusSupports);
            _ptzView.SetToolbarButtonVisibility(ToolbarButtonType.FocusFarButton, capabilities.ManualFocusSupports);

            // The discrete flags are the negation of the continuous-support flags, so a camera
            // lacking continuous movement or zoom gets step controls.
            var creationParams = new ManipulatorCreationParams(
                capabilities.SupportMoving,                             // показывать ли pitch / yaw контролы
                capabilities.ZoomSupports,                              // показывать ли zoom контрол
                !capabilities.ContiniousMovingSupports,                 // камера поддерживает только дискретный PTZ? (в отличии от непрерывного)
                capabilities.SupportDiagonalMoving,                     // пока камера едет, разрешаем так же управление диагональю
                !capabilities.ContiniousZoomSupports                    // поддерживает ли камера дискретный зум
            );

            _ptzView.ShowJoystick(creationParams);
            _ptzView.ShowSlider(creationParams);            
        }
    }
}
