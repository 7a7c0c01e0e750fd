/*
 * Holds an Organization element of SAML 2.0 metadata as an optional extensions block plus three
 * lists of localized names, display names and URLs. The XML constructor validates the element,
 * then walks its direct children once and passes each recognized one to the matching class's
 * IsValid check and XML constructor. ToXml works the other way, asking each held object to build
 * its own element inside the caller's document. The lists start empty, so an instance made with
 * the default constructor serializes to a bare Organization element.
 */
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents an organization.
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// Determines whether the XML element is a valid organization.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid organization.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Both the local name and the namespace must match by ordinal, case-sensitive
            // comparison, and the prefix is ignored, so md:Organization and an Organization
            // element under a default namespace declaration both pass.
            return xmlElement.LocalName.Equals("Organization") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// The extensions.
        /// </summary>
        private Extensions extensions;

        /// <summary>
        /// The organization names.
        /// </summary>
        private IList<OrganizationName> organizationNames = new List<OrganizationName>();

        /// <summary>
        /// The organization display names.
        /// </summary>
        private IList<OrganizationDisplayName> organizationDisplayNames = new List<OrganizationDisplayName>();

        /// <summary>
        /// The organization URLs.
        /// </summary>
        private IList<OrganizationURL> organizationURLs = new List<OrganizationURL>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Organization"/> class.
        /// </summary>
        public Organization()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Organization class.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        public Organization(XmlElement xmlElement)
        {
            // Validation happens before any child is read, so a wrong element throws without
            // filling any field. In the loop, text, whitespace and comment nodes are skipped and
            // unrecognized elements are dropped silently. Names, display names and URLs are
            // appended in document order, and if more than one Extensions child appears only the
            // last one is kept.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not an organization.");
            
            // Read the XML and instantiate the appropriate objects.
            foreach (XmlNode node in xmlElement.ChildNodes)
                if (node is XmlElement childElement)
                    if (Extensions.IsValid(childElement))
                        extensions = new Extensions(childElement);
                    else if (OrganizationName.IsValid(childElement))
                        organizationNames.Add(new OrganizationName(childElement));
                    else if (OrganizationDisplayName.IsValid(childElement))
                        organizationDisplayNames.Add(new OrganizationDisplayName(childElement));
                    else if (OrganizationURL.IsValid(childElement))
                        organizationURLs.Add(new OrganizationURL(childElement));
        }

        /// <summary>
        /// Gets or sets the extensions.
        /// </summary>
        /// <value>The extensions.</value>
        public Extensions Extensions
        {
            // The field stays null unless an Extensions child was read or a value was set, and
            // ToXml checks for that null.
            get => extensions;
            set => extensions = value;
        }

        /// <summary>
        /// Gets or sets the organization names.
        /// </summary>
        /// <value>The organization names.</value>
        public IList<OrganizationName> OrganizationNames
        {
            // The getter hands out the live list, so callers can add entries in place, while the
            // setter replaces the list reference itself.
            get => organizationNames;
            set => organizationNames = value;
        }

        /// <summary>
        /// Gets or sets the organization display names.
        /// </summary>
        /// <value>The organization display names.</value>
        public IList<OrganizationDisplayName> OrganizationDisplayNames
        {
            get => organizationDisplayNames;
            set => organizationDisplayNames = value;
        }

        /// <summary>
        /// Gets or sets the organization URLs.
        /// </summary>
        /// <value>The organization URLs.</value>
        public IList<OrganizationURL> OrganizationURLs
        {
            get => organizationURLs;
            set => organizationURLs = value;
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // The element belongs to the given document but is not attached to it, so the caller
            // decides where the returned element goes.
            XmlElement organizationElement = xmlDocument.CreateElement("md",
                "Organization", "urn:oasis:names:tc:SAML:2.0:metadata");

            // Children are always written as extensions, then names, then display names, then
            // URLs, so input that mixed these kinds comes back reordered.
            if (extensions != null)
                organizationElement.AppendChild(extensions.ToXml(xmlDocument));

            // Add the organization names.
            foreach (OrganizationName organizationName in organizationNames)
                organizationElement.AppendChild(organizationName.ToXml(xmlDocument));

            // Add the organization display names.
            foreach (OrganizationDisplayName organizationDisplayName in organizationDisplayNames)
                organizationElement.AppendChild(organizationDisplayName.ToXml(xmlDocument));

            // Add the organization URLs.
            foreach (OrganizationURL organizationURL in organizationURLs)
                organizationElement.AppendChild(organizationURL.ToXml(xmlDocument));

            return organizationElement;
        }
    }
}
