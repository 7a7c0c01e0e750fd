/*
 * Models an OrganizationURL metadata element on the localized-URI base type, which receives the
 * URI and language given to the two-argument constructor. This class fixes the element name used
 * for validation, reading and writing.
 */
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents an organization URL.
    /// </summary>
    public class OrganizationURL : LocalizedURIType
    {
        /// <summary>
        /// Determines whether the XML element is a valid organization URL.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid organization URI.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // This separates URL elements from the name elements that share the Organization
            // parent, and it accepts only the exact local name in the metadata namespace.
            return xmlElement.LocalName.Equals("OrganizationURL") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationURL class.
        /// </summary>
        public OrganizationURL()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationURL class.
        /// Initializes an instance with the URI and language.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="language">Language.</param>
        public OrganizationURL(string uri, string language)
            : base(uri, language)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OrganizationURL class.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        public OrganizationURL(XmlElement xmlElement)
            : base(xmlElement)
        {
            // Base constructor calls run before the body, so the base type has read the element
            // before this check, and the exception comes afterwards if the name or namespace is
            // wrong.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not an organization URL.");
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement organizationURLElement = xmlDocument.CreateElement("md",
                "OrganizationURL", "urn:oasis:names:tc:SAML:2.0:metadata");

            // This resolves to the overload taking an XmlElement rather than recursing, because
            // the argument is an element, not a document.
            ToXml(organizationURLElement);

            return organizationURLElement;
        }
    }
}
