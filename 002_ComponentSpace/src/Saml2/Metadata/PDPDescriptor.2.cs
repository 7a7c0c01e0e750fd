/*
 * Models a policy decision point role in SAML 2.0 metadata. On top of the common role descriptor
 * data it keeps authorization decision query endpoints, assertion ID request endpoints and name ID
 * format strings. Reading lets the base type parse the shared part, validates the element, then
 * sorts each metadata-namespace child into the matching list by local name. Writing creates a
 * PDPDescriptor element, has the base type add its part, then appends the three lists, with each
 * endpoint serialized into a freshly named element.
 */
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents a PDP descriptor.
    /// </summary>
    public class PDPDescriptor : RoleDescriptorType
    {
        /// <summary>
        /// Determines whether the XML element is a valid PDP descriptor.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid PDP descriptor.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Requires the local name PDPDescriptor and the metadata namespace, so a plain
            // RoleDescriptor element fails this check.
            return xmlElement.LocalName.Equals("PDPDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// The authorization decision query services.
        /// </summary>
        private IList<EndpointType> authzServices = new List<EndpointType>();

        /// <summary>
        /// The assertion ID request services.
        /// </summary>
        private IList<EndpointType> assertionIDRequestServices = new List<EndpointType>();

        /// <summary>
        /// The name ID formats.
        /// </summary>
        private IList<string> nameIDFormats = new List<string>();

        /// <summary>
        /// Initializes a new instance of the PDPDescriptor class.
        /// </summary>
        public PDPDescriptor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PDPDescriptor"/> class.
        /// </summary>
        /// <param name="xmlElement">Xml element.</param>
        public PDPDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            // The base constructor has already parsed the element when this runs. In the loop,
            // children outside the metadata namespace and unrecognized local names are ignored.
            // Both service kinds use the same EndpointType class, so only the element name that
            // was read decides which list an endpoint joins. NameIDFormat text is trimmed, so
            // surrounding whitespace or line breaks in the XML do not end up in the stored string.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not a PDP descriptor.");

            // Read the XML and instantiate the objects.
            foreach (XmlNode node in xmlElement.ChildNodes)
                if (node is XmlElement childElement)
                    if (childElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata"))
                        if (childElement.LocalName.Equals("AuthzService"))
                            authzServices.Add(new EndpointType(childElement));
                        else if (childElement.LocalName.Equals("AssertionIDRequestService"))
                            assertionIDRequestServices.Add(new EndpointType(childElement));
                        else if (childElement.LocalName.Equals("NameIDFormat"))
                            nameIDFormats.Add(childElement.InnerText.Trim());
        }

        /// <summary>
        /// Gets or sets the authorization decision query services.
        /// </summary>
        /// <value>The authorization decision query services.</value>
        public IList<EndpointType> AuthzServices
        {
            // As with the other lists, the getter exposes the live list and the setter swaps the
            // reference.
            get => authzServices;
            set => authzServices = value;
        }

        /// <summary>
        /// Gets or sets the assertion ID request services.
        /// </summary>
        /// <value>The assertion ID request services.</value>
        public IList<EndpointType> AssertionIDRequestServices
        {
            get => assertionIDRequestServices;
            set => assertionIDRequestServices = value;
        }

        /// <summary>
        /// Gets or sets the name ID formats.
        /// </summary>
        /// <value>The name ID formats.</value>
        public IList<string> NameIDFormats
        {
            get => nameIDFormats;
            set => nameIDFormats = value;
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // Calling the base first puts whatever it writes ahead of the PDP-specific children.
            // Those children then follow as all AuthzService elements, then all
            // AssertionIDRequestService elements, then all NameIDFormat elements, whatever order
            // they were read in.
            XmlElement idpDescriptorElement = xmlDocument.CreateElement("md", "PDPDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

            // Add the role descriptor attributes.
            base.ToXml(idpDescriptorElement);

            // Add the authorization decision query services.
            foreach (EndpointType authzService in authzServices)
            {
                // EndpointType only writes into an element it is given, so the element name that
                // separates the two service kinds is chosen here. OwnerDocument is the document
                // passed in, because the parent element was created from it.
                XmlElement authzServiceElement = idpDescriptorElement.OwnerDocument.CreateElement("md",
                    "AuthzService", "urn:oasis:names:tc:SAML:2.0:metadata");
                authzService.ToXml(authzServiceElement);
                idpDescriptorElement.AppendChild(authzServiceElement);
            }

            // Add the assertion ID request services.
            foreach (EndpointType assertionIDRequestService in assertionIDRequestServices)
            {
                XmlElement assertionIDRequestServiceElement = idpDescriptorElement.OwnerDocument.CreateElement("md",
                    "AssertionIDRequestService", "urn:oasis:names:tc:SAML:2.0:metadata");
                assertionIDRequestService.ToXml(assertionIDRequestServiceElement);
                idpDescriptorElement.AppendChild(assertionIDRequestServiceElement);
            }

            // Add the name ID formats.
            foreach (string nameIDFormat in nameIDFormats)
            {
                XmlElement nameIDFormatElement = idpDescriptorElement.OwnerDocument.CreateElement("md",
                    "NameIDFormat", "urn:oasis:names:tc:SAML:2.0:metadata");
                // The format string becomes a text node, so XmlDocument escapes characters such as
                // & or < on output, and an empty string gives an empty NameIDFormat element.
                nameIDFormatElement.AppendChild(idpDescriptorElement.OwnerDocument.CreateTextNode(nameIDFormat));
                idpDescriptorElement.AppendChild(nameIDFormatElement);
            }

            return idpDescriptorElement;
        }
    }
}
