/*
 * Wraps an OrganizationDisplayName metadata element around the shared localized-name base type and
 * adds only the element's identity. The XML constructor checks that the element really is a
 * display name, and ToXml creates that element and lets the base type fill in its content.
 */
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents an organization display name.
    /// </summary>
    public class OrganizationDisplayName : LocalizedNameType
    {
        /// <summary>
        /// Determines whether the XML element is a valid organization display name.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid organization display name.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Only the exact local name OrganizationDisplayName in the metadata namespace matches,
            // and an OrganizationName element fails here, which is how Organization tells the two
            // apart.
            return xmlElement.LocalName.Equals("OrganizationDisplayName") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationDisplayName class.
        /// </summary>
        public OrganizationDisplayName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationDisplayName class.
        /// Initializes an instance with the name and language.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="language">Language.</param>
        public OrganizationDisplayName(string name, string language)
            : base(name, language)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationDisplayName class.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        public OrganizationDisplayName(XmlElement xmlElement)
            : base(xmlElement)
        {
            // C# runs the base initializer first, so the base type has already read the element
            // when this check runs, and an invalid element throws only after that parse.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not an organization display name.");
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement organizationDisplayNameElement = xmlDocument.CreateElement("md",
                "OrganizationDisplayName", "urn:oasis:names:tc:SAML:2.0:metadata");

            // The argument is an element, not a document, so this resolves to the XmlElement
            // overload, which is not declared in this class, and does not recurse. That overload
            // writes the inherited content into the new element, which is returned unattached.
            ToXml(organizationDisplayNameElement);

            return organizationDisplayNameElement;
        }
    }
}
