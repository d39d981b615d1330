// Stand-in for the PTZ head of a camera behind a video-surveillance server: the /ptz commands the
// client's PtzRequester sends, answered from the channel's PTZ settings, the head's position
// kept between them.
using System.Globalization;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace VideoServer
{
    public sealed class PtzCamera
    {
        /// <summary>
        /// The client's PtzCapabilities fields, in its order, without their "Supports" ending.
        /// </summary>
        private static readonly string[] CapabilityNames =
        {
            "HomePosition", "MoveTo", "AreaZoom", "Zoom", "ContiniousZoom", "AbsoluteZoom", "MaxMinZoom", "AutoFocus",
            "ManualFocus", "ContiniousFocus", "AutoIris", "ManualIris", "InfraredLight", "WipersControl", "WasherControl"
        };

        private static readonly string[] Directions = { "Left", "Top", "Right", "Bottom", "LeftTop", "RightTop", "RightBottom", "LeftBottom" };

        // Speeds are -100..100: at 100 the head turns 50 degrees, zooms 5x and focuses 100 steps a
        // second. A step of 50 turns 10 degrees, a zoom step of 35 adds 1x.
        private const double DegreesPerSpeed = 0.5;
        private const double ZoomPerSpeed = 0.05;
        private const double FocusPerSpeed = 1;

        private readonly PtzSettings _settings;
        private readonly object _lock = new object();

        private double _pan;
        private double _tilt;
        private double _zoom;
        private double _focus = 50;
        private bool _autoFocus = true;
        private string _preset;
        private double _panSpeed;
        private double _tiltSpeed;
        private double _zoomSpeed;
        private double _focusSpeed;
        private DateTime _zoomUntil;
        private DateTime _focusUntil;
        private DateTime _updated = DateTime.UtcNow;

        public PtzCamera(PtzSettings settings)
        {
            _settings = settings;
            SetPosition(settings.Home);
        }

        /// <summary>
        /// Runs a command on the head as it stands at that moment. The capabilities and presets
        /// are XML as the client deserializes them; every other command answers with the position
        /// it leaves the head in, or 400 when the head can't do it.
        /// </summary>
        public (int Status, string Text) Execute(IQueryCollection query, DateTime now)
        {
            lock (_lock)
            {
                Advance(now);
                switch (query["command"].ToString())
                {
                    case "getcapabilities":
                        return (200, Capabilities());
                    case "getpresets":
                        return (200, new XElement("ArrayOfString", _settings.Presets.Select(p => new XElement("string", p.Name))).ToString());
                    case "move" when Number(query, "panstep") is double pan && Number(query, "tiltstep") is double tilt
                                     && MayMove(_settings.StepMoves, pan, tilt):
                        Turn(pan * 10 / 50, tilt * 10 / 50);
                        break;
                    case "startmove" when Number(query, "panspeed") is double pan && Number(query, "tiltspeed") is double tilt
                                          && MayMove(_settings.ContinuousMoves, pan, tilt):
                        _panSpeed = Math.Clamp(pan, -100, 100);
                        _tiltSpeed = Math.Clamp(tilt, -100, 100);
                        _preset = null;
                        break;
                    case "zoom" when _settings.Can("Zoom") && Number(query, "zoomstep") is double step:
                        _zoom = Math.Clamp(_zoom + step / 35, 1, 20);
                        break;
                    case "startzoom" when _settings.Can("ContiniousZoom") && Number(query, "speed") is double speed
                                          && Number(query, "stoptimeout") is double timeout:
                        _zoomSpeed = Math.Clamp(speed, -100, 100);
                        _zoomUntil = now.AddMilliseconds(timeout);
                        break;
                    case "startchangefocus" when (_settings.Can("ContiniousFocus") || _settings.Can("ManualFocus"))
                                                 && Number(query, "speed") is double speed && Number(query, "stoptimeout") is double timeout:
                        _autoFocus = false;
                        _focusSpeed = Math.Clamp(speed, -100, 100);
                        _focusUntil = now.AddMilliseconds(timeout);
                        break;
                    case "setautofocus" when _settings.Can("AutoFocus"):
                        _autoFocus = true;
                        _focusSpeed = 0;
                        break;
                    case "stop":
                        _panSpeed = _tiltSpeed = _zoomSpeed = _focusSpeed = 0;
                        break;
                    case "gohome" when _settings.Can("HomePosition"):
                        SetPosition(_settings.Home);
                        break;
                    case "gotopreset" when Number(query, "presetindex") is double index && index >= 0 && index < _settings.Presets.Count:
                        SetPosition(_settings.Presets[(int)index]);
                        break;
                    case "moveto" when _settings.Can("MoveTo") && Number(query, "x") is double x && Number(query, "y") is double y
                                       && Number(query, "width") is double width && Number(query, "height") is double height
                                       && width > 0 && height > 0:
                        // The point becomes the picture's centre; the picture spans 60 by 34
                        // degrees at 1x.
                        Turn((x / width - 0.5) * 60 / _zoom, (0.5 - y / height) * 34 / _zoom);
                        break;
                    default:
                        return (400, "Unknown request");
                }
                return (200, State());
            }
        }

        /// <summary>
        /// The head's position at that moment, as the commands answer it; for tests to read.
        /// </summary>
        public string StateAt(DateTime now)
        {
            lock (_lock)
            {
                Advance(now);
                return State();
            }
        }

        private string Capabilities()
        {
            var caps = new XElement("PtzCapabilities",
                CapabilityNames.Select(name => new XElement(name + "Supports", _settings.Can(name) ? "true" : "false")),
                new XElement("SupportedStepMoveDirections", _settings.StepMoves),
                new XElement("SupportedContiniousMoveDirections", _settings.ContinuousMoves));
            var resolution = new XElement("Resolution", new XElement("Width", _settings.Width), new XElement("Height", _settings.Height));
            return new XElement("CameraCapabilities", caps, resolution).ToString();
        }

        private string State()
        {
            return new XElement("PtzState",
                new XAttribute("Pan", Math.Round(_pan, 2)),
                new XAttribute("Tilt", Math.Round(_tilt, 2)),
                new XAttribute("Zoom", Math.Round(_zoom, 2)),
                new XAttribute("Focus", Math.Round(_focus, 2)),
                new XAttribute("AutoFocus", _autoFocus ? "true" : "false"),
                new XAttribute("Preset", _preset ?? string.Empty),
                new XAttribute("Moving", _panSpeed != 0 || _tiltSpeed != 0 ? "true" : "false")).ToString();
        }

        /// <summary>
        /// Moves the head on for the time since the last command: turning until stopped, zooming
        /// and focusing until stopped or their stop timeout.
        /// </summary>
        private void Advance(DateTime now)
        {
            var seconds = (now - _updated).TotalSeconds;
            _updated = now;
            Turn(_panSpeed * DegreesPerSpeed * seconds, _tiltSpeed * DegreesPerSpeed * seconds);
            _zoom = Math.Clamp(_zoom + _zoomSpeed * ZoomPerSpeed * Math.Min(seconds, Math.Max(0, (_zoomUntil - now).TotalSeconds + seconds)), 1, 20);
            _focus = Math.Clamp(_focus + _focusSpeed * FocusPerSpeed * Math.Min(seconds, Math.Max(0, (_focusUntil - now).TotalSeconds + seconds)), 0, 100);
            if (now >= _zoomUntil)
            {
                _zoomSpeed = 0;
            }
            if (now >= _focusUntil)
            {
                _focusSpeed = 0;
            }
        }

        private void Turn(double pan, double tilt)
        {
            if (pan == 0 && tilt == 0)
            {
                return;
            }
            _pan = ((_pan + pan) % 360 + 540) % 360 - 180;
            _tilt = Math.Clamp(_tilt + tilt, -90, 90);
            _preset = null;
        }

        private void SetPosition(PtzPosition position)
        {
            _pan = position.Pan;
            _tilt = position.Tilt;
            _zoom = Math.Max(1, position.Zoom);
            _panSpeed = _tiltSpeed = _zoomSpeed = 0;
            _preset = position.Name;
        }

        /// <summary>
        /// Whether the named directions (space-separated; Diagonal, Any and None as the client's
        /// enum composes them) include the way pan and tilt point; up is a positive tilt.
        /// </summary>
        private static bool MayMove(string supported, double pan, double tilt)
        {
            if (pan == 0 && tilt == 0)
            {
                return true;
            }
            var horizontal = pan < 0 ? "Left" : pan > 0 ? "Right" : "";
            var vertical = tilt > 0 ? "Top" : tilt < 0 ? "Bottom" : "";
            var wanted = horizontal + vertical;
            var names = supported.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(n => n == "Any" ? Directions : n == "Diagonal" ? Directions.Skip(4) : new[] { n });
            return names.Contains(wanted);
        }

        private static double? Number(IQueryCollection query, string name)
        {
            return double.TryParse(query[name], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;
        }
    }
}
