/*
 * Wraps one HttpClient, built in the constructor with a ClientType header, that every call on the
 * instance shares. Each request first writes a Basic Authorization value from
 * ServerConnectionParams into DefaultRequestHeaders. That header is shared state and stays until
 * the next call overwrites it. GetAsync watches for a Reason header of HttpDenied, whether on a
 * response or on a WebException, and then repeats the request over https on the port named by
 * SslPort.
 */
namespace Core.Helpers.Network
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Security;
    using System.Text;
    using System.Threading.Tasks;
    using ConnectionParameters;

    ///<summary>Предоставляет доступ к <see cref="HttpClient"/> общего пользования.</summary>
    public class SharedHttpClientProvider
    {
        ///<summary>HttpClient общего пользования.</summary>
        /// <remarks>При использовании клиента обязательно перезапишите
        ///DefaultRequestHeaders.Authorization, так как клиент может иметь уже выставленные
        /// авторизационные данные от прошлого запроса.</remarks>
        protected HttpClient Client;

        ///<summary>Создает новый <see cref="SharedHttpClientProvider"/>.</summary>
        public SharedHttpClientProvider()
        {
            // The callback accepts a server certificate only when the platform reported
            // SslPolicyErrors.None for it.
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) => policyErrors == SslPolicyErrors.None
            };
            Client = new HttpClient(handler);
            // Added once here, so every request sent by this client carries it.
            Client.DefaultRequestHeaders.Add("ClientType", "Mobile");
        }

        ///<summary>Отправляет GET-запрос.</summary>
        public async Task<HttpResponseMessage> GetAsync(string requestUrl, ServerConnectionParams connectionParams)
        {
            // The credentials go onto the shared client before sending, so this request and any
            // later ones without new credentials use them.
            SetAuthorizationHeader(connectionParams);

            try
            {
                // ResponseHeadersRead returns once headers arrive, so the returned response owns
                // an open content stream and the caller must dispose it.
                var response = await Client.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead);
                // Multiple Reason values are joined with commas, so only a single value of exactly
                // HttpDenied matches; "HttpDenied,X" does not.
                if (response.Headers.TryGetValues("Reason", out var reasons) && string.Join(",", reasons) == "HttpDenied")
                {
                    response.Headers.TryGetValues("SslPort", out var sslPorts);
                    var redirectedUrlBuilder = new ServerAddressParams(requestUrl)
                    {
                        Protocol = "https",
                        Port = sslPorts == null ? null : string.Join(",", sslPorts)
                    };
                    // The first response is not returned, so it is disposed here before the retry.
                    response.Dispose();
                    // The retry reuses the Authorization header set at the start of this call.
                    return await Client.GetAsync(redirectedUrlBuilder.GetFullServerUrl(), HttpCompletionOption.ResponseHeadersRead);
                }

                return response;
            }
            catch (WebException httpException)
            {
                var webResponse = httpException.Response;
                // Any WebException that lacks a response or an HttpDenied reason is rethrown with
                // its original stack.
                if (webResponse != null && webResponse.Headers["Reason"] == "HttpDenied")
                    return await GetUsingHttpsAsync(requestUrl, webResponse);

                throw;
            }
        }

        ///<summary>Отправляет GET-запрос, возвращающий массив байтов.</summary>
        public async Task<byte[]> GetBytesAsync(string requestUrl, ServerConnectionParams connectionParams)
        {
            SetAuthorizationHeader(connectionParams);

            // The body is buffered whole with no HttpDenied handling, and a non-success status
            // makes GetByteArrayAsync throw HttpRequestException.
            return await Client.GetByteArrayAsync(requestUrl);
        }

        ///<summary>Задает заголовки авторизации для последующих запросов.</summary>
        public void SetAuthorizationHeader(ServerConnectionParams connectionParams)
        {
            var password = connectionParams.Password;

            // For Active Directory the password is stored as URL-encoded Base64 of UTF-8 text. For
            // example, "cGFzcw%3D%3D" becomes "cGFzcw==" and then "pass". Invalid Base64 throws
            // FormatException.
            if (connectionParams.UseActiveDirectory && !string.IsNullOrEmpty(password))
            {
                var passwordBytes = Convert.FromBase64String(System.Web.HttpUtility.UrlDecode(password));
                password = Encoding.UTF8.GetString(passwordBytes);
            }

            // User "user" and password "pass" give "user:pass", encoded as "dXNlcjpwYXNz". A null
            // user or password becomes empty in the concatenation.
            var authStr = connectionParams.User + ":" + password;
            var authBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(authStr));

            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authBase64);
        }

        ///<summary>Выполняет запрос по https с перенаправлением из http.</summary>
        private async Task<HttpResponseMessage> GetUsingHttpsAsync(string originUrl, WebResponse originResponse)
        {
            var redirectedUrlBuilder = new ServerAddressParams(originUrl)
            {
                Protocol = "https",
                Port = originResponse.Headers["SslPort"]
            };

            originUrl = redirectedUrlBuilder.GetFullServerUrl();
            // Unlike GetAsync, this uses the default completion option, so the whole content is
            // buffered before returning.
            return await Client.GetAsync(originUrl);
        }
    }
}
