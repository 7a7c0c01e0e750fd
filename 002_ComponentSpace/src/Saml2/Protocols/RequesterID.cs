/*
 * Maps a SAML RequesterID element, whose text content is the ID, to and from an object.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The RequesterID class encapsulates a SAML 2.0 RequesterID element.
    /// </summary>
    public class RequesterID
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("RequesterID", Namespace.Protocol);
        }

        public string ID { get; set; }

        public RequesterID()
        {
        }

        public RequesterID(string id)
        {
            ID = id;
        }

        /// <summary>
        /// Throws SamlSerializationException unless the element is RequesterID in the protocol
        /// namespace; otherwise takes its text content.
        /// </summary>
        public RequesterID(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a RequesterID.");

            ID = xmlElement.GetValue();
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // Created in the given document but not appended; Scoping.ToXml adds it as a child.
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "RequesterID", Namespace.Protocol);
            xmlElement.SetValue(ID);

            return xmlElement;
        }
    }
}
