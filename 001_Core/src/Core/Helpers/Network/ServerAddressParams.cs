using System;

namespace Core.Helpers.Network
{
    /// <summary>
    /// Splits a server address or request url ("https://host:port/path?query") into protocol,
    /// host and port, and puts it back together after either is changed. A part the url lacks
    /// is an empty string; path and query are kept as they were.
    /// </summary>
    public class ServerAddressParams
    {
        const string SchemeDelimiter = "://";

        readonly string _pathAndQuery;

        public ServerAddressParams(string url)
        {
            var rest = (url ?? string.Empty).Trim();

            var schemeEnd = rest.IndexOf(SchemeDelimiter, StringComparison.Ordinal);
            if (schemeEnd >= 0)
            {
                Protocol = rest.Substring(0, schemeEnd);
                rest = rest.Substring(schemeEnd + SchemeDelimiter.Length);
            }
            else
            {
                Protocol = string.Empty;
            }

            var authorityEnd = rest.IndexOfAny(new[] { '/', '?', '#' });
            var authority = authorityEnd >= 0 ? rest.Substring(0, authorityEnd) : rest;
            _pathAndQuery = authorityEnd >= 0 ? rest.Substring(authorityEnd) : string.Empty;

            // user:password@ in front of the host is not part of the address.
            authority = authority.Substring(authority.LastIndexOf('@') + 1);

            // A bracketed IPv6 host keeps its colons; otherwise the last colon starts the port.
            var portStart = authority.StartsWith("[", StringComparison.Ordinal)
                ? authority.IndexOf("]:", StringComparison.Ordinal) + 1
                : authority.LastIndexOf(':');

            if (portStart > 0)
            {
                Ip = authority.Substring(0, portStart);
                Port = authority.Substring(portStart + 1);
            }
            else
            {
                Ip = authority;
                Port = string.Empty;
            }
        }

        public string Protocol { get; set; }

        public string Ip { get; }

        public string Port { get; set; }

        /// <summary>
        /// Protocol, host and port (each left out when empty) followed by the original path and
        /// query.
        /// </summary>
        public string GetFullServerUrl()
        {
            var url = string.IsNullOrEmpty(Protocol) ? Ip : Protocol + SchemeDelimiter + Ip;

            if (!string.IsNullOrEmpty(Port))
            {
                url += ":" + Port;
            }

            return url + _pathAndQuery;
        }
    }
}
