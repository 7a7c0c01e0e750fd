/*
 * Signs SAML protocol messages and verifies their signatures, passing the XML signature work to
 * XmlSignature and only choosing where the signature goes. Every Generate overload takes the same
 * path: a null prefix list is replaced with the default, the message's ID is read, XmlSignature
 * builds a signature element using a SignedMessage bound to this message, and that element is
 * copied into the message's document and inserted after the Issuer child. The overloads differ
 * only in what they pass along with the signing key: a KeyInfo, X509 data, a certificate
 * collection, one certificate, or nothing. Detection, removal, verification and key or certificate
 * lookup are forwarded to XmlSignature, and each Verify call gets a new SignedMessageFactory.
 * SignedMessage narrows SignedXml's ID lookup so that a reference resolves only to the one element
 * it was built for. No state is shared between calls apart from constants.
 */
#region Using directives

using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.XmlSecurity.Signature;

#endregion

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Provides helper methods for generating and verifying a signature in a SAML message.
	/// </summary>
	/// <remarks>
	/// The signature is detached but uses an internal reference.
	/// </remarks>
	public static class SAMLMessageSignature
	{
		// To find the location to insert the signature.
		private const string issuerXPath = "*[local-name(.) = 'Issuer' and namespace-uri(.) = 'urn:oasis:names:tc:SAML:2.0:assertion']";

		/// <summary>
		/// The default inclusive namespaces prefix list.
		/// </summary>
		public const string DefaultInclusiveNamespacesPrefixList = "#default samlp saml ds xs xsi";

		/// <summary>
		/// Static initializer.
		/// </summary>
		static SAMLMessageSignature()
		{
			// Runs once, before the first use of any member of this class, as the CLR does for
			// every static constructor; if it throws, that use and every later one fail with a
			// TypeInitializationException.
			License.Check();
		}

		/// <summary>
		/// Gets the SAML message ID.
		/// </summary>
		/// <param name="xmlElement">The SAML message as an XML element.</param>
		/// <returns>The ID.</returns>
		private static string GetMessageId(XmlElement xmlElement)
		{
			// GetAttribute returns an empty string, not null, when the attribute is absent, so
			// Trim never sees null. An ID made only of spaces trims to empty and is rejected
			// below. The ID as written is the one the signature's reference will point at.
			string id = xmlElement.GetAttribute("ID");

			// A missing, empty or all-whitespace ID throws here instead of producing a signature
			// whose reference points at nothing.
			if (string.IsNullOrEmpty(id.Trim()))
				throw new SAMLSignatureException("The SAML message ID is missing.");

			return id;
		}

		/// <summary>
		/// Adds the signature to the SAML message XML element in the correct location.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="xmlSignature">The signature XML element.</param>
		private static void AddSignature(XmlElement xmlElement, XmlElement xmlSignature)
		{
			// The signature element may belong to a different XmlDocument, and InsertAfter and
			// PrependChild throw ArgumentException for a node owned by another document. A deep
			// copy owned by the message's document is therefore made first, and the copy is what
			// gets inserted.
			xmlSignature = (XmlElement)xmlElement.OwnerDocument.ImportNode(xmlSignature, true);

			// The XPath has no axis prefix, so it looks only at direct children of the message. It
			// matches Issuer by local name and the SAML 2.0 assertion namespace URI, so any prefix
			// works. An Issuer nested deeper, such as one inside an assertion, is not found.
			XmlElement xmlIssuerElement = (XmlElement)xmlElement.SelectSingleNode(issuerXPath);

			// With an Issuer present, children Issuer, Status become Issuer, Signature, Status.
			// Without one, the signature becomes the very first child. An existing signature is
			// left in place, so signing an already signed message adds a second one unless
			// RemoveSignature is called first.
			if (xmlIssuerElement != null)
				xmlElement.InsertAfter(xmlSignature, xmlIssuerElement);
			else
				xmlElement.PrependChild(xmlSignature);
		}

		/// <summary>
		/// Detects if the SAML message is signed.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <returns>Whether the SAML message is signed.</returns>
		public static bool IsSigned(XmlElement xmlElement)
		{
			return XmlSignature.IsSigned(xmlElement);
		}

		/// <summary>
		/// Removes the signature from the SAML message.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		public static void RemoveSignature(XmlElement xmlElement)
		{
			XmlSignature.RemoveSignature(xmlElement);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and KeyInfo to provide the verification key.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="keyInfo">The key info.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest algorithm.</param>
		/// <param name="signatureMethod">The signature algorithm.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			KeyInfo keyInfo, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// Only null gets the default; an empty string is passed on unchanged. The shorter
			// overloads pass the default explicitly and pass null for both algorithms, which
			// leaves that choice to XmlSignature.Generate.
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// C# evaluates arguments left to right, so GetMessageId throws before any signing work
			// starts, and a message with no ID is left unchanged. The SignedMessage wraps this
			// same element, so the reference resolved while signing is this message and not some
			// other element with the same ID.
			XmlElement xmlSignature =
				XmlSignature.Generate(xmlElement, GetMessageId(xmlElement), signingKey, keyInfo, new SignedMessage(xmlElement),
				inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			// The signature is built first and only then placed into the message, so if
			// XmlSignature.Generate throws, nothing has been added.
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and KeyInfo to provide the verification key.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="keyInfo">The key info.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo)
		{
			// The null digest and signature methods are forwarded as they are, so the algorithms
			// used are whatever XmlSignature.Generate picks for null.
			Generate(xmlElement, signingKey, keyInfo, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and X509 data to provide the verification information.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="keyInfoX509Data">The key info X509 Data.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest algorithm.</param>
		/// <param name="signatureMethod">The signature algorithm.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			KeyInfoX509Data keyInfoX509Data, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// Same steps as the KeyInfo overload; only the key argument differs, here the X509
			// data.
			XmlElement xmlSignature =
				XmlSignature.Generate(xmlElement, GetMessageId(xmlElement), signingKey, keyInfoX509Data, new SignedMessage(xmlElement),
				inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and X509 data to provide the verification information.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="keyInfoX509Data">The key info X509 Data.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			KeyInfoX509Data keyInfoX509Data)
		{
			Generate(xmlElement, signingKey, keyInfoX509Data,
				DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and X509 certificates to provide the verification information.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="x509Certificates">The X509 certificates.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest algorithm.</param>
		/// <param name="signatureMethod">The signature algorithm.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			X509Certificate2Collection x509Certificates, string inclusiveNamespacesPrefixList,
			string digestMethod, string signatureMethod)
		{
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// A certificate collection is forwarded instead of a single certificate. Any check on
			// an empty or null collection happens inside XmlSignature.Generate, not here.
			XmlElement xmlSignature =
				XmlSignature.Generate(xmlElement, GetMessageId(xmlElement), signingKey, x509Certificates, new SignedMessage(xmlElement),
				inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and X509 certificates to provide the verification information.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="x509Certificates">The X509 certificates.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			X509Certificate2Collection x509Certificates)
		{
			Generate(xmlElement, signingKey, x509Certificates,
				DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and X509 certificate to provide the verification information.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest algorithm.</param>
		/// <param name="signatureMethod">The signature algorithm.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			X509Certificate2 x509Certificate, string inclusiveNamespacesPrefixList,
			string digestMethod, string signatureMethod)
		{
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// A single certificate is forwarded; the ID check, the default prefix list and the
			// placement are the same as in the other overloads.
			XmlElement xmlSignature =
				XmlSignature.Generate(xmlElement, GetMessageId(xmlElement), signingKey, x509Certificate, new SignedMessage(xmlElement),
				inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key and X509 certificate to provide the verification information.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="x509Certificate">The X509 certificate.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			X509Certificate2 x509Certificate)
		{
			Generate(xmlElement, signingKey, x509Certificate,
				DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest algorithm.</param>
		/// <param name="signatureMethod">The signature algorithm.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
			string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// Only the signing key is handed over, with no KeyInfo, X509 data or certificate to
			// accompany it.
			XmlElement xmlSignature =
				XmlSignature.Generate(xmlElement, GetMessageId(xmlElement), signingKey, new SignedMessage(xmlElement),
				inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generates a signature in a SAML message using the signing key.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			// As in the other short overloads, both algorithm arguments are null.
			Generate(xmlElement, signingKey,
				DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Verifies the signature in the SAML message using the verification key.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="keyInfo">The key info.</param>
		/// <returns>
		/// Whether the signature is verified correctly.
		/// </returns>
		public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo)
		{
			// A new factory is created on every call, so no state carries over between
			// verifications. The Verify overloads differ only in the verification material passed
			// to XmlSignature.Verify.
			return XmlSignature.Verify(xmlElement, keyInfo, new SignedMessageFactory());
		}

		/// <summary>
		/// Verifies the signature in the SAML message using the X509 verification data.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="keyInfoX509Data">The keyInfo X509 data.</param>
		/// <returns>
		/// Whether the signature is verified correctly.
		/// </returns>
		public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data)
		{
			return XmlSignature.Verify(xmlElement, keyInfoX509Data, new SignedMessageFactory());
		}

		/// <summary>
		/// Verifies the signature in the SAML message using the X509 certificate.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <returns>
		/// Whether the signature is verified correctly.
		/// </returns>
		public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate)
		{
			return XmlSignature.Verify(xmlElement, x509Certificate, new SignedMessageFactory());
		}

		/// <summary>
		/// Verifies the signature in the SAML message using the verification key.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <returns>
		/// Whether the signature is verified correctly.
		/// </returns>
		public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			return XmlSignature.Verify(xmlElement, signingKey, new SignedMessageFactory());
		}

		/// <summary>
		/// Verifies the SAML message signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <returns>
		/// Whether the signature is verified correctly.
		/// </returns>
		public static bool Verify(XmlElement xmlElement)
		{
			// No verification key or certificate is supplied, so which key is checked against is
			// decided inside XmlSignature.Verify.
			return XmlSignature.Verify(xmlElement, new SignedMessageFactory());
		}

		/// <summary>
		/// Returns the KeyInfo for the SAML message signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <returns>Returns the KeyInfo.</returns>
		/// <exception cref="SAMLSignatureException">The signature is invalid or not present.</exception>
		/// <exception cref="SAMLSignatureException">The signature refers to more than the SAML message.</exception>
		/// <exception cref="SAMLSignatureException">The KeyInfo element is missing.</exception>
		public static KeyInfo GetKeyInfo(XmlElement xmlElement)
		{
			return XmlSignature.GetKeyInfo(xmlElement);
		}

		/// <summary>
		/// Returns the X509 certificate for the SAML message signature.
		/// </summary>
		/// <param name="xmlElement">The SAML message element.</param>
		/// <returns>Returns the X509 certificate.</returns>
		/// <exception cref="SAMLSignatureException">The signature is invalid or not present.</exception>
		/// <exception cref="SAMLSignatureException">The signature refers to more than the SAML message.</exception>
		/// <exception cref="SAMLSignatureException">No X509 certificate is present in the signature.</exception>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			return XmlSignature.GetCertificate(xmlElement);
		}
	}

	/// <summary>
	/// The SignedMessage class helps us to keep track of which element is referenced
	/// by the signature.  Since the signature is a deteached signature,
	/// it is not possible to find this out just from the signature.
	/// 
	/// We need to ensure that the element with this id is the same element that we
	/// are checking signature against. see that the object returned in getidelement
	/// is the same object.
	/// </summary>
	internal class SignedMessage : SignedXml
	{
		/// <summary>
		/// The signed element.
		/// </summary>
		private XmlElement signedElement;

		/// <summary>
		/// Passing the message element to the SignedXml base makes it the context that signing and
		/// verification work on. The same reference is kept for GetIdElement.
		/// </summary>
		public SignedMessage(XmlElement xmlElement)
			: base(xmlElement)
		{
			signedElement = xmlElement;
		}

		/// <summary>
		/// Returns the signed element.
		/// </summary>
		/// <param name="document">The XML document.</param>
		/// <param name="id">The element ID.</param>
		/// <returns>The element if the ID matches the signed element's ID.</returns>
		public override XmlElement GetIdElement(XmlDocument document, string id)
		{
			// SignedXml calls this to resolve a same-document reference such as "#_abc". Returning
			// null leaves the reference unresolved, so signing or verifying through this object
			// fails instead of picking up some other element.
			if (signedElement == null)
			{
				Diagnostics.Verbose("A signed SAML message element hasn't been specified.");
				return null;
			}

			// The document argument is ignored, because only the bound element can match. An
			// element with ID "_abc" and id "_abc" returns the element. An id of "_xyz" returns
			// null, even if another element in the document has ID "_xyz". A missing ID attribute
			// reads as an empty string and matches no non-empty id. The comparison is exact and
			// case-sensitive, with no trimming.
			if (signedElement.GetAttribute("ID") != id)
			{
				Diagnostics.Verbose("The SAML message ID {0} doesn't match the expected ID {1}.",
					signedElement.GetAttribute("ID"), id);
				return null;
			}

			// The bound element itself is returned rather than the result of a search, which ties
			// the reference to the exact node given to the constructor.
			return signedElement;
        }
	}
}
