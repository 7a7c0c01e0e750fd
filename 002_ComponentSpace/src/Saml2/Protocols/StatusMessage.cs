/*
 * Maps a SAML StatusMessage element, whose text content is the message, to and from an object.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The StatusMessage class encapsulates a SAML 2.0 StatusMessage element.
    /// </summary>
    public class StatusMessage
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("StatusMessage", Namespace.Protocol);
        }

        public string Message { get; set; }

        public StatusMessage()
        {
        }

        public StatusMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Throws SamlSerializationException unless the element is StatusMessage in the protocol
        /// namespace; otherwise takes its text content.
        /// </summary>
        public StatusMessage(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a StatusMessage.");

            Message = xmlElement.GetValue();
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "StatusMessage", Namespace.Protocol);
            xmlElement.SetValue(Message);

            return xmlElement;
        }

        /// <summary>
        /// Returns the raw message, which may be null; Status.ToString appends it after the code.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }
    }
}
