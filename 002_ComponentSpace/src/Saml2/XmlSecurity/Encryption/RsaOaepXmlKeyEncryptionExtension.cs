/*
 * Wraps a symmetric key under RSA-OAEP for the XML Encryption 1.1 rsa-oaep URI, where the digest
 * method and the mask generation function can both be chosen. Each direction defaults a missing
 * digest to SHA-1 and a missing MGF to MGF1 with SHA-1, maps each URI to a hash name, requires the
 * two names to agree, and picks the matching OAEP padding. Update writes any non-default choice as
 * DigestMethod and MGF children of the EncryptedKey's EncryptionMethod. DecryptSymmetricKey reads
 * those children back from the same place, so the defaults on both sides must stay the same.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
    /// <summary>
    /// An RSA OAEP key encryption extension.
    /// </summary>
    public class RsaOaepXmlKeyEncryptionExtension : IXmlKeyEncryptionExtension
    {
        private static class ElementNames
        {
            public const string DigestMethod = "DigestMethod";
            public const string EncryptedKey = "EncryptedKey";
            public const string EncryptionMethod = "EncryptionMethod";
            public const string MGF = "MGF";
        }

        private static class AttributeNames
        {
            public const string Algorithm = "Algorithm";
        }

        /// <summary>
        /// These hash names are only compared between the digest and MGF mappings and used to
        /// choose the padding; they are never written to XML.
        /// </summary>
        private static class DigestAlgorithms
        {
            public const string SHA1 = "SHA-1";
            public const string SHA256 = "SHA-256";
            public const string SHA384 = "SHA-384";
            public const string SHA512 = "SHA-512";
        }

        /// <summary>
        /// Matches on local name and namespace URI, so the query works without a namespace manager
        /// whatever prefixes the document uses; it finds the first EncryptionMethod directly under
        /// any EncryptedKey below the starting element.
        /// </summary>
        private const string encryptedKeyEncryptionMethodXPath =
            ".//*[local-name(.) = '" + ElementNames.EncryptedKey + "' and namespace-uri(.) = '" + EncryptedXml.XmlEncNamespaceUrl + "']" +
            "/*[local-name(.) = '" + ElementNames.EncryptionMethod + "' and namespace-uri(.) = '" + EncryptedXml.XmlEncNamespaceUrl + "']";

        /// <summary>
        /// Searches all descendants of the EncryptedKey XML and takes the first DigestMethod in
        /// document order from the XML Signature namespace.
        /// </summary>
        private const string digestMethodXPath =
            ".//*[local-name(.) = '" + ElementNames.DigestMethod + "' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']";

        /// <summary>
        /// MGF lives in the XML Encryption 1.1 namespace, unlike DigestMethod.
        /// </summary>
        private const string maskGenerationFunctionXPath = 
            ".//*[local-name(.) = '" + ElementNames.MGF + "' and namespace-uri(.) = 'http://www.w3.org/2009/xmlenc11#']";

        /// <summary>
        /// Is the encryption algorithm supported?
        /// </summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm.</param>
        /// <returns>True if it's supported.</returns>
        public bool IsSupported(string encryptionAlgorithm)
		{
			if (encryptionAlgorithm == "http://www.w3.org/2009/xmlenc11#rsa-oaep")
				return true;

			return false;
		}

        /// <summary>
        /// Encrypt the symmetric key.
        /// </summary>
        /// <param name="symmetricKey">The symmetric key to encrypt.</param>
        /// <param name="keyEncryptingKey">The key encrypting key.</param>
        /// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
        /// <param name="digestMethod">The digest method.</param>
        /// <param name="maskGenerationFunction">The maskk generation function.</param>
        /// <returns>The encrypted symmetric key.</returns>
        public byte[] EncryptSymmetricKey(
            byte[] symmetricKey,
            AsymmetricAlgorithm keyEncryptingKey,
            string keyEncryptionAlgorithm,
            string digestMethod,
            string maskGenerationFunction)
		{
			if (keyEncryptingKey is not RSA)
				throw new SamlEncryptionException("The key type " + keyEncryptingKey.GetType().FullName + " is not supported.");

			// These defaults match the ones DecryptSymmetricKey assumes and Update leaves out, so
			// a caller passing nulls produces an element with no extra children that still
			// decrypts.
			if (maskGenerationFunction == null)
                maskGenerationFunction = "http://www.w3.org/2009/xmlenc11#mgf1sha1";

            if (digestMethod == null)
				digestMethod = SignedXml.XmlDsigSHA1Url;

			string hashAlgorithm = DigestMethodToHashAlgorithm(digestMethod);
			string mgfHashAlgorithm = MaskGenerationFunctionToHashAlgorithm(maskGenerationFunction);

			// Example: a SHA-256 digest with the default SHA-1 MGF gives "SHA-256" against "SHA-1"
			// and throws, so the caller must also pass the mgf1sha256 URI.
			if (hashAlgorithm != mgfHashAlgorithm)
				throw new SamlEncryptionException($"The digest method {digestMethod} and MGF {maskGenerationFunction} must specify the same hash algorithm.");

			// Encrypt the key using RSA OAEP.
			RSAEncryptionPadding padding = RSAEncryptionPadding.OaepSHA256;

			// Both conversions above return only these four names or throw, so the switch always
			// replaces the initial padding.
			switch (hashAlgorithm)
			{
				case DigestAlgorithms.SHA1:
					padding = RSAEncryptionPadding.OaepSHA1;
					break;

				case DigestAlgorithms.SHA256:
					padding = RSAEncryptionPadding.OaepSHA256;
					break;

				case DigestAlgorithms.SHA384:
					padding = RSAEncryptionPadding.OaepSHA384;
					break;

				case DigestAlgorithms.SHA512:
					padding = RSAEncryptionPadding.OaepSHA512;
					break;
			}

			// Throws if the symmetric key is too long for the modulus with this padding; a
			// 2048-bit key with SHA-512 takes at most 256 - 2·64 - 2 = 126 bytes, enough for a
			// 32-byte AES key.
			return ((RSA)keyEncryptingKey).Encrypt(symmetricKey, padding);
		}

        /// <summary>
        /// Decrypt the encrypted symmetric key.
        /// </summary>
        /// <param name="encryptedKey">The encrypted symmetric key.</param>
        /// <param name="keyDecryptingKey">The key decrypting key.</param>
        /// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
        /// <returns>The decrypted symmetric key.</returns>
        public byte[] DecryptSymmetricKey(
            EncryptedKey encryptedKey,
            AsymmetricAlgorithm keyDecryptingKey,
            string keyEncryptionAlgorithm)
        {
            if (keyDecryptingKey is not RSA)
				throw new SamlEncryptionException("The key type " + keyDecryptingKey.GetType().FullName + " is not supported.");

			// Null or empty means no DigestMethod was written, which is what Update does for
			// SHA-1, so SHA-1 is assumed.
			string digestMethod = GetDigestMethod(encryptedKey);

			if (String.IsNullOrEmpty(digestMethod))
				digestMethod = SignedXml.XmlDsigSHA1Url;

			string maskGenerationFunction = GetMaskGenerationFunction(encryptedKey);

			if (String.IsNullOrEmpty(maskGenerationFunction))
				maskGenerationFunction = "http://www.w3.org/2009/xmlenc11#mgf1sha1";

			string hashAlgorithm = DigestMethodToHashAlgorithm(digestMethod);
			string mgfHashAlgorithm = MaskGenerationFunctionToHashAlgorithm(maskGenerationFunction);

			if (hashAlgorithm != mgfHashAlgorithm)
				throw new SamlEncryptionException($"The digest method {digestMethod} and MGF {maskGenerationFunction} must specify the same hash algorithm.");

			// Decrypt the key using RSA OAEP.
			RSAEncryptionPadding padding = RSAEncryptionPadding.OaepSHA256;

			switch (hashAlgorithm)
			{
				case DigestAlgorithms.SHA1:
					padding = RSAEncryptionPadding.OaepSHA1;
					break;

				case DigestAlgorithms.SHA256:
					padding = RSAEncryptionPadding.OaepSHA256;
					break;

				case DigestAlgorithms.SHA384:
					padding = RSAEncryptionPadding.OaepSHA384;
					break;

				case DigestAlgorithms.SHA512:
					padding = RSAEncryptionPadding.OaepSHA512;
					break;
			}

			// A wrong private key, or a digest and MGF pair that differs from the one used to
			// encrypt, makes this decryption throw.
			return ((RSA)keyDecryptingKey).Decrypt(encryptedKey.CipherData.CipherValue, padding);
		}

        /// <summary>
        /// Update the encrypted data element.
        /// </summary>
        /// <param name="encryptedDataElement">The encrypted data element.</param>
        /// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
        /// <param name="digestMethod">The digest method.</param>
        /// <param name="maskGenerationFunction">The mask generation function.</param>
        public void Update(
            XmlElement encryptedDataElement,
            string keyEncryptionAlgorithm,
            string digestMethod,
            string maskGenerationFunction)
        {
            // Precondition: whenever a non-default digest or MGF is to be added, the element must
            // already contain an EncryptedKey with an EncryptionMethod in the XML Encryption
            // namespace, because the new children are appended to it.
            var encryptionMethodElement = (XmlElement)encryptedDataElement.SelectSingleNode(encryptedKeyEncryptionMethodXPath);

			// SHA-1 is left out because it is the default DecryptSymmetricKey assumes when no
			// DigestMethod is present.
			if (!String.IsNullOrEmpty(digestMethod) && digestMethod != SignedXml.XmlDsigSHA1Url)
			{
				// Add the digest method, so the correct algorithm is used when encrypting the key.
				XmlElement digestMethodElement = encryptionMethodElement.OwnerDocument.CreateElement(ElementNames.DigestMethod, SignedXml.XmlDsigNamespaceUrl);
				// The element is created without a prefix in the owner document of
				// EncryptionMethod, so it carries its own XML Signature namespace declaration when
				// serialized.
				digestMethodElement.SetAttribute(AttributeNames.Algorithm, digestMethod);
				encryptionMethodElement.AppendChild(digestMethodElement);
			}

			// The MGF child is written only for the 1.1 rsa-oaep URI and only when it is not MGF1
			// with SHA-1, the default assumed on decryption.
			if (keyEncryptionAlgorithm == "http://www.w3.org/2009/xmlenc11#rsa-oaep" && !String.IsNullOrEmpty(maskGenerationFunction) && maskGenerationFunction != "http://www.w3.org/2009/xmlenc11#mgf1sha1")
			{
				// Add the mask generation, so the correct MGF is used when encrypting the key.
				XmlElement maskGenerationFunctionElement = encryptionMethodElement.OwnerDocument.CreateElement(ElementNames.MGF, "http://www.w3.org/2009/xmlenc11#");
				maskGenerationFunctionElement.SetAttribute(AttributeNames.Algorithm, maskGenerationFunction);
				encryptionMethodElement.AppendChild(maskGenerationFunctionElement);
			}
		}

        /// <summary>
        /// Get the digest method.
        /// </summary>
        /// <param name="encryptedKey">The encrypted symmetric key.</param>
        /// <returns>The digest algorithm.</returns>
        private static string GetDigestMethod(EncryptedKey encryptedKey)
        {
            // Returns null when no DigestMethod exists below the EncryptedKey XML, and the caller
            // then falls back to SHA-1.
            var digestMethodElement = (XmlElement)encryptedKey.GetXml().SelectSingleNode(digestMethodXPath);

			return digestMethodElement?.GetAttribute(AttributeNames.Algorithm);
		}

        /// <summary>
        /// Get the mask generation function.
        /// </summary>
        /// <param name="encryptedKey">The encrypted symmetric key.</param>
        /// <returns>The mask generation function.</returns>
        private static string GetMaskGenerationFunction(EncryptedKey encryptedKey)
        {
            var maskGenerationFunctionElement = (XmlElement)encryptedKey.GetXml().SelectSingleNode(maskGenerationFunctionXPath);

            return maskGenerationFunctionElement?.GetAttribute(AttributeNames.Algorithm);
		}

        /// <summary>
        /// Convert the digest method to a hash algorithm.
        /// </summary>
        /// <param name="digestMethod">The digest method.</param>
        /// <returns>The hash algorithm.</returns>
        private static string DigestMethodToHashAlgorithm(string digestMethod)
        {
            // https://www.ibm.com/docs/en/was/9.0.5?topic=files-xml-encryption#rxmlencry_digestalgorithms__title__1
            switch (digestMethod)
            {
                // Only these four URIs are recognized; any other throws, which stops both
                // encryption and decryption.
                case SignedXml.XmlDsigSHA1Url:
                    return DigestAlgorithms.SHA1;

                case EncryptedXml.XmlEncSHA256Url:
                    return DigestAlgorithms.SHA256;

                case SignedXml.XmlDsigSHA384Url:
                    return DigestAlgorithms.SHA384;

                case EncryptedXml.XmlEncSHA512Url:
                    return DigestAlgorithms.SHA512;

                default:
                    throw new SamlEncryptionException("The digest method " + digestMethod + " is not supported.");
            }
        }

        /// <summary>
        /// Convert the mask genration function to a hash algorithm.
        /// </summary>
        /// <param name="maskGenerationFunction">The mask generation function.</param>
        /// <returns>The hash algorithm.</returns>
        private static string MaskGenerationFunctionToHashAlgorithm(string maskGenerationFunction)
        {
            // https://www.ibm.com/docs/en/was/9.0.5?topic=files-xml-encryption#rxmlencry_digestalgorithms__title__1
            switch (maskGenerationFunction)
            {
                // Uses the same four hash names as the digest mapping, so equal names mean the
                // digest and the MGF agree.
                case "http://www.w3.org/2009/xmlenc11#mgf1sha1":
                    return DigestAlgorithms.SHA1;

                case "http://www.w3.org/2009/xmlenc11#mgf1sha256":
                    return DigestAlgorithms.SHA256;

                case "http://www.w3.org/2009/xmlenc11#mgf1sha384":
                    return DigestAlgorithms.SHA384;

                case "http://www.w3.org/2009/xmlenc11#mgf1sha512":
                    return DigestAlgorithms.SHA512;

                default:
                    throw new SamlEncryptionException("The mask generation function " + maskGenerationFunction + " is not supported.");
            }
        }
    }
}
