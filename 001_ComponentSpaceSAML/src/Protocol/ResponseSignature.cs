/*
 * Signs and verifies SAML response elements on top of the shared XmlSignature helpers. Every
 * public member first hands the element to Response.Validate and then delegates. Signing and
 * verifying both pass a new SignedResponse built over that same element, and signing also passes
 * the element's ResponseID attribute. The Generate overloads differ only in how key material is
 * supplied: a KeyInfo, a KeyInfoX509Data, a certificate collection, one certificate, or nothing;
 * each short form forwards to its long form with the default prefix list and null digest and
 * signature methods. Generate changes the element passed in by inserting the new signature as its
 * first child, and the class keeps no state between calls.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Utility class for adding and verifying a SAML response signature.
	/// </summary>
	public static class ResponseSignature
	{
		/// <summary>
		/// A static constructor runs once per application domain, before the first access to any
		/// member of this class, so the License.CheckLicense call precedes every signing,
		/// verification or inspection done here.
		/// </summary>
		static ResponseSignature()
		{
			License.CheckLicense();
		}

		/// <summary>
		/// Supplies the ResponseID value that each long Generate overload passes to
		/// XmlSignature.Generate. GetAttribute returns an empty string, not null, when the
		/// attribute is absent, so a missing attribute and ResponseID="" both throw
		/// SAMLSignatureException; ResponseID="_r1" returns "_r1" unchanged, with no trimming.
		/// </summary>
		private static string GetResponseId(XmlElement xmlElement)
		{
			string responseId = xmlElement.GetAttribute("ResponseID");

			if (string.IsNullOrEmpty(responseId))
				throw new SAMLSignatureException("The response ID is missing.");

			return responseId;
		}

		/// <summary>
		/// PrependChild puts the signature before all existing children, so it ends up as the first
		/// child of the response no matter what the response already contains; the response element
		/// itself is modified.
		/// </summary>
		private static void AddSignature(XmlElement xmlElement, XmlElement xmlSignature)
		{
			xmlElement.PrependChild(xmlSignature);
		}

		/// <summary>
		/// Answers only after Response.Validate has run on the element; the presence test itself is
		/// left to XmlSignature.IsSigned.
		/// </summary>
		public static bool IsSigned(XmlElement xmlElement)
		{
			Response.Validate(xmlElement);
			return XmlSignature.IsSigned(xmlElement);
		}
		
		/// <summary>
		/// Remove the signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message from which to remove the signature.</param>
		public static void RemoveSignature(XmlElement xmlElement)
		{
			// Validation runs first, so XmlSignature.RemoveSignature is reached only when
			// Response.Validate returns normally.
			Response.Validate(xmlElement);
			XmlSignature.RemoveSignature(xmlElement);
		}

		/// <summary>
		/// The default list of inclusive namespaces.
		/// </summary>
		public const string DefaultInclusiveNamespacesPrefixList = "#default samlp saml ds xs xsi";

		/// <summary>
		/// Generate a signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="keyInfo">The key info to be embedded in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The list of inclusive namespace prefixes.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// Response.Validate is called before GetResponseId reads the ResponseID, so its checks
			// always come first.
			Response.Validate(xmlElement);

			// Only null is replaced with DefaultInclusiveNamespacesPrefixList; an empty or custom
			// string is passed on unchanged. The short overloads already pass the default, so this
			// branch matters when a caller passes null to this long form.
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// The digest and signature method strings are passed on exactly as given, null
			// included, and a new SignedResponse over the same element accompanies the ResponseID;
			// GetResponseId throws before XmlSignature.Generate is entered if the ID is missing or
			// empty.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetResponseId(xmlElement), signingKey, keyInfo, new SignedResponse(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
			// The signature is added only after XmlSignature.Generate has returned, so it is not
			// among the response's children while that call runs.
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate a signature using the default inclusive namespaces list.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="keyInfo">The key info to be embedded in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo)
		{
			// Forwards with the default prefix list and null for both the digest and the signature
			// method, so XmlSignature.Generate receives null for both.
			Generate(xmlElement, signingKey, keyInfo, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate a signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="keyInfoX509Data">The key info to be embedded in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The list of inclusive namespace prefixes.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// Same sequence as the KeyInfo overload: validate, substitute the default prefix list
			// for null, sign using the ResponseID, then prepend the signature.
			Response.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// Here the KeyInfoX509Data itself is the key information argument, in place of a full
			// KeyInfo.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetResponseId(xmlElement), signingKey, keyInfoX509Data, new SignedResponse(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate a signature using the default inclusive namespaces list.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="keyInfoX509Data">The key info to be embedded in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data)
		{
			Generate(xmlElement, signingKey, keyInfoX509Data, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate a signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="x509Certificates">The certificates to be included in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The list of inclusive namespace prefixes.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Response.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// The whole certificate collection is passed on as given; this overload neither
			// filters nor orders the certificates.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetResponseId(xmlElement), signingKey, x509Certificates, new SignedResponse(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate a signature using the default inclusive namespaces list.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="x509Certificates">The certificates to be included in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates)
		{
			Generate(xmlElement, signingKey, x509Certificates, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate a signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="x509Certificate">The certificate to be included in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The list of inclusive namespace prefixes.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Response.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// Takes one X509Certificate2 in place of a collection; everything else matches the
			// collection overload.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetResponseId(xmlElement), signingKey, x509Certificate, new SignedResponse(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate a signature using the default inclusive namespaces list.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="x509Certificate">The certificate to be included in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate)
		{
			Generate(xmlElement, signingKey, x509Certificate, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate a signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		/// <param name="inclusiveNamespacesPrefixList">The list of inclusive namespace prefixes.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Response.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// Unlike the other long overloads, no key information argument is passed to
			// XmlSignature.Generate here, only the signing key.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetResponseId(xmlElement), signingKey, new SignedResponse(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate a signature using the default inclusive namespaces list.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be signed.</param>
		/// <param name="signingKey">The Asymmetric algorithm containg the private key for signing.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			// Forwards with the default prefix list and null digest and signature methods, like
			// the other short overloads.
			Generate(xmlElement, signingKey, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Verify the signature using explicit key information.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be verified.</param>
		/// <param name="keyInfo">The key info contain the key that was used to sign the message.</param>
		/// <returns>True if the signature is verified.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo)
		{
			// Returns XmlSignature.Verify's result directly; like Generate, it passes a new
			// SignedResponse built over the element being checked, here together with the caller's
			// KeyInfo.
			Response.Validate(xmlElement);
			return XmlSignature.Verify(xmlElement, keyInfo, new SignedResponse(xmlElement));
		}

		/// <summary>
		/// Verify the signature using explicit key information.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be verified.</param>
		/// <param name="keyInfoX509Data">The key info contain the key that was used to sign the message.</param>
		/// <returns>True if the signature is verified.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data)
		{
			// The KeyInfoX509Data is passed to XmlSignature.Verify as the key information, the
			// same form the matching Generate overload accepts.
			Response.Validate(xmlElement);
			return XmlSignature.Verify(xmlElement, keyInfoX509Data, new SignedResponse(xmlElement));
		}

		/// <summary>
		/// Verify the signature using the provided signing key.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be verified.</param>
		/// <param name="signingKey">The Asymmetric algorithm containing the public key for verification.</param>
		/// <returns>True if the signature is verified.</returns>
		public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			// Same validate-then-delegate pattern as the KeyInfo overload, with the caller's
			// AsymmetricAlgorithm passed to XmlSignature.Verify.
			Response.Validate(xmlElement);
			return XmlSignature.Verify(xmlElement, signingKey, new SignedResponse(xmlElement));
		}

		/// <summary>
		/// Verify the signature using the provided X.509 certificate. The certificate shouldn't be part of the signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be verified.</param>
		/// <param name="x509Certificate">The X.509 certificate containing the public key for verification.</param>
		/// <returns>True if the signature is verified.</returns>
		public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate)
		{
			Response.Validate(xmlElement);
			// The caller's certificate takes the place that the other overloads give to their key
			// argument.
			return XmlSignature.Verify(xmlElement, x509Certificate, new SignedResponse(xmlElement));
		}
		
		/// <summary>
		/// Verify the signature. The signing key (certificate) must be embedded in the signature as key information.
		/// This is the default.
		/// </summary>
		/// <param name="xmlElement">The SAML message to be verified.</param>
		/// <returns>True if the signature is verified.</returns>
		public static bool Verify(XmlElement xmlElement)
		{
			// No key argument is passed here, so XmlSignature.Verify is given only the element and
			// its SignedResponse wrapper.
			Response.Validate(xmlElement);
			return XmlSignature.Verify(xmlElement, new SignedResponse(xmlElement));
		}

		/// <summary>
		/// Get the key info from the signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message containing the signature.</param>
		/// <returns>The key info from the signature or null if none available.</returns>
		public static KeyInfo GetKeyInfo(XmlElement xmlElement)
		{
			// Both readers validate first and then return XmlSignature's result unchanged, with no
			// further checks here.
			Response.Validate(xmlElement);
			return XmlSignature.GetKeyInfo(xmlElement);
		}

		/// <summary>
		/// Get the the certificate from the signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message containing the signature.</param>
		/// <returns>The certificate from the signature or null if none available.</returns>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			Response.Validate(xmlElement);
			return XmlSignature.GetCertificate(xmlElement);
		}
	}
}
