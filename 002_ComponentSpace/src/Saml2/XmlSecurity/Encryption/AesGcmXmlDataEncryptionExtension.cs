/*
 * Implements AES-GCM content encryption for the XML Encryption 1.1 GCM URIs by calling AesGcm
 * directly instead of going through EncryptedXml. Encryption draws a fresh random 12-byte nonce
 * and packs the nonce, ciphertext and 16-byte tag into one byte array. Decryption splits the
 * cipher value back along the same layout and checks the tag. CreateSymmetricKey produces a random
 * key sized from the URI, which the caller passes back to the other two methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
    /// <summary>
    /// An AES GCM data encryption extension.
    /// </summary>
    public class AesGcmXmlDataEncryptionExtension : IXmlDataEncryptionExtension
    {
        private static class DataEncryptionAlgorithms
        {
            public const string AES_128_GCM = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
            public const string AES_192_GCM = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
            public const string AES_256_GCM = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
        }

        /// <summary>
        /// Both sides depend on these sizes; changing either constant breaks decryption of data
        /// produced with the old value.
        /// </summary>
        private const int NonceSizeInBytes = 12;
        private const int TagSizeInBytes = 16;

        /// <summary>
        /// Is the encryption algorithm supported?
        /// </summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm.</param>
        /// <returns>True if it's supported.</returns>
        public bool IsSupported(string encryptionAlgorithm)
        {
            if (encryptionAlgorithm == DataEncryptionAlgorithms.AES_128_GCM ||
                encryptionAlgorithm == DataEncryptionAlgorithms.AES_192_GCM ||
                encryptionAlgorithm == DataEncryptionAlgorithms.AES_256_GCM)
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
            using var symmetricAlgorithm = CreateSymmetricAlgorithm(dataEncryptionAlgorithm);

            return symmetricAlgorithm.Key;
        }

        /// <summary>
        /// Encrypt using AES.
        /// Result is a concatenation of the nonce (12 bytes), encrypted bytes and the tag (16 bytes) appended.
        /// </summary>
        /// <param name="plainText">The plain text to encrypt.</param>
        /// <param name="symmetricKey">The symmetric key.</param>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <returns>Cipher text.</returns>
        public byte[] EncryptData(byte[] plainText, byte[] symmetricKey, string dataEncryptionAlgorithm)
        {
            // A new random nonce for each call keeps nonces from repeating under the same key, as
            // GCM requires.
            byte[] nonce = new byte[NonceSizeInBytes];
            RandomNumberGenerator.Fill(nonce);

            // GCM adds no padding, so the ciphertext is exactly as long as the plain text.
            byte[] encryptedBytes = new byte[plainText.Length];
            byte[] tag = new byte[TagSizeInBytes];

            // The AES variant follows from the key length of 16, 24 or 32 bytes; any other length
            // makes this constructor throw.
            using var aesGcm = new AesGcm(symmetricKey, TagSizeInBytes);

            aesGcm.Encrypt(nonce, plainText, encryptedBytes, tag);

            using var memoryStream = new MemoryStream();
            using var binaryWriter = new BinaryWriter(memoryStream);

            // Example: 100 bytes of plain text produce 12 + 100 + 16 = 128 bytes.
            binaryWriter.Write(nonce);
            binaryWriter.Write(encryptedBytes);
            binaryWriter.Write(tag);

            return memoryStream.ToArray();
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
            // 28 bytes is the smallest valid value, a nonce and a tag around empty plain text;
            // shorter input would push the slices below out of range.
            if (encryptedData.CipherData.CipherValue.Length < (NonceSizeInBytes + TagSizeInBytes))
                throw new SamlEncryptionException($"The cipher text size of {encryptedData.CipherData.CipherValue.Length} bytes is too small.");

            Span<byte> cipherText = new Span<byte>(encryptedData.CipherData.CipherValue);

            // For a 128-byte value, the nonce is bytes 0 to 11, the encrypted bytes are 12 to 111
            // (length 128 - 12 - 16 = 100), and the tag is bytes 112 to 127.
            Span<byte> nonce = cipherText.Slice(0, NonceSizeInBytes);
            Span<byte> encryptedBytes = cipherText.Slice(NonceSizeInBytes, encryptedData.CipherData.CipherValue.Length - NonceSizeInBytes - TagSizeInBytes);
            Span<byte> tag = cipherText.Slice(encryptedData.CipherData.CipherValue.Length - TagSizeInBytes);

            byte[] plainBytes = new byte[encryptedBytes.Length];

            using var aesGcm = new AesGcm(symmetricKey, TagSizeInBytes);
            // Throws when the tag does not match, so altered data or a wrong key produces an
            // exception rather than wrong plain text.
            aesGcm.Decrypt(nonce, encryptedBytes, tag, plainBytes);

            return plainBytes;
        }

        /// <summary>
        /// Create a symmetric algorithm.
        /// </summary>
        /// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
        /// <param name="key">The key.</param>
        private static SymmetricAlgorithm CreateSymmetricAlgorithm(string dataEncryptionAlgorithm, byte[] key = null)
        {
            var aes = Aes.Create();

            // Only the key size is set; reading Key then produces a random key of that length,
            // e.g. 32 bytes for the aes256-gcm URI. An unrecognized URI keeps the provider's
            // default size.
            switch (dataEncryptionAlgorithm)
            {
                case DataEncryptionAlgorithms.AES_128_GCM:
                    aes.KeySize = 128;
                    break;

                case DataEncryptionAlgorithms.AES_192_GCM:
                    aes.KeySize = 192;
                    break;

                case DataEncryptionAlgorithms.AES_256_GCM:
                    aes.KeySize = 256;
                    break;
            }

            if (key != null)
            {
                int keySize = key.Length * 8;

                if (keySize != aes.KeySize)
                    throw new SamlEncryptionException($"The key size {keySize} doesn't match the key algorithm {dataEncryptionAlgorithm}.");

                aes.Key = key;
            }

            return aes;
        }
    }
}
