/*
 * Maps a SAML protocol NewID element to and from an object that holds the element's text content.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The NewID class encapsulates a SAML 2.0 NewID element.
    /// </summary>
    public class NewID
    {
        /// <summary>
        /// True only for a NewID element in the protocol namespace; the XML constructor uses it to
        /// reject any other element.
        /// </summary>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("NewID", Namespace.Protocol);
        }

        public string ID { get; set; }

        public NewID()
        {
        }

        public NewID(string id)
        {
            ID = id;
        }

        public NewID(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a NewID.");

            ID = xmlElement.GetValue();
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // The element is created in the given document but not appended, so the caller decides
            // where it goes.
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "NewID", Namespace.Protocol);
            xmlElement.SetValue(ID);

            return xmlElement;
        }
    }
}
