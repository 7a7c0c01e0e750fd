using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace ComponentSpace.SAML
{
    /// <summary>
    /// The SAML class holds the SAML v1.1 names and the conversions the SAML elements share.
    /// </summary>
    public static class SAML
    {
        /// <summary>
        /// The SAML assertion namespace URI.
        /// </summary>
        public const string NamespaceURI = "urn:oasis:names:tc:SAML:1.0:assertion";

        /// <summary>
        /// The SAML assertion namespace prefix.
        /// </summary>
        public const string NamespaceQualifier = "saml";

        /// <summary>
        /// The SAML protocol namespace URI.
        /// </summary>
        public const string Saml1ProtocolNamespaceURI = "urn:oasis:names:tc:SAML:1.0:protocol";

        /// <summary>
        /// The SAML protocol namespace prefix.
        /// </summary>
        public const string Saml1ProtocolPrefix = "samlp";

        /// <summary>
        /// The local name of the protocol RespondWith element.
        /// </summary>
        public const string Saml1ProtocolRespondWithLocalName = "RespondWith";

        /// <summary>
        /// The local name of the protocol Request element.
        /// </summary>
        public const string Saml1ProtocolRequestLocalName = "Request";

        /// <summary>
        /// The ID attribute of the protocol Request element.
        /// </summary>
        public const string Saml1ProtocolRequestIDAttribute = "RequestID";

        /// <summary>
        /// The local name of the protocol Response element.
        /// </summary>
        public const string Saml1ProtocolResponseLocalName = "Response";

        /// <summary>
        /// The ID attribute of the protocol Response element.
        /// </summary>
        public const string Saml1ProtocolResponseIDAttribute = "ResponseID";

        private const string dateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        /// <summary>
        /// Create a new unique ID.
        /// </summary>
        /// <remarks>
        /// The ID is an xs:ID: an underscore followed by 32 hexadecimal digits.
        /// </remarks>
        /// <returns>The ID.</returns>
        public static string CreateID()
        {
            return "_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Convert an xs:dateTime string to a UTC date time.
        /// </summary>
        /// <param name="dateTimeString">The xs:dateTime string.</param>
        /// <returns>The UTC date time.</returns>
        public static DateTime ToDateTime(string dateTimeString)
        {
            try
            {
                return XmlConvert.ToDateTime(dateTimeString, XmlDateTimeSerializationMode.Utc);
            }
            catch (Exception exception)
            {
                throw new SAMLSerializationException("Failed to convert the date time " + dateTimeString + ".", exception);
            }
        }

        /// <summary>
        /// Convert a date time to an xs:dateTime string in UTC.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns>The xs:dateTime string.</returns>
        public static string ToDateTimeString(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(dateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decode a Base64 encoded SAML message.
        /// </summary>
        /// <param name="base64String">The Base64 encoded UTF-8 XML.</param>
        /// <returns>The root element of a new XML document holding the message.</returns>
        public static XmlElement FromBase64String(string base64String)
        {
            try
            {
                XmlDocument xmlDocument = Xml.CreateDocument();
                xmlDocument.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(base64String)));
                return xmlDocument.DocumentElement;
            }
            catch (Exception exception)
            {
                throw new SAMLSerializationException("Failed to decode the Base64 encoded SAML message.", exception);
            }
        }

        /// <summary>
        /// Encode a SAML message to Base64.
        /// </summary>
        /// <param name="xmlElement">The XML element holding the message.</param>
        /// <returns>The Base64 encoded UTF-8 XML.</returns>
        public static string ToBase64String(XmlElement xmlElement)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlElement.OuterXml));
        }
    }
}
