using System.Xml;
using System.Security.Cryptography.Xml;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports a factory for creating SignedMessages.
	/// </summary>
	class SignedMessageFactory : ISignedXmlFactory
	{
		/// <summary>
		/// Create a new SignedXml instance based upon the specified xmlElement.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The SignedXml.</returns>
		public SignedXml Create(XmlElement xmlElement)
		{
			return new SignedMessage(xmlElement);
		}
	}
}
