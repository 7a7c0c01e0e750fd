using System;
using System.Text;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// SOAP message.
    /// </summary>
    internal static class SOAP
    {
        public class Prefixes
        {
            public const string SOAPv11 = "SOAP-ENV";
        }

        public class NamespaceURIs
        {
            public const string SOAPv11 = "http://schemas.xmlsoap.org/soap/envelope/";
        }

        public class ElementNames
        {
            public const string Envelope = "Envelope";
            public const string Body = "Body";
        }

        // The HTTP SOAP header.
        public const string SoapActionHeader = "SOAPAction";
        public const string SoapActionValue = "http://oasis-open.org/committees/security";

        /// <summary>
        /// Determines whether the XML message is a SOAP message.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>
        /// True if the XML message is SOAP; otherwise, false.
        /// </returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals(SOAP.ElementNames.Envelope) &&
                   xmlElement.NamespaceURI.Equals(SOAP.NamespaceURIs.SOAPv11);
        }

        /// <summary>
        /// Wraps the specified SAML message in a SOAP message.
        /// </summary>
        /// <param name="samlMessage">The SAML message.</param>
        /// <returns>The SOAP message containing the SAML message.</returns>
        public static XmlElement ToSoap(XmlElement samlMessage)
        {
            XmlDocument xmlDocument = Utility.Xml.CreateDocument();
            XmlElement soapMessage = SOAP.ToSoap(samlMessage, xmlDocument);

            xmlDocument.AppendChild(soapMessage);

            return soapMessage;
        }

        /// <summary>
        /// Wraps the specified SAML message in a SOAP message.
        /// </summary>
        /// <param name="samlMessage">The SAML message.</param>
        /// <param name="xmlDocument">The document.</param>
        /// <returns>
        /// The SOAP message containing the SAML message.
        /// </returns>
        public static XmlElement ToSoap(XmlElement samlMessage, XmlDocument xmlDocument)
        {
            XmlElement soapMessage = xmlDocument.CreateElement(SOAP.Prefixes.SOAPv11, SOAP.ElementNames.Envelope, SOAP.NamespaceURIs.SOAPv11);
            XmlElement soapBody = xmlDocument.CreateElement(SOAP.Prefixes.SOAPv11, SOAP.ElementNames.Body, SOAP.NamespaceURIs.SOAPv11);

            soapMessage.AppendChild(soapBody);
            soapBody.AppendChild(xmlDocument.ImportNode(samlMessage, true));

            return soapMessage;
        }

        /// <summary>
        /// Unwraps the specified SOAP message.
        /// </summary>
        /// <param name="soapMessage">The SOAP message.</param>
        /// <returns>The SAML message contained in the SOAP body.</returns>
        public static XmlElement FromSoap(XmlElement soapMessage)
        {
            if (!SOAP.IsValid(soapMessage))
            {
                throw new SAMLSerializationException("The XML is not a SOAP message.");
            }

            StringBuilder xPath = new StringBuilder();

            xPath.AppendFormat("*[local-name(.) = '{0}' and namespace-uri(.) = '{1}']", SOAP.ElementNames.Body, SOAP.NamespaceURIs.SOAPv11);

            XmlElement soapBody = (XmlElement)soapMessage.SelectSingleNode(xPath.ToString());

            if (soapBody == null)
            {
                throw new SAMLSerializationException("The SOAP body is missing.");
            }

            XmlElement samlMessage = (XmlElement)soapBody.SelectSingleNode("*");

            if (samlMessage == null)
            {
                throw new SAMLSerializationException("The SOAP body is empty.");
            }

            return samlMessage;
        }
    }
}
