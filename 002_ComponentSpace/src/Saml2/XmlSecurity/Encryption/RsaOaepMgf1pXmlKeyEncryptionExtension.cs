/*
 * Wraps a symmetric key under RSA-OAEP for the XML Encryption rsa-oaep-mgf1p URI, using
 * EncryptedXml's static key helpers. Both directions use OAEP with SHA-1, and the key object must
 * be an RSA instance. The encrypted key element needs no extra children, so Update leaves it as it
 * is.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
    /// <summary>
    /// An RSA OAEP MGF1p key encryption extension.
    /// </summary>
    public class RsaOaepMgf1pXmlKeyEncryptionExtension : IXmlKeyEncryptionExtension
	{
        /// <summary>
        /// Is the encryption algorithm supported?
        /// </summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm.</param>
        /// <returns>True if it's supported.</returns>
        public bool IsSupported(string encryptionAlgorithm)
		{
			// Only the rsa-oaep-mgf1p URI is accepted; the XML Encryption 1.1 rsa-oaep URI is
			// matched by RsaOaepXmlKeyEncryptionExtension.
			if (encryptionAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl)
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
			// Any key that is not RSA, such as an ECDsa key, is rejected before encryption starts.
			if (keyEncryptingKey is not RSA)
				throw new SamlEncryptionException("The key type " + keyEncryptingKey.GetType().FullName + " is not supported.");

			// Passing true selects OAEP padding, which EncryptedXml applies with SHA-1; the result
			// becomes the CipherValue of the EncryptedKey.
			return EncryptedXml.EncryptKey(symmetricKey, (RSA)keyEncryptingKey, true);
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

			// Uses the same OAEP setting as encryption; a wrong private key or a damaged cipher
			// value makes the RSA decryption throw.
			return EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, (RSA)keyDecryptingKey, true);
		}

        /// <summary>
        /// No support for updating the encrypted key element.
        /// </summary>
        /// <param name="encryptedDataElement">The encrypted XML element.</param>
        /// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
        /// <param name="digestMethod">The digest method.</param>
        /// <param name="maskGenerationFunction">The mask generation function.</param>
        public void Update(
            XmlElement encryptedDataElement,
            string keyEncryptionAlgorithm,
            string digestMethod,
            string maskGenerationFunction)
        {
            // Nothing to do here.
        }
    }
}
