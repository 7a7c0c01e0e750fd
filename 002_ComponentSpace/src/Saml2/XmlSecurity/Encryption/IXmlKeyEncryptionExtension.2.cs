using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.XmlSecurity.Encryption
{
    /// <summary>
    /// Defines the interface implemented by XML encryption extensions to support key encryption.
    /// </summary>
    public interface IXmlKeyEncryptionExtension : IXmlEncryptionExtension
    {
        /// <summary>
        /// Encrypt a key.
        /// </summary>
        /// <param name="keyEncryptingKey">The key encrypting key.</param>
        /// <param name="key">The encryption key to encrypt.</param>
        /// <returns>The encrypted key.</returns>
        byte[] EncryptKey(AsymmetricAlgorithm keyEncryptingKey, byte[] key);

        /// <summary>
        /// Decrypt a key.
        /// </summary>
        /// <param name="keyDecryptingKey">The key decrypting key.</param>
        /// <param name="encryptedKey">The encrypted key.</param>
        /// <returns>The decrypted key.</returns>
        byte[] DecryptKey(AsymmetricAlgorithm keyDecryptingKey, EncryptedKey encryptedKey);
    }
}
