/*
 * Sends PTZ commands for one camera channel to a server as HTTP GETs. Login, password, user type
 * and channel id travel in the query string of a base URL built once in the constructor.
 * Construction at once requests capabilities; that completion raises GotPtzCaps and starts a
 * presets request, which raises GotPtzPresets. Move, zoom and focus go through StartNewRequest,
 * which lets only one such command be outstanding, tracked in the shared _state. Go-home, preset,
 * autofocus, move-to and stop requests are sent directly. Both downloads retry after two seconds
 * on an empty reply or one containing "timeout".
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Util;
using DownloadStringCompletedEventArgs = Core.Helpers.Network.DownloadStringCompletedEventArgs;

namespace Core.Helpers.Ptz
{
    public class PtzRequester
    {
        /// <summary>
        /// The handlers are attached before GetCaps starts the first download, so its completion is
        /// seen. Credentials are URI-escaped and null becomes empty; for example, the password
        /// "a&amp;b" becomes "a%26b" and stays one query value.
        /// </summary>
        public PtzRequester(ServerConnectionParams serverConnectionParams, Guid channelId, ILogger logger, IWebClient presetsLoader, IWebClient capabilitiesLoader, IThreadPool threadPool)
        {
            _ptzCapabilitiesLoader = capabilitiesLoader;
            _threadPool = threadPool;
            _ptzPresetsLoader = presetsLoader;
            _logger = logger;
            _ptzCapabilitiesLoader.DownloadStringCompleted += OnDownloadCapsStringCompleted;
            _ptzPresetsLoader.DownloadStringCompleted += OnDownloadPresetsStringCompleted;
            var userType = serverConnectionParams.GetUserType();
            var connectionUrl = serverConnectionParams.Url;
            var login = Uri.EscapeDataString(serverConnectionParams.User ?? string.Empty);
            var encodedPass = Uri.EscapeDataString(serverConnectionParams.Password ?? string.Empty);
            _url = $"{connectionUrl}/ptz?login={login}&password={encodedPass}&usertype={userType}&channelid={channelId}";
            GetCaps();
        }

        public PtzCapabilities PtzCapabilities { get; private set; }
        public string[] Presets { get; private set; }

        /// <summary>
        /// Frame size from the capabilities reply; both stay 0 until a reply that has a Resolution
        /// arrives.
        /// </summary>
        protected int Height { get; private set; }
        protected int Width { get; private set; }
        public event EventHandler<EventArgs> GotPtzCaps;
        public event EventHandler<EventArgs> GotPtzPresets;

        /// <summary>
        /// Does nothing until capabilities have loaded. A camera with no continuous directions gets
        /// a stepped move, otherwise a speed-based startmove; for example, pan 5 and tilt -3 append
        /// "&amp;command=startmove&amp;tiltspeed=-3&amp;panspeed=5".
        /// </summary>
        public void StartMove(int pan, int tilt)
        {
            if (PtzCapabilities == null)
            {
                return;
            }
            bool intervalMoveMode = PtzCapabilities.SupportedContiniousMoveDirections == PanTiltDirection.None;
            var requestUri = _url + (intervalMoveMode ? $"&command=move&tiltstep={tilt}&panstep={pan}" : $"&command=startmove&tiltspeed={tilt}&panspeed={pan}");
            StartNewRequest(requestUri);
        }

        /// <summary>
        /// Continuous-zoom cameras get startzoom with the speed and a stop timeout (400 by
        /// default); other cameras get a single zoom step whose size is the speed value.
        /// </summary>
        public void StartZoom(int speed, int stopTimeOut = 400)
        {
            if (PtzCapabilities == null)
            {
                return;
            }
            var requestUri = _url + (PtzCapabilities.ContiniousZoomSupports
                       ? $"&command=startzoom&speed={speed}&stoptimeout={stopTimeOut}"
                       : $"&command=zoom&zoomstep={speed}");
            StartNewRequest(requestUri);
        }

        /// <summary>
        /// Does not wait for capabilities, but still passes through the one-outstanding-command
        /// gate.
        /// </summary>
        public void StartChangeFocus(int speed, int stopTimeOut)
        {
            var requestUri = _url + $"&command=startchangefocus&speed={speed}&stoptimeout={stopTimeOut}";

            StartNewRequest(requestUri);
        }

        /// <summary>
        /// Sends the stop URL of the latest gated command. If none has been started, _state is
        /// null, and the exception this causes is caught and logged in SendPtzCommandStop.
        /// </summary>
        public void Stop()
        {
            SendPtzCommandStop(_state);
        }

        /// <summary>
        /// These direct commands skip the gate, and SetAutoFocus and GoHome also skip the
        /// capability check. They pass the WebRequest itself as callback state, so OnGetResponse
        /// closes the response without touching _state.
        /// </summary>
        public void SetAutoFocus()
        {
            var requestUri = _url + $"&command=setautofocus";
            var req = WebRequest.Create(requestUri);
            req.BeginGetResponse(OnGetResponse, req);
        }

        public void GoHome()
        {
            var requestUri = _url + "&command=gohome";
            var req = WebRequest.Create(requestUri);
            req.BeginGetResponse(OnGetResponse, req);
        }

        public void GoToPreset(int presetIndex)
        {
            var requestUri = _url + "&command=gotopreset&presetindex=" + presetIndex;
            var req = WebRequest.Create(requestUri);
            req.BeginGetResponse(OnGetResponse, req);
        }

        /// <summary>
        /// pX and pY are fractions of the frame, scaled and truncated to pixels; for example, pX
        /// 0.5 with Width 1920 gives x 960. With no resolution received, Width and Height are 0 and
        /// every point maps to 0,0.
        /// </summary>
        public void MoveTo(double pX, double pY)
        {
            if (PtzCapabilities == null || !PtzCapabilities.MoveToSupports)
            {
                return;
            }
            int x = (int)(pX * Width);
            int y = (int)(pY * Height);
            string l_strRequest = _url + "&command=moveto&x=" + x + "&y=" + y
                                       + "&width=" + Width + "&height=" + Height;
            var req = WebRequest.Create(l_strRequest);
            req.BeginGetResponse(OnGetResponse, req);

        }

        public void StopRequestPtzCapabilities()
        {
            _ptzCapabilitiesLoader.Cancel();
            _ptzPresetsLoader.Cancel();
        }

        private void GetCaps()
        {
            // The random GUID makes every request URL distinct.
            string uri = _url + $"&command=getcapabilities&random={Guid.NewGuid().ToString()}";
            StopRequestPtzCapabilities();
            try
            {
                _ptzCapabilitiesLoader.DownloadStringAsync(uri);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "9d1dcd6f-f1bb-4257-b01d-0c8a5cb89056", "error while load capabilites", false);
            }
        }

        /// <summary>
        /// Retries after two seconds when the reply is empty or contains "timeout" in any letter
        /// case. The finally block runs on every exit from the try, including the cancelled and
        /// retry returns, so GotPtzCaps is raised and GetPresets is called each time this handler
        /// runs.
        /// </summary>
        private async void OnDownloadCapsStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled) return;
                if (string.IsNullOrEmpty(e.Result) || e.Result.ToLower().Contains("timeout"))
                {
                    await Task.Delay(2000);
                    GetCaps();
                    return;
                }

                // The root's default namespace is passed to XmlSerializer so that elements in that
                // namespace match CameraCapabilities; a missing xmlns gives an empty namespace.
                string xmlNamespase = ParseXmlNamespase(e.Result);

                XmlSerializer serializer = new XmlSerializer(typeof(CameraCapabilities), null, null, null, xmlNamespase);

                var reader = XmlReader.Create(new StringReader(e.Result));

                // An unrecognised root or a null result leaves PtzCapabilities unchanged, and
                // before the first good reply it is null, so move and zoom stay disabled.
                if (!serializer.CanDeserialize(reader))
                {
                    return;
                }
                if (!(serializer.Deserialize(reader) is CameraCapabilities camCaps))
                {
                    return;
                }
                PtzCapabilities = camCaps.PtzCapabilities;

                if (camCaps.Resolution == null)
                {
                    return;
                }

                Width = camCaps.Resolution.Width;
                Height = camCaps.Resolution.Height;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "85616138-d258-4a1c-b777-2b6b0fc41528", $" DownloadCapsString", false);
            }
            finally
            {
                OnGotPtzCaps();
                GetPresets();
            }
        }

        /// <summary>
        /// XDocument.Parse throws on malformed XML; both handlers call this inside their try, so
        /// such a reply is logged.
        /// </summary>
        private string ParseXmlNamespase(string configuration)
        {
            var xDocument = XDocument.Parse(configuration);

            if (xDocument.Root == null)
            {
                return string.Empty;
            }
            return xDocument.Root.Attribute(XName.Get("xmlns"))?.Value ?? string.Empty;
        }

        private void GetPresets()
        {
            _ptzPresetsLoader.Cancel();
            string uri = _url + $"&command=getpresets&random={Guid.NewGuid().ToString()}";
            try
            {
                _ptzPresetsLoader.DownloadStringAsync(uri);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "bf39c6f7-e53d-42c7-9b99-827dad6a7ce0", "fail load ptz presets", false);
            }
        }

        /// <summary>
        /// Follows the same retry rule as capabilities. GotPtzPresets is raised only after a parse
        /// attempt or a caught exception, since the cancelled and retry returns skip it. A reply
        /// that is not a string array leaves Presets as it was.
        /// </summary>
        private async void OnDownloadPresetsStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled) return;
                if (string.IsNullOrEmpty(e.Result) || e.Result.ToLower().Contains("timeout"))
                {
                    await Task.Delay(2000);
                    GetPresets();
                    return;
                }

                string xmlNamespase = ParseXmlNamespase(e.Result);

                XmlSerializer serializer = new XmlSerializer(typeof(string[]), null, null, null, xmlNamespase);

                XmlReader reader = XmlReader.Create(new StringReader(e.Result));

                if (serializer.CanDeserialize(reader))
                {
                    var result = serializer.Deserialize(reader);
                    Presets = result as string[];
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "da2132d8-cfbd-42a2-af06-ec145dab916d", $" DownloadPresetsString", false);
            }
            OnGotPtzPresets();
        }

        /// <summary>
        /// A new command is dropped while the previous gated one has no reply. A fresh RequestState
        /// starts with GotResponse false, so a second call made before the worker sends the first
        /// is dropped too.
        /// </summary>
        private void StartNewRequest(string uri)
        {
            bool canSendCommand = true;
            if (_state != null)
            {
                canSendCommand = _state.GotResponse;
            }
            if (!canSendCommand)
            {
                return;
            }
            // _state is replaced before queuing, so Stop targets the command just accepted.
            _state = new RequestState
            {
                Uri = uri,
                StopUri = _url + "&command=stop"
            };
            _threadPool.QueueUserWorkItem(PtzComand, _state);
        }

        private void PtzComand(object state)
        {
            if (state is RequestState reqState)
            {
                SendPtzCommand(reqState);
            }
        }

        private void SendPtzCommand(RequestState reqState)
        {
            try
            {
                WebRequest req = WebRequest.Create(reqState.Uri);
                reqState.GotResponse = false;
                reqState.Request = req;

                req.BeginGetResponse(OnGetResponse, reqState);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "0c9f5524-e14f-41e3-bd6e-0888c1832d73", $" SendPtzCommand", false);
            }
        }

        /// <summary>
        /// Accepts two kinds of state: a RequestState from gated commands and a bare WebRequest
        /// from direct ones. GotResponse is set before EndGetResponse, so the gate reopens even
        /// when the request fails. The response, or a WebException's error response, is closed
        /// either way.
        /// </summary>
        private void OnGetResponse(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState is RequestState state)
                {
                    state.GotResponse = true;
                }
                var req = ar.AsyncState as WebRequest ?? (ar.AsyncState as RequestState)?.Request;
                req?.EndGetResponse(ar).Close();
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                _logger.LogError(ex, "2a294ef8-8a9f-44f4-9fce-8cce964e4260", $" PtzOnGetResponse", false);
            }
        }

        /// <summary>
        /// Bookkeeping for one gated command, shared by the caller, the thread-pool worker and the
        /// response callback. GotResponse is volatile because it is written and read on different
        /// threads.
        /// </summary>
        private class RequestState
        {
            public volatile bool GotResponse;
            public string Uri;
            public string StopUri;
            public WebRequest Request;
        }

        private void OnGotPtzPresets()
        {
            GotPtzPresets?.Invoke(this, EventArgs.Empty);
        }

        private void OnGotPtzCaps()
        {
            GotPtzCaps?.Invoke(this, EventArgs.Empty);
        }

        private void SendPtzCommandStop(RequestState reqState)
        {
            try
            {
                WebRequest req = WebRequest.Create(reqState.StopUri);
                // Marks the gated command answered at once, so a new move or zoom can follow the
                // stop without waiting for the earlier reply.
                reqState.GotResponse = true;
                req.BeginGetResponse(OnGetResponse, req);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "af91cf6c-4a91-4f25-a4a2-3f80b9703b94", $" SendPtzCommandStop", false);
            }
        }

        /// <summary>
        /// Latest gated command; null until the first StartNewRequest.
        /// </summary>
        private RequestState _state;
        private readonly string _url;
        private readonly ILogger _logger;
        private readonly IWebClient _ptzCapabilitiesLoader;
        private readonly IWebClient _ptzPresetsLoader;
        private readonly IThreadPool _threadPool;
    }
}
