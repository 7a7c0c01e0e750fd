namespace ComponentSpace.Saml2.Protocols
{
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;
    using ComponentSpace.Saml2.XmlSecurity;

    /// <summary>
    /// Represents a SAML assertion list item.
    /// </summary>
    public class AssertionListItem
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML assertion list item element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML assertion list item element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            if (SamlAssertion.IsValid(xmlElement))
            {
                return true;
            }

            if (EncryptedAssertion.IsValid(xmlElement))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the signed assertion.
        /// </summary>
        public XmlElement SignedAssertion { get; set; }

        /// <summary>
        /// Gets or sets the SAML assertion.
        /// </summary>
        public SamlAssertion SamlAssertion { get; set; }

        /// <summary>
        /// Gets or sets the encrypted assertion.
        /// </summary>
        public EncryptedAssertion EncryptedAssertion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionListItem"/> class.
        /// </summary>
        public AssertionListItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionListItem"/> class.
        /// </summary>
        /// <param name="samlAssertion">SAML assertion.</param>
        public AssertionListItem(SamlAssertion samlAssertion)
        {
            SamlAssertion = samlAssertion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionListItem"/> class.
        /// </summary>
        /// <param name="encryptedAssertion">Encrypted assertion.</param>
        public AssertionListItem(EncryptedAssertion encryptedAssertion)
        {
            EncryptedAssertion = encryptedAssertion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionListItem"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the assertion list item.</param>
        public AssertionListItem(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an assertion list item.");
            }

            if (SamlAssertion.IsValid(xmlElement))
            {
                if (XmlSecurityUtility.IsSigned(xmlElement))
                {
                    SignedAssertion = xmlElement;
                }
                else
                {
                    SamlAssertion = new SamlAssertion(xmlElement);
                }
                return;
            }

            if (EncryptedAssertion.IsValid(xmlElement))
            {
                EncryptedAssertion = new EncryptedAssertion(xmlElement);
            }
        }

        /// <summary>
        /// Converts this assertion list item to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The assertion list item XML element.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            if (SignedAssertion != null)
            {
                return (XmlElement)xmlDocument.ImportNode(SignedAssertion, true);
            }
            else if (SamlAssertion != null)
            {
                return SamlAssertion.ToXml(xmlDocument);
            }
            else if (EncryptedAssertion != null)
            {
                return EncryptedAssertion.ToXml(xmlDocument);
            }
            else
            {
                return null;
            }
        }
    }
}
