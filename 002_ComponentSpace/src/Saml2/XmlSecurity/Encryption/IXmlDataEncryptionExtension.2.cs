using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.XmlSecurity.Encryption
{
    /// <summary>
    /// Defines the interface implemented by XML encryption extensions to support data encryption.
    /// </summary>
    public interface IXmlDataEncryptionExtension : IXmlEncryptionExtension
    {
        /// <summary>
        /// Create a symmetric key.
        /// </summary>
        /// <param name="dataEncryptionMethod">The data encryption method.</param>
        /// <returns>The symmetric key.</returns>
        byte[] CreateSymmetricKey(string dataEncryptionMethod);

        /// <summary>
        /// Encrypt data with a symmetric key.
        /// </summary>
        /// <param name="key">The symmetric key.</param>
        /// <param name="data">The data to encrypt.</param>
        /// <returns>The encrypted data.</returns>
        byte[] EncryptData(byte[] key, byte[] data);

        /// <summary>
        /// Decrypt data with a symmetric key.
        /// </summary>
        /// <param name="key">The symmetric key.</param>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <returns>The decrypted data.</returns>
        byte[] DecryptData(byte[] key, EncryptedData encryptedData);
    }
}
