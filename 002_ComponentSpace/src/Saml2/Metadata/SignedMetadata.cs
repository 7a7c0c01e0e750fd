/*
 * Extends SignedXml so that looking up a reference by ID can only resolve to the single element
 * given to the constructor, which is also the signing context. GetIdElement returns that element
 * when its ID attribute equals the requested id; otherwise it logs and returns null, so the
 * reference cannot be resolved.
 */
using System.Xml;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents a signed SAML2 metadata element.
    /// </summary>
    internal class SignedMetadata : SignedXml
    {
        private XmlElement signedElement;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignedMetadata"/> class.
        /// </summary>
        /// <param name="xmlElement">The signed element.</param>
        public SignedMetadata(XmlElement xmlElement) : base(xmlElement)
        {
            this.signedElement = xmlElement;
        }

        /// <summary>
        /// Gets the ID element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="id">The ID.</param>
        /// <returns>The signed element if its ID matches; otherwise null.</returns>
        public override XmlElement GetIdElement(XmlDocument document, string id)
        {
            if (signedElement == null)
            {
                Utility.Diagnostics.Verbose("A signed SAML metadata element hasn't been specified.");
                return null;
            }

            // The comparison is exact and untrimmed. GetAttribute returns an empty string when ID
            // is absent, so an element without an ID never matches a reference "#abc" (id "abc"),
            // and an ID of " abc" would not match either.
            if (signedElement.GetAttribute("ID") != id)
            {
                Utility.Diagnostics.Verbose("The SAML metadata ID {0} doesn't match the expected ID {1}.", signedElement.GetAttribute("ID"), id);
                return null;
            }

            return signedElement;
        }
    }
}
