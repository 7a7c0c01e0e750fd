/*
 * Maps a SAML Status element, made of a status code, an optional message and optional detail, to
 * and from an object. ToString renders the code and message as short text.
 */
using System.Text;
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The Status class encapsulates a SAML 2.0 Status element.
    /// </summary>
    public class Status
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("Status", Namespace.Protocol);
        }

        public StatusCode StatusCode { get; set; }
        public StatusMessage StatusMessage { get; set; }
        public StatusDetail StatusDetail { get; set; }

        public Status()
        {
        }

        /// <summary>
        /// A null or empty message creates no StatusMessage, so ToXml then writes no StatusMessage
        /// element.
        /// </summary>
        public Status(string statusCode, string statusMessage)
        {
            StatusCode = new StatusCode(statusCode);

            if (!string.IsNullOrEmpty(statusMessage))
                StatusMessage = new StatusMessage(statusMessage);
        }

        public Status(string statusCode, string subordinateStatusCode, string statusMessage)
        {
            StatusCode = new StatusCode(statusCode);

            // The subordinate code is nested inside the top-level StatusCode, not stored beside
            // it.
            if (!string.IsNullOrEmpty(subordinateStatusCode))
                StatusCode.SubordinateStatusCode = new StatusCode(subordinateStatusCode);

            if (!string.IsNullOrEmpty(statusMessage))
                StatusMessage = new StatusMessage(statusMessage);
        }

        public Status(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a Status.");

            XmlElement[] childXmlElements = xmlElement.GetChildElements().ToArray();

            // Unknown children are ignored; if one kind appears twice, the later element wins.
            foreach (XmlElement childXmlElement in childXmlElements)
            {
                if (StatusCode.IsValid(childXmlElement))
                    StatusCode = new StatusCode(childXmlElement);
                else if (StatusMessage.IsValid(childXmlElement))
                    StatusMessage = new StatusMessage(childXmlElement);
                else if (StatusDetail.IsValid(childXmlElement))
                    StatusDetail = new StatusDetail(childXmlElement);
            }
        }

        /// <summary>
        /// Children are written in the order code, message, detail, whatever order they were read
        /// in.
        /// </summary>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "Status", Namespace.Protocol);

            xmlElement.AddChild(StatusCode?.ToXml(xmlDocument));
            xmlElement.AddChild(StatusMessage?.ToXml(xmlDocument));
            xmlElement.AddChild(StatusDetail?.ToXml(xmlDocument));

            return xmlElement;
        }

        /// <summary>
        /// For example, code A with message B gives "A: B", a message alone gives "B", and neither
        /// gives an empty string. The separator is added only when the code has already put text in
        /// the builder.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strStatus = new StringBuilder();

            if (StatusCode != null)
                strStatus.Append(StatusCode.ToString());

            if (StatusMessage != null)
            {
                if (strStatus.Length > 0)
                    strStatus.Append(": ");

                strStatus.Append(StatusMessage.ToString());
            }

            return strStatus.ToString();
        }
    }
}
