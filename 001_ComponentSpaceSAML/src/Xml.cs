using System.Xml;

namespace ComponentSpace.SAML
{
    /// <summary>
    /// The Xml class provides XML utility methods.
    /// </summary>
    internal static class Xml
    {
        /// <summary>
        /// Create an XML document that preserves whitespace, so signed XML keeps its digest, and resolves no external resources.
        /// </summary>
        /// <returns>The XML document.</returns>
        public static XmlDocument CreateDocument()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;
            xmlDocument.XmlResolver = null;
            return xmlDocument;
        }
    }
}
