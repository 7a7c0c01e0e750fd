/*
 * Models an OrganizationName metadata element and leaves its content to the localized-name base
 * type. This class contributes only the element identity, which it checks when reading from XML
 * and uses when creating the element in ToXml.
 */
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents an organization name.
    /// </summary>
    public class OrganizationName : LocalizedNameType
    {
        /// <summary>
        /// Determines whether the XML element is a valid organization name.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid organization name.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // A display-name or URL element fails this test, because the local name must be
            // exactly OrganizationName, compared case-sensitively, in the metadata namespace.
            return xmlElement.LocalName.Equals("OrganizationName") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationName class.
        /// </summary>
        public OrganizationName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationName class.
        /// Initializes an instance with the name and language.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="language">Language.</param>
        public OrganizationName(string name, string language)
            : base(name, language)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationName class.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        public OrganizationName(XmlElement xmlElement)
            : base(xmlElement)
        {
            // This runs after base(xmlElement) has parsed the element, so a mismatched element is
            // read by the base type first and then rejected with a SAMLSerializationException.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not an organization name.");
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement organizationNameElement = xmlDocument.CreateElement("md",
                "OrganizationName", "urn:oasis:names:tc:SAML:2.0:metadata");

            // Passing an element selects the inherited XmlElement overload, which fills in the
            // content. The created element carries the md prefix and is left for the caller to
            // append.
            ToXml(organizationNameElement);

            return organizationNameElement;
        }
    }
}
