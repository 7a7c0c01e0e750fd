using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.Saml2.XmlSecurity.Signature
{
	/// <summary>
	/// Interface for SignedXml factories.
	/// </summary>
    internal interface ISignedXmlFactory
    {
        /// <summary>
        /// Create a SignedXml instance.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>The instance.</returns>
		SignedXml Create(XmlElement xmlElement);
    }
}
