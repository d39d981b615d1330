/*
 * Builds a Profile from a JSON token: an id, a name, a server grid type, and a map from grid
 * position to camera id. TryGetValueFromJsonObject reads the "Cells" array and the top-level
 * fields, and reports any failure through its outputs instead of throwing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Core.Helpers.Profiles
{
    public class Profile
    {
        /// <summary>
        /// A new Profile gets a fresh id; parsing replaces it with the id taken from JSON.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public ServerGridTypes ServerGridType { get; set; }

        public Dictionary<int, Guid> Cameras { get; set; } = new Dictionary<int, Guid>();

        /// <summary>
        /// A missing key, a null token or a value that cannot be converted throws inside the try,
        /// so the method returns false with profile still null and error set.
        /// </summary>
        public static bool TryGetValueFromJsonObject(JToken jsonObject, out Profile profile, out Exception error)
        {
            profile = null;
            error = null;
            try
            {
                var cameras = new Dictionary<int, Guid>();
                foreach (var channel in jsonObject[CamerasKey])
                {
                    var cameraId = channel[CameraIdKey].ToObject<Guid>();
                    var position = channel[CameraPositionKey].ToObject<int>();
                    // Cells that share a position overwrite each other, so the last one wins; for
                    // example, two cells at position 2 leave only the second camera id.
                    cameras[position] = cameraId;
                }

                profile = new Profile
                {
                    Id = jsonObject[IdKey].ToObject<Guid>(),
                    ServerGridType = jsonObject[GridTypeKey].ToObject<ServerGridTypes>(),
                    Name = jsonObject[NameKey].ToObject<string>(),
                    Cameras = cameras
                };
            }
            catch (Exception exception)
            {
                error = exception;
                return false;
            }
            return true;
        }

        private const string IdKey = "Id";
        private const string GridTypeKey = "GridType";
        private const string NameKey = "Name";

        private const string CamerasKey = "Cells";
        private const string CameraIdKey = "CameraId";
        private const string CameraPositionKey = "Position";
    }
}
