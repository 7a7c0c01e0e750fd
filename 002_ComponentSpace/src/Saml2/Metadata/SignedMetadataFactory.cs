/*
 * Supplies the ISignedXmlFactory hook that turns a metadata XML element into a SignedMetadata
 * object, so code working through the interface gets the metadata-specific SignedXml type.
 */
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents a signed metadata factory.
    /// Used to create a SignedMetadata object.
    /// </summary>
    internal class SignedMetadataFactory : ISignedXmlFactory
    {
        /// <summary>
        /// Create a SignedMetadata object from the XML element.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        /// <returns>The SignedMetadata object.</returns>
        public SignedXml Create(XmlElement xmlElement)
        {
            // Each call creates a new object bound to the given element, and nothing is cached or
            // shared between calls.
            return new SignedMetadata(xmlElement);
        }
    }
}
