/*
 * Maps an empty SAML Terminate element to and from an object; the element carries no data, so only
 * its name and namespace matter.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The Terminate class encapsulates a SAML 2.0 Terminate element.
    /// </summary>
    public class Terminate
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("Terminate", Namespace.Protocol);
        }

        public Terminate()
        {
        }

        /// <summary>
        /// Reads nothing and only throws SamlSerializationException when the element is not
        /// Terminate in the protocol namespace.
        /// </summary>
        public Terminate(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a Terminate.");
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "Terminate", Namespace.Protocol);

            return xmlElement;
        }
    }
}
