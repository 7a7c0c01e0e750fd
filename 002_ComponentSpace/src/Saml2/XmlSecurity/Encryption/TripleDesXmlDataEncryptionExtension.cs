/*
 * Implements Triple DES content encryption for the XML Encryption Triple DES URIs by delegating to
 * EncryptedXml. Every TripleDES instance uses a 192-bit key, so supplied keys must be exactly 24
 * bytes, and CreateSymmetricKey returns a random key of that size.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
    /// <summary>
    /// A Triple DES data encryption extension.
    /// </summary>
    public class TripleDesXmlDataEncryptionExtension : IXmlDataEncryptionExtension
	{
        /// <summary>
        /// Is the encryption algorithm supported?
        /// </summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm.</param>
        /// <returns>True if it's supported.</returns>
        public bool IsSupported(string encryptionAlgorithm)
		{
			// The key-wrap URI is accepted as well and handled with the same fixed key size.
			if (encryptionAlgorithm == EncryptedXml.XmlEncTripleDESUrl ||
				encryptionAlgorithm == EncryptedXml.XmlEncTripleDESKeyWrapUrl)
				return true;

			return false;
		}

        /// <summary>
        /// Create a symmetric key.
        /// </summary>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <returns>A new symmetric key.</returns>
        public byte[] CreateSymmetricKey(string dataEncryptionAlgorithm)
        {
			// No key was set, so reading Key generates a random 24-byte key.
			using var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm);

			return symmetricAlgorithm.Key;
		}

        /// <summary>
        /// Encrypt using Triple DES.
        /// </summary>
        /// <param name="plainText">The plain text to encrypt.</param>
        /// <param name="symmetricKey">The symmetric key.</param>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <returns>Cipher text.</returns>
        public byte[] EncryptData(byte[] plainText, byte[] symmetricKey, string dataEncryptionAlgorithm)
        {
			var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm, symmetricKey);
			var encryptedXml = new EncryptedXml();

			// EncryptedXml takes the IV and padding from the TripleDES instance; the same key must
			// later reach DecryptData.
			return encryptedXml.EncryptData(plainText, symmetricAlgorithm);
		}

        /// <summary>
        /// Decrypt using Triple DES.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="symmetricKey">The symmetric key.</param>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <returns>Plain text.</returns>
        public byte[] DecryptData(EncryptedData encryptedData, byte[] symmetricKey, string dataEncryptionAlgorithm)
        {
			var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm, symmetricKey);
			var encryptedXml = new EncryptedXml();

			return encryptedXml.DecryptData(encryptedData, symmetricAlgorithm);
		}

        /// <summary>
        /// Create a symmetric algorithm.
        /// </summary>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <param name="key">The key.</param>
        private static SymmetricAlgorithm CreateSymmetricAlgorithm(string dataEncryptionAlgorithm, byte[] key = null)
        {
			var tripleDes = TripleDES.Create();

			// The size is fixed at 192 bits whatever URI is passed.
			tripleDes.KeySize = 192;

			if (key != null)
			{
				int keySize = key.Length * 8;

				// Example: a 16-byte key gives 128 bits and throws here, even though that is a
				// valid Triple DES key length.
				if (keySize != tripleDes.KeySize)
					throw new SamlEncryptionException($"The key size {keySize} doesn't match the key algorithm {dataEncryptionAlgorithm}.");

				tripleDes.Key = key;
			}

			return tripleDes;
		}
	}
}
