/*
 * Builds GET HttpWebRequest objects that share one set of settings: one timeout for the response
 * and for stream reads, keep-alive, a fixed UserAgent, a connection limit of 512, Accept from the
 * MimeType, and a ClientType header. The three builders differ only in how credentials travel: a
 * Basic Authorization header, query-string parameters, or a Basic header on a URL rewritten to
 * https on a given port. CreateBasicAuthString builds the header value, decoding Active Directory
 * passwords the same way SharedHttpClientProvider.SetAuthorizationHeader does.
 */
namespace Core.Helpers.Network
{
    using System;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Предоставляет методы, упрощающие создание запросов.
    /// </summary>
    public static class WebRequestFactory
    {
        /// <summary>
        /// Создаёт запрос с базовыми параметрами и мобильным заголовком.
        /// </summary>
        public static WebRequest CreateDefaultRequest(string url, int timeout, MimeType mimeType, string login, string password, bool isActiveDirectory)
        {
            // The cast requires an http or https URL, because other schemes make WebRequest.Create
            // return another type and the cast throws InvalidCastException.
            var request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "GET";
            // Values are milliseconds. Timeout bounds getting the response, and ReadWriteTimeout
            // bounds each read or write on its stream.
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.KeepAlive = true;
            request.UserAgent = "BRIRAREL Mobile";
            // ServicePoint is shared per host, so this limit applies to every request to that
            // host.
            request.ServicePoint.ConnectionLimit = 512;
            request.Accept = MimeTypeHelper.GetStringRepresentation(mimeType);

            var authString = CreateBasicAuthString(login, password, isActiveDirectory);
            request.Headers.Add("Authorization", authString);
            request.Headers.Add("ClientType", "Mobile");

            return request;
        }

        public static WebRequest CreateRequestWithParameterAuth(string url, int timeout, MimeType mimeType, string login, string password)
        {
            url += "&login=" + Uri.EscapeDataString(login ?? string.Empty);
            url += "&password=" + Uri.EscapeDataString(password ?? string.Empty);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.KeepAlive = true;
            request.UserAgent = "BRIRAREL Mobile";
            request.ServicePoint.ConnectionLimit = 512;
            request.Accept = MimeTypeHelper.GetStringRepresentation(mimeType);
            // This variant sends no Authorization header, so credentials travel only in the URL.
            request.Headers.Add("ClientType", "Mobile");

            return request;
        }
        public static WebRequest CreateRequestUsingHttps(string url, int timeout, MimeType mimeType, string login, string password, bool isActiveDirectory, string sslPort)
        {
            // Only the scheme and port are replaced before the request is created, and the
            // credentials are sent as in CreateDefaultRequest.
            var serverUrlBuilder = new ServerAddressParams(url);
            serverUrlBuilder.Protocol = "https";
            serverUrlBuilder.Port = sslPort;
            url = serverUrlBuilder.GetFullServerUrl();

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.KeepAlive = true;
            request.UserAgent = "BRIRAREL Mobile";
            request.ServicePoint.ConnectionLimit = 512;
            request.Accept = MimeTypeHelper.GetStringRepresentation(mimeType);

            var authString = CreateBasicAuthString(login, password, isActiveDirectory);
            request.Headers.Add("Authorization", authString);
            request.Headers.Add("ClientType", "Mobile");

            return request;
        }

        /// <summary>
        /// Создаёт строку Basic авторизации на основе логина и пароля.
        /// </summary>
        public static string CreateBasicAuthString(string login, string password, bool isActiveDirectory)
        {
            // An Active Directory password must be URL-encoded Base64 of UTF-8 text, and invalid
            // Base64 throws FormatException. Empty or null passwords are used as they are.
            if (isActiveDirectory && !string.IsNullOrEmpty(password))
            {
                var passwordBytes = Convert.FromBase64String(System.Web.HttpUtility.UrlDecode(password));
                password = Encoding.UTF8.GetString(passwordBytes);
            }

            var authStr = login + ":" + password;
            var authBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(authStr));
            // The scheme prefix is included, so login "user" and password "pass" give "Basic
            // dXNlcjpwYXNz", ready for the Authorization header.
            return "Basic " + authBase64;
        }
    }
}
