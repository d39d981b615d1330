/*
 * Holds one camera channel's settings and, through the server passed at construction, builds the
 * connection parameters needed to reach that camera's server.
 */
using System;
using System.Collections.Generic;
using Core.Common.UserScenarios;
using Common.Helpers;
using Core.Helpers.ConnectionParameters;

namespace Core.Helpers.Storage
{
    public class Channel
    {
        readonly IServer _server;

        public Channel(Guid cameraId, IServer server)
        {
            CameraId = cameraId;
            _server = server;
        }

        public bool AllowedArchive { get; set; }

        public bool AllowedRealtime { get; set; }

        public VideoStreamFormat AlternativeStreamFormat { get; set; }

        public Guid CameraId { get; set; }

        public bool IsArchivingEnabled { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsPtzEnabled { get; set; }

        public bool IsSoundEnabled { get; set; }

        public VideoStreamFormat MainStreamFormat { get; set; }

        public string Name { get; set; }

        public IEnumerable<UserScenario> UserScenarios { get; set; }

        /// <summary>
        /// Archive is usable only when both the permission flag and the archiving switch are set.
        /// </summary>
        public bool IsArchiveEnabled => AllowedArchive && IsArchivingEnabled;

        /// <summary>
        /// Returns null when no server was supplied; otherwise copies its address, credentials and
        /// directory flag into new parameters on each call.
        /// </summary>
        public ServerConnectionParams GetServerConnectionParams()
        {
            if (_server == null)
            {
                return null;
            }

            return new ServerConnectionParams(_server.IpAddress, _server.User, _server.Password, _server.IsActiveDirectoryUser);
        }
    }
}
