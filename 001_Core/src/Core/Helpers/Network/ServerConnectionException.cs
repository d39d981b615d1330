/*
 * Exception that carries, alongside its message, the ServerConnectionState passed in when the
 * connection to a server fails.
 */
using System;

namespace Core.Helpers.Network
{
    public class ServerConnectionException : Exception
    {
        public ServerConnectionState ConnectionState { get; }

        public ServerConnectionException(string message, ServerConnectionState connectionState)
            : base(message)
        {
            ConnectionState = connectionState;
        }
    }
}
