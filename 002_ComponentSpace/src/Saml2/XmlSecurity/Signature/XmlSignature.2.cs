using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.XmlSecurity.Signature
{
	/// <summary>
	/// Generates and verifies the enveloped XML signatures of SAML assertions, messages and metadata.
	/// </summary>
	/// <remarks>
	/// The signature references the signed element by its ID, with the enveloped signature and exclusive
	/// canonicalization transforms. Generate returns the Signature element; the caller inserts it.
	/// </remarks>
	internal static class XmlSignature
	{
		/// <summary>
		/// The XPath of an enveloped signature, a direct child of the signed element.
		/// </summary>
		private const string signatureXPath = "*[local-name(.) = 'Signature' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']";

		/// <summary>
		/// The default digest method.
		/// </summary>
		private const string defaultDigestMethod = SignedXml.XmlDsigSHA256Url;

		/// <summary>
		/// The default signature method for RSA keys.
		/// </summary>
		private const string defaultRsaSignatureMethod = SignedXml.XmlDsigRSASHA256Url;

		/// <summary>
		/// The default signature method for ECDSA keys.
		/// </summary>
		private const string defaultEcDsaSignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256";

		/// <summary>
		/// Registers the signature algorithms that the runtime may lack.
		/// </summary>
		static XmlSignature()
		{
			SignatureDescriptions.AddAlgorithms();
		}

		/// <summary>
		/// Generates a signature with a KeyInfo.
		/// </summary>
		public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, KeyInfo keyInfo,
			SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			signedXml.KeyInfo = keyInfo;

			return Generate(xmlElement, id, signingKey, signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
		}

		/// <summary>
		/// Generates a signature with an X509Data.
		/// </summary>
		public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data,
			SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			KeyInfo keyInfo = new KeyInfo();
			keyInfo.AddClause(keyInfoX509Data);

			return Generate(xmlElement, id, signingKey, keyInfo, signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
		}

		/// <summary>
		/// Generates a signature with the signer's certificates.
		/// </summary>
		public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates,
			SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			if (x509Certificates == null || x509Certificates.Count == 0)
				throw new SAMLSignatureException("No X.509 certificates have been specified.");

			KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();

			foreach (X509Certificate2 x509Certificate in x509Certificates)
				keyInfoX509Data.AddCertificate(x509Certificate);

			return Generate(xmlElement, id, signingKey, keyInfoX509Data, signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
		}

		/// <summary>
		/// Generates a signature with the signer's certificate.
		/// </summary>
		public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate,
			SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			if (x509Certificate == null)
				throw new SAMLSignatureException("No X.509 certificate has been specified.");

			return Generate(xmlElement, id, signingKey, new KeyInfoX509Data(x509Certificate), signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
		}

		/// <summary>
		/// Generates a signature.
		/// </summary>
		/// <param name="xmlElement">The XML element to sign.</param>
		/// <param name="id">The ID of the XML element, which the signature references.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="signedXml">The SignedXml over the XML element.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list, or null for none.</param>
		/// <param name="digestMethod">The digest method, or null for SHA-256.</param>
		/// <param name="signatureMethod">The signature method, or null for the key's SHA-256 signature method.</param>
		/// <returns>The Signature element.</returns>
		public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey,
			SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			if (signingKey == null)
				throw new SAMLSignatureException("No signing key has been specified.");

			try
			{
				if (string.IsNullOrEmpty(digestMethod))
					digestMethod = defaultDigestMethod;

				if (string.IsNullOrEmpty(signatureMethod))
					signatureMethod = signingKey is ECDsa ? defaultEcDsaSignatureMethod : defaultRsaSignatureMethod;

				Diagnostics.Verbose("Generating an XML signature of {0} using digest method {1} and signature method {2}.", id, digestMethod, signatureMethod);

				signedXml.SigningKey = signingKey;
				signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
				signedXml.SignedInfo.SignatureMethod = signatureMethod;

				Reference reference = new Reference("#" + id);
				reference.DigestMethod = digestMethod;
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

				XmlDsigExcC14NTransform excC14NTransform = new XmlDsigExcC14NTransform();

				if (!string.IsNullOrEmpty(inclusiveNamespacesPrefixList))
					excC14NTransform.InclusiveNamespacesPrefixList = inclusiveNamespacesPrefixList;

				reference.AddTransform(excC14NTransform);
				signedXml.AddReference(reference);
				signedXml.ComputeSignature();

				return signedXml.GetXml();
			}
			catch (Exception exception)
			{
				throw new SAMLSignatureException("Failed to generate the XML signature.", exception);
			}
		}

		/// <summary>
		/// Verifies the signature using the key or certificates of a KeyInfo.
		/// </summary>
		/// <returns>True if signed and the signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo, ISignedXmlFactory signedXmlFactory)
		{
			if (keyInfo == null)
				throw new SAMLSignatureException("No KeyInfo has been specified.");

			foreach (KeyInfoClause keyInfoClause in keyInfo)
			{
				if (keyInfoClause is KeyInfoX509Data && Verify(xmlElement, (KeyInfoX509Data)keyInfoClause, signedXmlFactory))
					return true;

				if (keyInfoClause is RSAKeyValue && Verify(xmlElement, ((RSAKeyValue)keyInfoClause).Key, signedXmlFactory))
					return true;

				if (keyInfoClause is DSAKeyValue && Verify(xmlElement, ((DSAKeyValue)keyInfoClause).Key, signedXmlFactory))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Verifies the signature using the certificates of an X509Data.
		/// </summary>
		/// <returns>True if signed and the signature is valid using one of the certificates.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data, ISignedXmlFactory signedXmlFactory)
		{
			if (keyInfoX509Data == null || keyInfoX509Data.Certificates == null)
				throw new SAMLSignatureException("No X.509 certificates have been specified.");

			foreach (X509Certificate x509Certificate in keyInfoX509Data.Certificates)
			{
				if (Verify(xmlElement, x509Certificate as X509Certificate2 ?? new X509Certificate2(x509Certificate), signedXmlFactory))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Verifies the signature using the signer's certificate. The certificate itself is not validated.
		/// </summary>
		/// <returns>True if signed and the signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate, ISignedXmlFactory signedXmlFactory)
		{
			if (x509Certificate == null)
				throw new SAMLSignatureException("No X.509 certificate has been specified.");

			SignedXml signedXml = LoadSignature(xmlElement, signedXmlFactory);

			try
			{
				return signedXml != null && signedXml.CheckSignature(x509Certificate, true);
			}
			catch (Exception exception)
			{
				throw new SAMLSignatureException("Failed to verify the XML signature.", exception);
			}
		}

		/// <summary>
		/// Verifies the signature using the verification key.
		/// </summary>
		/// <returns>True if signed and the signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm verificationKey, ISignedXmlFactory signedXmlFactory)
		{
			if (verificationKey == null)
				throw new SAMLSignatureException("No verification key has been specified.");

			SignedXml signedXml = LoadSignature(xmlElement, signedXmlFactory);

			try
			{
				return signedXml != null && signedXml.CheckSignature(verificationKey);
			}
			catch (Exception exception)
			{
				throw new SAMLSignatureException("Failed to verify the XML signature.", exception);
			}
		}

		/// <summary>
		/// Verifies the signature using the key that the signature's own KeyInfo holds.
		/// </summary>
		/// <returns>True if signed and the signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, ISignedXmlFactory signedXmlFactory)
		{
			SignedXml signedXml = LoadSignature(xmlElement, signedXmlFactory);

			try
			{
				return signedXml != null && signedXml.CheckSignature();
			}
			catch (Exception exception)
			{
				throw new SAMLSignatureException("Failed to verify the XML signature.", exception);
			}
		}

		/// <summary>
		/// Gets the enveloped Signature element.
		/// </summary>
		/// <param name="xmlElement">The signed XML element.</param>
		/// <returns>The Signature element, or null if the XML element isn't signed.</returns>
		public static XmlElement GetSignatureElement(XmlElement xmlElement)
		{
			return (XmlElement)xmlElement.SelectSingleNode(signatureXPath);
		}

		/// <summary>
		/// Indicates whether the XML element is signed.
		/// </summary>
		public static bool IsSigned(XmlElement xmlElement)
		{
			return GetSignatureElement(xmlElement) != null;
		}

		/// <summary>
		/// Removes the enveloped signature, if any.
		/// </summary>
		public static void RemoveSignature(XmlElement xmlElement)
		{
			XmlElement signatureElement = GetSignatureElement(xmlElement);

			if (signatureElement != null)
				xmlElement.RemoveChild(signatureElement);
		}

		/// <summary>
		/// Gets the KeyInfo of the signature.
		/// </summary>
		/// <returns>The KeyInfo, or null if unsigned or the signature has no KeyInfo.</returns>
		public static KeyInfo GetKeyInfo(XmlElement xmlElement)
		{
			XmlElement keyInfoElement = GetSignatureChildElement(xmlElement, "KeyInfo");

			if (keyInfoElement == null)
				return null;

			KeyInfo keyInfo = new KeyInfo();
			keyInfo.LoadXml(keyInfoElement);

			return keyInfo;
		}

		/// <summary>
		/// Gets the first X.509 certificate of the signature's KeyInfo.
		/// </summary>
		/// <returns>The certificate, or null if the KeyInfo holds none.</returns>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			KeyInfo keyInfo = GetKeyInfo(xmlElement);

			if (keyInfo == null)
				return null;

			foreach (KeyInfoClause keyInfoClause in keyInfo)
			{
				KeyInfoX509Data keyInfoX509Data = keyInfoClause as KeyInfoX509Data;

				if (keyInfoX509Data != null && keyInfoX509Data.Certificates != null && keyInfoX509Data.Certificates.Count > 0)
					return keyInfoX509Data.Certificates[0] as X509Certificate2 ?? new X509Certificate2((X509Certificate)keyInfoX509Data.Certificates[0]);
			}

			return null;
		}

		/// <summary>
		/// Gets the digest method of the signature's reference.
		/// </summary>
		/// <returns>The digest method URI, or null if unsigned.</returns>
		public static string GetDigestMethod(XmlElement xmlElement)
		{
			XmlElement signedInfoElement = GetSignatureChildElement(xmlElement, "SignedInfo");

			if (signedInfoElement == null)
				return null;

			XmlElement digestMethodElement = (XmlElement)signedInfoElement.SelectSingleNode(
				"*[local-name(.) = 'Reference']/*[local-name(.) = 'DigestMethod' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']");

			return digestMethodElement != null ? digestMethodElement.GetAttribute("Algorithm") : null;
		}

		/// <summary>
		/// Gets the signature method of the signature.
		/// </summary>
		/// <returns>The signature method URI, or null if unsigned.</returns>
		public static string GetSignatureMethod(XmlElement xmlElement)
		{
			XmlElement signedInfoElement = GetSignatureChildElement(xmlElement, "SignedInfo");

			if (signedInfoElement == null)
				return null;

			XmlElement signatureMethodElement = (XmlElement)signedInfoElement.SelectSingleNode(
				"*[local-name(.) = 'SignatureMethod' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']");

			return signatureMethodElement != null ? signatureMethodElement.GetAttribute("Algorithm") : null;
		}

		/// <summary>
		/// Gets a child element of the enveloped signature.
		/// </summary>
		private static XmlElement GetSignatureChildElement(XmlElement xmlElement, string localName)
		{
			XmlElement signatureElement = GetSignatureElement(xmlElement);

			if (signatureElement == null)
				return null;

			return (XmlElement)signatureElement.SelectSingleNode("*[local-name(.) = '" + localName + "' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']");
		}

		/// <summary>
		/// Loads the enveloped signature into a SignedXml over the XML element.
		/// </summary>
		/// <returns>The SignedXml, or null if the XML element isn't signed.</returns>
		private static SignedXml LoadSignature(XmlElement xmlElement, ISignedXmlFactory signedXmlFactory)
		{
			XmlElement signatureElement = GetSignatureElement(xmlElement);

			if (signatureElement == null)
			{
				Diagnostics.Verbose("The XML isn't signed.");
				return null;
			}

			try
			{
				SignedXml signedXml = signedXmlFactory.Create(xmlElement);
				signedXml.LoadXml(signatureElement);

				return signedXml;
			}
			catch (Exception exception)
			{
				throw new SAMLSignatureException("Failed to load the XML signature.", exception);
			}
		}
	}
}
