using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates a factory that creates signed assertions.
	/// </summary>
	internal class SignedAssertionFactory : ISignedXmlFactory
	{
		/// <summary>
		/// Create a signed XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The signed XML.</returns>
		public SignedXml Create(XmlElement xmlElement)
		{
			return new SignedAssertion(xmlElement);
		}
	}
}
