/*
 * Turns one XML string into a FragmentsList. It returns null when the root element is not the
 * ArchiveFragmentsList type in the namespace that XmlHelper reports.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Core.Common.Helpers;

namespace Core.Helpers.ArchiveTimeline.ArchiveFragments
{
    public class ArchiveFragmentsDeserializer
    {
        private readonly string _xmlStr;
        private readonly XmlHelper _xmlHelper;

        public ArchiveFragmentsDeserializer(string xmlStr)
        {
            _xmlStr = xmlStr;
            _xmlHelper = new XmlHelper(xmlStr);
        }

        public FragmentsList Deserialize()
        {
            var serializer = new XmlSerializer(typeof(FragmentsList), _xmlHelper.NameSpace);

            using (var xmlReader = XmlReader.Create(new StringReader(_xmlStr)))
            {
                // CanDeserialize checks only the root element; a null returned here becomes an
                // InvalidDataException in GetArchiveFragmentsAsync.
                if (serializer.CanDeserialize(xmlReader) == false)
                    return null;

                return serializer.Deserialize(xmlReader) as FragmentsList;
            }
        }
    }
}
