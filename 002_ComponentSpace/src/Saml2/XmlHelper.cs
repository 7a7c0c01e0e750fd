/*
 * Builds the XML documents the library parses into. CreateDocument returns an empty document that
 * keeps whitespace and has no resolver. LoadDocument fills such a document from text through a
 * reader that refuses DTDs and resolves nothing external.
 */
using System.IO;
using System.Xml;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// Provides helper methods for working with XML nodes and elements.
	/// </summary>
	internal static class XmlHelper
	{
        /// <summary>
        /// Creates an empty XML document.
        /// </summary>
        /// <returns>The XML document.</returns>
        public static XmlDocument CreateDocument()
        {
            XmlDocument document = new XmlDocument();
            // Whitespace in loaded text is kept unchanged rather than dropped or normalized.
            document.PreserveWhitespace = true;
            document.XmlResolver = null;

            return document;
        }

        /// <summary>
        /// Loads the specified XML text into an XML document.
        /// </summary>
        /// <param name="xmlText">The XML text.</param>
        /// <returns>The XML document.</returns>
        public static XmlDocument LoadDocument(string xmlText)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // Any DTD makes the reader throw, so no entity declarations are ever expanded. The
            // exception reaches the caller.
            readerSettings.ProhibitDtd = true;
            readerSettings.XmlResolver = null;

            XmlDocument document = XmlHelper.CreateDocument();

            // Null text makes the StringReader constructor throw ArgumentNullException before
            // anything is read.
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlText), readerSettings))
            {
                document.Load(reader);
            }

            return document;
        }

    }
}
