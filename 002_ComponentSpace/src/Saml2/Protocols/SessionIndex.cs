/*
 * Maps a SAML SessionIndex element, whose text content is the session index, to and from an
 * object.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The SessionIndex class encapsulates a SAML 2.0 SessionIndex element.
    /// </summary>
    public class SessionIndex
    {
        /// <summary>
        /// True only for a SessionIndex element in the protocol namespace; the XML constructor
        /// throws SamlSerializationException for anything else.
        /// </summary>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("SessionIndex", Namespace.Protocol);
        }

        public string Index { get; set; }

        public SessionIndex()
        {
        }

        public SessionIndex(string index)
        {
            Index = index;
        }

        public SessionIndex(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a SessionIndex.");

            Index = xmlElement.GetValue();
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // Returns an element of the given document without appending it anywhere.
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "SessionIndex", Namespace.Protocol);
            xmlElement.SetValue(Index);

            return xmlElement;
        }
    }
}
