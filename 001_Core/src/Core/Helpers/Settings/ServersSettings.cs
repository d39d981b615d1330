/*
 * An XML container for the list of obsolete per-server settings, which starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Core.Helpers.Settings
{
    public class ServersSettings
    {
        [XmlArray("ServersSettings")]
        public List<ServerSettings> Settings { get; set; } = new List<ServerSettings>();
    }
}
