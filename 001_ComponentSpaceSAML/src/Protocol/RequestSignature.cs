/*
 * Signs and verifies SAML v1.1 Request elements in place. Every public method first checks that
 * the element is a protocol Request, then passes it, together with a new SignedRequest over the
 * same element, to the XmlSignature helpers. The SignedRequest resolves the reference by
 * RequestID. The Generate overloads differ only in how the key is described: KeyInfo, X509Data, a
 * certificate collection, one certificate, or nothing. Each short form forwards to its full form
 * with the default prefix list and null digest and signature methods. The new Signature is placed
 * after the last RespondWith child.
 */
#pragma warning disable 1591

using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides methods to generate and verify a SAML request signature.
	/// </summary>
	public static class RequestSignature
	{
		/// <summary>
		/// Selects the direct RespondWith children in the protocol namespace by local name and
		/// namespace URI, so any prefix works. It is built only from constants, so it is itself a
		/// compile-time constant.
		/// </summary>
		private const string respondWithXpath = "*[local-name(.) = '" + SAML.Saml1ProtocolRespondWithLocalName + "' and namespace-uri(.) = '" + SAML.Saml1ProtocolNamespaceURI + "']";

		/// <summary>
		/// The default inclusive namespaces prefix list.
		/// </summary>
		public const string DefaultInclusiveNamespacesPrefixList = "#default samlp saml ds xs xsi";

        /// <summary>
        /// A static constructor runs once, before any member of this class is first used. The check
        /// therefore happens even though this class is never instantiated.
        /// </summary>
        static RequestSignature()
        {
            License.CheckLicense();
        }

		/// <summary>
		/// The signature refers to the request by this value. Because it is evaluated as an
		/// argument before XmlSignature.Generate runs, a missing value stops signing before any key
		/// is used.
		/// </summary>
		private static string GetRequestId(XmlElement xmlElement)
		{
			// GetAttribute returns an empty string when the attribute is absent, so the one
			// IsNullOrEmpty check covers both an absent and an empty RequestID.
			string requestId = xmlElement.GetAttribute("RequestID");

			if (String.IsNullOrEmpty(requestId))
				throw new SAMLSignatureException("The request ID is missing.");

			return requestId;
		}

		/// <summary>
		/// Places the new Signature after the last RespondWith child, or first when there is none,
		/// keeping the order that RequestAbstract.ToXml writes.
		/// </summary>
		private static void AddSignature(XmlElement xmlElement, XmlElement xmlSignature)
		{
			// Respond with elements.
			XmlNodeList respondWithNodes = xmlElement.SelectNodes(respondWithXpath);

			// For example, with the children RespondWith, RespondWith, AuthenticationQuery, the
			// signature becomes the third child, just before the query. With only an
			// AttributeQuery, it is prepended ahead of that query.
			if (respondWithNodes.Count > 0)
				xmlElement.InsertAfter(xmlSignature, respondWithNodes[respondWithNodes.Count - 1]);
			else
				xmlElement.PrependChild(xmlSignature);
		}

		/// <summary>
		/// Determine if the XML document is signed.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <returns>A boolean indicating if the XML document is signed.</returns>
		public static bool IsSigned(XmlElement xmlElement)
		{
			// A non-Request element throws SAMLSerializationException here instead of returning
			// false.
			Request.Validate(xmlElement);

			return XmlSignature.IsSigned(xmlElement);
		}

		/// <summary>
		/// Remove the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		public static void RemoveSignature(XmlElement xmlElement)
		{
			// The same name check runs before the removal, which changes the caller's element in
			// place.
			Request.Validate(xmlElement);

			XmlSignature.RemoveSignature(xmlElement);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="keyInfo">The key info to include in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo,
									string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// The steps run in order: check the element, default the prefix list, compute the
			// signature over the element as it stands, then insert it. The Signature element is
			// therefore not among the children when XmlSignature.Generate runs.
			Request.Validate(xmlElement);

			// Only null falls back to DefaultInclusiveNamespacesPrefixList; an empty string is
			// passed on as given.
			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// The SignedRequest wraps the same element, so its GetIdElement can find the request
			// by RequestID. digestMethod and signatureMethod are passed through unchanged,
			// including the nulls that the short overloads supply.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetRequestId(xmlElement), signingKey, keyInfo,
															new SignedRequest(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
			// The returned Signature is inserted into the caller's element, so the element is
			// modified and not copied.
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="keyInfo">The key info to include in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo)
		{
			// Forwards with the default prefix list and null digest and signature methods.
			Generate(xmlElement, signingKey, keyInfo, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="keyInfoX509Data">The key info X509Data to include in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data,
									string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// Follows the same steps as the KeyInfo overload; only the key description handed to
			// XmlSignature.Generate differs, here an X509Data block.
			Request.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetRequestId(xmlElement), signingKey, keyInfoX509Data,
															new SignedRequest(xmlElement), inclusiveNamespacesPrefixList,
															digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="keyInfoX509Data">The key info X509Data to include in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data)
		{
			// Forwards with the default prefix list and null digest and signature methods.
			Generate(xmlElement, signingKey, keyInfoX509Data, DefaultInclusiveNamespacesPrefixList,
					 null, null);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="x509Certificates">The X.509 certificates.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates,
									string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// Follows the same steps as the KeyInfo overload, passing the whole certificate
			// collection as the key description.
			Request.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetRequestId(xmlElement), signingKey, x509Certificates,
															new SignedRequest(xmlElement), inclusiveNamespacesPrefixList,
															digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="x509Certificates">The X.509 certificates.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates)
		{
			// Forwards with the default prefix list and null digest and signature methods.
			Generate(xmlElement, signingKey, x509Certificates,
					 DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate,
									string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// Follows the same steps as the KeyInfo overload, passing a single certificate as the
			// key description.
			Request.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetRequestId(xmlElement), signingKey, x509Certificate,
															new SignedRequest(xmlElement), inclusiveNamespacesPrefixList,
															digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate)
		{
			// Forwards with the default prefix list and null digest and signature methods.
			Generate(xmlElement, signingKey, x509Certificate,
					 DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="signatureMethod">The signature method.</param>
		/// <remarks>Sign without including the key information.</remarks>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
									string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			// No key description is passed. A receiver therefore has to hold the matching public
			// key already, as the Verify overload that takes an AsymmetricAlgorithm expects.
			Request.Validate(xmlElement);

			if (inclusiveNamespacesPrefixList == null)
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

			// This is the only Generate overload whose call to XmlSignature.Generate has no key
			// description argument.
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetRequestId(xmlElement), signingKey,
															new SignedRequest(xmlElement), inclusiveNamespacesPrefixList,
															digestMethod, signatureMethod);
			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use for signing.</param>
		/// <remarks>
		/// Sign without including the key information.
		/// <para/>
		/// By default, .NET include's the signer's certificate when <see cref="M:System.Security.Cryptography.Xml.SignedXml.ComputeSignature"/> is called without an explicit call to <see cref="M:System.Security.Cryptography.Xml.SignedXml.AddKeyInfo"/>.
		/// Depending on the signing algorithm, the signature is computed with or without the key included. For example, RSA algorithms sign with the key information included.
		/// We cannot rely on this behavior to exclude the key information since future releases of .NET may differ.
		/// It is possible for the sender and receiver to exchange their public certificates out of band.
		/// In this case, the signature is performed to exclude the key information and then verified with the receiver's certificate.
		/// </remarks>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			// Forwards with the default prefix list and null digest and signature methods.
			Generate(xmlElement, signingKey, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="keyInfo">The key info to use in the verification.</param>
		/// <returns>A boolean indicating if the signature is successfully verified.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo)
		{
			// Each Verify overload checks the element name, then hands the work to
			// XmlSignature.Verify with a fresh SignedRequest. A reference that does not name the
			// single root Request with that RequestID therefore resolves to no element.
			Request.Validate(xmlElement);

			return XmlSignature.Verify(xmlElement, keyInfo, new SignedRequest(xmlElement));
		}

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="keyInfoX509Data">The key info X509Data to use in the verification.</param>
		/// <returns>A boolean indicating if the signature is successfully verified.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data)
		{
			// Same check and hand-off as the KeyInfo overload, with the key given as X509Data.
			Request.Validate(xmlElement);

			return XmlSignature.Verify(xmlElement, keyInfoX509Data, new SignedRequest(xmlElement));
		}

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="signingKey">The key to use in the verification.</param>
		/// <returns>A boolean indicating if the signature is successfully verified.</returns>
		/// <remarks>
		/// The signature was generated without including the signing certificate.
		/// It may have been generated with another algorithm that used the
		/// default certificate when no certificate is explicitly provided.
		/// We cannot rely on this behavior since contemporary systems do not sign with
		/// the certificate included (apart from using X.509 digital signatures which indicate
		/// explicity to include the certificate).
		/// The sender and receiver must exchange their public certificates out of band.
		/// In this case, the signature is performed to exclude the key information and then verified with the receiver's certificate.
		/// </remarks>
		public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			// Same check and hand-off, with a bare key for signatures made without key
			// information.
			Request.Validate(xmlElement);

			return XmlSignature.Verify(xmlElement, signingKey, new SignedRequest(xmlElement));
		}

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <param name="x509Certificate">The X.509 certificate to use in the verification.</param>
		/// <returns>A boolean indicating if the signature is successfully verified.</returns>
		public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate)
		{
			// Same check and hand-off, with the key taken from the given certificate.
			Request.Validate(xmlElement);

			return XmlSignature.Verify(xmlElement, x509Certificate, new SignedRequest(xmlElement));
		}

		/// <summary>
		/// Verify the signature using the signing certificate in the signature KeyInfo element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <returns>A boolean indicating if the signature is successfully verified.</returns>
		public static bool Verify(XmlElement xmlElement)
		{
			// Here no key is supplied by the caller; XmlSignature.Verify has to find it inside the
			// signature's KeyInfo.
			Request.Validate(xmlElement);

			return XmlSignature.Verify(xmlElement, new SignedRequest(xmlElement));
		}

		/// <summary>
		/// Get the key info info instance from the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <returns>The key info instance.</returns>
		public static KeyInfo GetKeyInfo(XmlElement xmlElement)
		{
			// The same name check runs before the key info is read from the signature.
			Request.Validate(xmlElement);

			return XmlSignature.GetKeyInfo(xmlElement);
		}

		/// <summary>
		/// Get the certificate from the signature element.
		/// </summary>
		/// <param name="xmlElement">The request element.</param>
		/// <returns>The certificate.</returns>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			// The same name check runs before the certificate is read from the signature.
			Request.Validate(xmlElement);

			return XmlSignature.GetCertificate(xmlElement);
		}
	}
}
#pragma warning restore 1591
