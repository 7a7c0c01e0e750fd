using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ComponentSpace.Saml2.XmlSecurity.Signature
{
	/// <summary>
	/// Interface for XML signatures.
	/// </summary>
	public interface IXmlSignature
	{
		/// <summary>
		/// Generates an XML signature for an XML element.
		/// </summary>
		/// <param name="unsignedElement">The unsigned XML element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="digestAlgorithm">The digest algorithm.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list or null to exclude the list.</param>
		/// <param name="x509Certificate">The X509 certificate or null to exclude the key info.</param>
		/// <returns>The signed XML element.</returns>
		XmlElement Generate(XmlElement unsignedElement, AsymmetricAlgorithm signingKey,
			string digestAlgorithm, string signatureAlgorithm, string inclusiveNamespacesPrefixList = null, X509Certificate2 x509Certificate = null);

		/// <summary>
		/// Verifies the signature on an XML element.
		/// </summary>
		/// <param name="signedElement">The signed element.</param>
		/// <param name="verifyingKey">The verifying key or null to use the signed element's key info.</param>
		/// <returns>
		/// True if the signature in the element is valid, otherwise false.
		/// </returns>
		bool Verify(XmlElement signedElement, AsymmetricAlgorithm verifyingKey);
	}
}
