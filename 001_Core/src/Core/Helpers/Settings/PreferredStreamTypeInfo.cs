/*
 * An XML-serializable pair that links a channel id to the stream type preferred for it.
 */
using System;
using System.Xml.Serialization;
using Common.Helpers;

namespace Core.Helpers.Settings
{
    [XmlType("PreferredStreamTypeInfo")]
    public class PreferredStreamTypeInfo
    {
        [XmlElement("ChannelId")] public Guid ChannelId { get; set; }
        [XmlElement("PreferredStreamType")] public StreamType StreamType { get; set; }
    }
}
