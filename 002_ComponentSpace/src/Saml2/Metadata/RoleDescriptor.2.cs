/*
 * Represents a generic RoleDescriptor metadata element whose content is handled entirely by the
 * role descriptor base type. This class supplies the element name, and its parameterless ToXml
 * also creates a new document to host the result.
 */
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using Saml = ComponentSpace.SAML2;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents a role descriptor.
    /// </summary>
    public class RoleDescriptor : RoleDescriptorType
    {
        /// <summary>
        /// Determines whether the XML element is a valid role descriptor.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid role descriptor.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("RoleDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Initializes a new instance of the RoleDescriptor class.
        /// </summary>
        public RoleDescriptor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RoleDescriptor class.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        public RoleDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            // As in the other metadata types, the check follows the base parse, so the exception
            // is raised only after base(xmlElement) has read the element.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not a role descriptor.");
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml()
        {
            // Each call builds a fresh document. Appending the created element makes it that
            // document's root, so the returned element's OwnerDocument is a complete standalone
            // document rather than a detached node.
            XmlDocument xmlDocument = Saml.Utility.Xml.CreateDocument();
            XmlElement xmlElement = ToXml(xmlDocument);
            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("md",
                "RoleDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

            // base.ToXml fills the new element with the role descriptor content that this class
            // shares with PDPDescriptor.
            base.ToXml(xmlElement);

            return xmlElement;
        }
    }
}
