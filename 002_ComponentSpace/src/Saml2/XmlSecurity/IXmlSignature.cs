using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ComponentSpace.Saml2.XmlSecurity
{
	/// <summary>
	/// XML signature generation and verification interface.
	/// </summary>
	public interface IXmlSignature
	{
		/// <summary>
		/// Generate an enveloped signature for the XML element.
		/// </summary>
		/// <param name="unsignedElement">The unsigned element to sign.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="digestAlgorithm">The digest algorithm to apply to the signed element.</param>
		/// <param name="signatureAlgorithm">The signature algorithm to apply to the signed element.</param>
		/// <param name="inclusiveNamespacesPrefixList">
		/// A white space delimited list of namespace prefixes to be treated as inclusive component
		/// as specified by the exclusive canonicalization specification.
		/// </param>
		/// <param name="x509Certificate">An optional certificate whose details are included in the signature.</param>
		/// <returns>The signed element.</returns>
		XmlElement Generate(XmlElement unsignedElement, AsymmetricAlgorithm signingKey, string digestAlgorithm, string signatureAlgorithm, string inclusiveNamespacesPrefixList = null, X509Certificate2 x509Certificate = null);

		/// <summary>
		/// Verify the signed element signature.
		/// </summary>
		/// <param name="signedElement">The signed element to verify.</param>
		/// <param name="verifyingKey">The key verifying key.</param>
		/// <returns>Whether the element signature is successfully verified.</returns>
		bool Verify(XmlElement signedElement, AsymmetricAlgorithm verifyingKey);
	}
}
