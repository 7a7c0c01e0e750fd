namespace ComponentSpace.Saml2.Protocols
{
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents a SAML authentication context list item.
    /// </summary>
    public class AuthnContextListItem
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML authentication context list item element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML authentication context list item element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            if (AuthnContextClassRef.IsValid(xmlElement))
            {
                return true;
            }

            if (AuthnContextDeclRef.IsValid(xmlElement))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the authentication context class reference.
        /// </summary>
        public AuthnContextClassRef AuthnContextClassRef { get; set; }

        /// <summary>
        /// Gets or sets the authentication context declaration reference.
        /// </summary>
        public AuthnContextDeclRef AuthnContextDeclRef { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthnContextListItem"/> class.
        /// </summary>
        public AuthnContextListItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthnContextListItem"/> class.
        /// </summary>
        /// <param name="authnContextClassRef">Authentication context class reference.</param>
        public AuthnContextListItem(AuthnContextClassRef authnContextClassRef)
        {
            AuthnContextClassRef = authnContextClassRef;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthnContextListItem"/> class.
        /// </summary>
        /// <param name="authnContextDeclRef">Authentication context declaration reference.</param>
        public AuthnContextListItem(AuthnContextDeclRef authnContextDeclRef)
        {
            AuthnContextDeclRef = authnContextDeclRef;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthnContextListItem"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the authentication context list item.</param>
        public AuthnContextListItem(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an authn context list item.");
            }

            if (AuthnContextClassRef.IsValid(xmlElement))
            {
                AuthnContextClassRef = new AuthnContextClassRef(xmlElement);
            }
            else if (AuthnContextDeclRef.IsValid(xmlElement))
            {
                AuthnContextDeclRef = new AuthnContextDeclRef(xmlElement);
            }
        }

        /// <summary>
        /// Converts this authentication context list item to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The authentication context XML element.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            if (AuthnContextClassRef != null)
            {
                return AuthnContextClassRef.ToXml(xmlDocument);
            }
            else if (AuthnContextDeclRef != null)
            {
                return AuthnContextDeclRef.ToXml(xmlDocument);
            }
            else
            {
                return null;
            }
        }
    }
}
