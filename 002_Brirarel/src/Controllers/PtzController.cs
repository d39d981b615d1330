/*
 * Forwards pan, tilt, zoom, focus and preset commands to a PtzRequester, adding fixed values:
 * every zoom passes 400 as the requester's second argument, step zoom uses a speed of 35, and
 * focus changes default to speed 25 and timeout 300.
 */
using Core.Helpers.Ptz;

namespace Brirarel.Controllers
{
    public class PtzController
    {
        private readonly PtzRequester _ptzRequester;
        private const int StepZoomConstSpeed = 35;

        public PtzController(PtzRequester ptzRequester)
        {
            _ptzRequester = ptzRequester;
        }

        public void StartZoom(int speed)
        {
            _ptzRequester.StartZoom(speed, 400);
        }

        public void StepZoom(bool zoomIn)
        {
            // Zoom in maps to +35 and zoom out to -35.
            StartZoom(zoomIn ? StepZoomConstSpeed : -StepZoomConstSpeed);
        }

        public void MoveTo(double pX, double pY)
        {
            _ptzRequester.MoveTo(pX, pY);
        }

        public void GoHome()
        {
            _ptzRequester.GoHome();
        }

        public void AutoFocus()
        {
            _ptzRequester.SetAutoFocus();
        }

        public void FocusChange(bool focusNear, int speed = 25, int stopTimeOut = 300)
        {
            // Focus near sends the speed as positive and focus far as negative.
            _ptzRequester.StartChangeFocus(focusNear ? speed : -speed, stopTimeOut);
        }

        public void StartMove(int pan, int tilt)
        {
            _ptzRequester.StartMove(pan, tilt);
        }

        public void StopPtz()
        {
            _ptzRequester.Stop();
        }

        public void GoToPreset(int index)
        {
            _ptzRequester.GoToPreset(index);
        }

    }
}
