using System.IO;
using System.Xml;

namespace Core.Common.Helpers
{
    /// <summary>
    /// Reads what a server's XML answer declares about itself.
    /// </summary>
    public class XmlHelper
    {
        public XmlHelper(string xml)
        {
            NameSpace = ReadRootNamespace(xml);
        }

        /// <summary>
        /// Namespace of the root element; empty when it has none or the text is not XML.
        /// </summary>
        public string NameSpace { get; }

        private static string ReadRootNamespace(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }

            try
            {
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    // Only the root element is read, the rest of the document is left alone.
                    return reader.MoveToContent() == XmlNodeType.Element ? reader.NamespaceURI : string.Empty;
                }
            }
            catch (XmlException)
            {
                return string.Empty;
            }
        }
    }
}
