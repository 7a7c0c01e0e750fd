namespace ComponentSpace.Saml2.Protocols
{
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents a SAML authentication query.
    /// </summary>
    public class AuthnQuery : SubjectQueryAbstractType
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML authentication query element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML authentication query element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("AuthnQuery", "urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Gets or sets the session index.
        /// </summary>
        public string SessionIndex { get; set; }

        /// <summary>
        /// Gets or sets the requested authentication context.
        /// </summary>
        public RequestedAuthnContext RequestedAuthnContext { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthnQuery"/> class.
        /// </summary>
        public AuthnQuery()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthnQuery"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the authentication query.</param>
        public AuthnQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an authentication query.");
            }

            SessionIndex = xmlElement.GetStringAttribute("SessionIndex");

            foreach (XmlElement childElement in xmlElement.GetChildElements())
            {
                if (Protocols.RequestedAuthnContext.IsValid(childElement))
                {
                    RequestedAuthnContext = new RequestedAuthnContext(childElement);
                }
            }
        }

        /// <summary>
        /// Converts this authentication query to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The authentication query XML element.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "AuthnQuery", "urn:oasis:names:tc:SAML:2.0:protocol");

            // Add the subject query attributes to the XML element.
            base.ToXml(xmlElement);

            xmlElement.SetStringAttribute("SessionIndex", SessionIndex);

            xmlElement.AddChild(RequestedAuthnContext?.ToXml(xmlDocument));

            return xmlElement;
        }
    }
}
