/*
 * Maps a SAML StatusDetail element to and from an object that keeps its child elements as XML
 * without interpreting them.
 */
using System.Xml;

using System.Collections.Generic;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The StatusDetail class encapsulates a SAML 2.0 StatusDetail element.
    /// </summary>
    public class StatusDetail
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("StatusDetail", Namespace.Protocol);
        }

        public IEnumerable<XmlElement> Details { get; set; }

        public StatusDetail()
        {
        }

        public StatusDetail(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a StatusDetail.");

            // Keeps the child elements of the source document rather than parsing them into
            // objects.
            Details = xmlElement.GetChildElements();
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "StatusDetail", Namespace.Protocol);

            // A null Details writes an empty StatusDetail element.
            if (Details != null)
            {
                foreach (XmlElement detail in Details)
                {
                    // ImportNode makes a deep copy owned by the target document, since XmlDocument
                    // refuses to append a node that belongs to another document.
                    xmlElement.AddChild(xmlDocument.ImportNode(detail, true));
                }
            }

            return xmlElement;
        }
    }
}
