using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The AuthenticationStatement class models the SAML AuthenticationStatement element.
    /// </summary>
    public class AuthenticationStatement : SubjectStatement
    {
        /// <summary>
        /// Determine if the XML element contains a valid SAML authentication statement.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML authentication statement.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AuthenticationStatement") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private string authenticationMethod;
        private DateTime authenticationInstant;

        /// <summary>
        /// Initialize a new instance of the AuthenticationStatement class.
        /// </summary>
        public AuthenticationStatement()
        {
        }

        /// <summary>
        /// Initialize a new instance of the AuthenticationStatement class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an authentication statement.</param>
        public AuthenticationStatement(XmlElement xmlElement) : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not an authentication statement.");
            }

            if (xmlElement.HasAttribute("AuthenticationMethod"))
            {
                authenticationMethod = xmlElement.GetAttribute("AuthenticationMethod").Trim();
            }

            if (xmlElement.HasAttribute("AuthenticationInstant"))
            {
                authenticationInstant = SAML.ToDateTime(xmlElement.GetAttribute("AuthenticationInstant").Trim());
            }
        }

        /// <summary>
        /// Get or set the authentication method.
        /// </summary>
        public string AuthenticationMethod
        {
            get {return authenticationMethod;}
            set {authenticationMethod = value;}
        }

        /// <summary>
        /// Get or set the authentication instant.
        /// </summary>
        public DateTime AuthenticationInstant
        {
            get {return authenticationInstant;}
            set {authenticationInstant = value;}
        }

        /// <summary>
        /// Create an XML SAML authentication statement element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML authentication statement.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "AuthenticationStatement", SAML.NamespaceURI);

            xmlElement.SetAttribute("AuthenticationMethod", authenticationMethod);
            xmlElement.SetAttribute("AuthenticationInstant", SAML.ToDateTimeString(authenticationInstant));

            XmlElement subjectXmlElement = base.ToXml(xmlDocument);

            if (subjectXmlElement != null)
            {
                xmlElement.AppendChild(subjectXmlElement);
            }

            return xmlElement;
        }
    }
}
