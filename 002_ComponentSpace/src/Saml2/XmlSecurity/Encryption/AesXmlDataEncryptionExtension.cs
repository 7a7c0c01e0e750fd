/*
 * Implements AES content encryption for the XML Encryption AES URIs by delegating to EncryptedXml.
 * Each call builds an Aes instance whose key size comes from the URI and whose key is the one
 * supplied, after checking that the two agree. The key-wrap URIs are accepted too and map to the
 * same key sizes as the block-cipher URIs.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
    /// <summary>
    /// An AES data encryption extension.
    /// </summary>
    public class AesXmlDataEncryptionExtension : IXmlDataEncryptionExtension
    {
        /// <summary>
        /// Is the encryption algorithm supported?
        /// </summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm.</param>
        /// <returns>True if it's supported.</returns>
        public bool IsSupported(string encryptionAlgorithm)
        {
            // Both the block-cipher URI and the key-wrap URI count as supported for each of the
            // three key sizes.
            if (encryptionAlgorithm == EncryptedXml.XmlEncAES128Url ||
                encryptionAlgorithm == EncryptedXml.XmlEncAES128KeyWrapUrl ||
                encryptionAlgorithm == EncryptedXml.XmlEncAES192Url ||
                encryptionAlgorithm == EncryptedXml.XmlEncAES192KeyWrapUrl ||
                encryptionAlgorithm == EncryptedXml.XmlEncAES256Url ||
                encryptionAlgorithm == EncryptedXml.XmlEncAES256KeyWrapUrl)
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
            // Reading Key on an instance whose key was never set generates a random key of the
            // configured size, e.g. 16 bytes for AES-128.
            using var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm);

            return symmetricAlgorithm.Key;
        }

        /// <summary>
        /// Encrypt using AES.
        /// </summary>
        /// <param name="plainText">The plain text to encrypt.</param>
        /// <param name="symmetricKey">The symmetric key.</param>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <returns>Cipher text.</returns>
        public byte[] EncryptData(byte[] plainText, byte[] symmetricKey, string dataEncryptionAlgorithm)
        {
            // The key size check inside the helper runs before any encryption, so a mismatched key
            // fails with a clear message instead of a lower-level error.
            var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm, symmetricKey);
            var encryptedXml = new EncryptedXml();

            // EncryptedXml takes the IV and padding from the Aes instance it is given, producing
            // the cipher value that DecryptData later reads.
            return encryptedXml.EncryptData(plainText, symmetricAlgorithm);
        }

        /// <summary>
        /// Decrypt using AES.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="symmetricKey">The symmetric key.</param>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <returns>Plain text.</returns>
        public byte[] DecryptData(EncryptedData encryptedData, byte[] symmetricKey, string dataEncryptionAlgorithm)
        {
            var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm, symmetricKey);
            var encryptedXml = new EncryptedXml();

            // The cipher value comes from encryptedData; the key and URI given here must match the
            // ones used to encrypt.
            return encryptedXml.DecryptData(encryptedData, symmetricAlgorithm);
        }

        /// <summary>
        /// Create a symmetric algorithm.
        /// </summary>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <param name="key">The key.</param>
        private static SymmetricAlgorithm CreateSymmetricAlgorithm(string dataEncryptionAlgorithm, byte[] key = null)
        {
            var aes = Aes.Create();

            switch (dataEncryptionAlgorithm)
            {
                case EncryptedXml.XmlEncAES128Url:
                case EncryptedXml.XmlEncAES128KeyWrapUrl:
                    aes.KeySize = 128;
                    break;

                case EncryptedXml.XmlEncAES192Url:
                case EncryptedXml.XmlEncAES192KeyWrapUrl:
                    aes.KeySize = 192;
                    break;

                case EncryptedXml.XmlEncAES256Url:
                case EncryptedXml.XmlEncAES256KeyWrapUrl:
                    aes.KeySize = 256;
                    break;
            }

            if (key != null)
            {
                int keySize = key.Length * 8;

                // Example: a 16-byte key gives 128 bits, which passes for an AES-128 URI but
                // throws for an AES-256 one.
                if (keySize != aes.KeySize)
                    throw new SamlEncryptionException($"The key size {keySize} doesn't match the key algorithm {dataEncryptionAlgorithm}.");

                aes.Key = key;
            }

            return aes;
        }
    }
}
