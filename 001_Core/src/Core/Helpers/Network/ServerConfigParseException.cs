/*
 * Signals a server configuration reply that lacks a required root or Id attribute.
 */
using System;

namespace Core.Helpers.Network
{
    public class ServerConfigParseException : Exception
    {
        public ServerConfigParseException(string message)
            : base(message)
        {
        }
    }
}
