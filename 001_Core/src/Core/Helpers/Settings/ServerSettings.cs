/*
 * An obsolete per-server settings record for XML serialization, replaced by AppSettings. Its
 * property defaults apply to new instances and to elements missing during deserialization: 10 fps
 * multipicture, 30 fps fullscreen, the main stream type and an empty preferred list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Common.Helpers;

namespace Core.Helpers.Settings
{
	[Obsolete("использовать AppSettings")]
    public class ServerSettings
    {
		[XmlElement("ServerId")]
		public Guid Id { get; set; }

        [XmlElement("LastShownGrid")]
        public Guid LastShownGridId { get; set; }

        [XmlElement("FpsInMultipicture")]
        public int FpsInMultipicture { get; set; } = 10;

        [XmlElement("FpsInFullscreen")]
        public int FpsInFullscreen { get; set; } = 30;

        [XmlElement("DefaultStreamType")]
        public StreamType DefaultStreamType { get; set; } = StreamType.Main;

        [XmlArray("PreferredStreamTypes")]
        public List<PreferredStreamTypeInfo> PreferredStreamTypes { get; set; } = new List<PreferredStreamTypeInfo>();

    }
}
