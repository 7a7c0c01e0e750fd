using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Soap
{
    /// <summary>
    /// Defines utility methods for using SOAP.
    /// </summary>
    internal static class SoapUtility
    {
        // The content type.
        public const string ContentType = "text/xml";

        // The action header.
        public const string ActionHeader = "SOAPAction";
        public const string ActionValue = "http://oasis-open.org/committees/security";

        /// <summary>
        /// Determines if the element is a SOAP envelope.
        /// </summary>
        /// <param name="xmlElement">The element.</param>
        /// <returns>True if the element is a SOAP envelope, otherwise false.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement(ElementNames.Envelope, NamespaceUris.Envelope);
        }

        /// <summary>
        /// Encapsulates XML in a SOAP envelope.
        /// </summary>
        /// <param name="xmlElement">The XML.</param>
        /// <returns>The SOAP envelope.</returns>
        public static XmlElement ToSoap(this XmlElement xmlElement)
        {
            XmlDocument document = XmlExtensions.CreateDocument();

            XmlElement envelope = document.CreateElement(Prefixes.Soap, ElementNames.Envelope, NamespaceUris.Envelope);
            XmlElement body = document.CreateElement(Prefixes.Soap, ElementNames.Body, NamespaceUris.Envelope);

            document.AppendChild(envelope);
            envelope.AppendChild(body);
            body.AppendChild(document.ImportNode(xmlElement, true));

            return document.DocumentElement;
        }

        /// <summary>
        /// Decapsulates XML from a SOAP envelope.
        /// </summary>
        /// <param name="xmlElement">The SOAP envelope.</param>
        /// <returns>The XML.</returns>
        public static XmlElement FromSoap(this XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlBindingException("The XML is not a SOAP message.");

            XmlElement bodyXmlElement = xmlElement.GetChildElement(ElementNames.Body, NamespaceUris.Envelope);

            if (bodyXmlElement == null)
                throw new SamlBindingException("The SOAP body is missing.");

            XmlElement childXmlElement = bodyXmlElement.GetChildElement();

            if (childXmlElement == null)
                throw new SamlBindingException("The SOAP body is empty.");

            return childXmlElement;
        }

        /// <summary>
        /// The SOAP prefixes.
        /// </summary>
        public class Prefixes
        {
            public const string Soap = "SOAP-ENV";
        }

        /// <summary>
        /// The SOAP namespace URIs.
        /// </summary>
        public class NamespaceUris
        {
            public const string Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        }

        /// <summary>
        /// The SOAP element names.
        /// </summary>
        public class ElementNames
        {
            public const string Envelope = "Envelope";
            public const string Body = "Body";
        }
    }
}
