using System.Xml;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Defines the interface for an instance that instantiates a signed XML document from XML.
	/// </summary>
	internal interface ISignedXmlFactory
	{
		/// <summary>
		/// Create a potential-signed XML document from XML.
		/// </summary>
		/// <param name="xmlElement">The XML.</param>
		/// <returns>The signed XML document.</returns>
		SignedXml Create(XmlElement xmlElement);
	}
}
