using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
	/// <summary>
	/// Interface for XML key encryption extensions.
	/// </summary>
	/// <remarks>
	/// An XML encryptor may query XML key encryption extensions to find one that supports a key encryption algorithm.
	/// </remarks>
	public interface IXmlKeyEncryptionExtension : IXmlEncryptionExtension
	{
		/// <summary>
		/// Encrypts the symmetric key.
		/// </summary>
		/// <param name="symmetricKey">The symmetric key.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="maskGenerationFunction">The mask generation function.</param>
		/// <returns>The encrypted symmetric key.</returns>
		byte[] EncryptSymmetricKey(byte[] symmetricKey, AsymmetricAlgorithm keyEncryptingKey, string keyEncryptionAlgorithm, string digestMethod, string maskGenerationFunction);

		/// <summary>
		/// Decrypts the symmetric key.
		/// </summary>
		/// <param name="encryptedKey">The encrypted key.</param>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
		/// <returns>The symmetric key.</returns>
		byte[] DecryptSymmetricKey(EncryptedKey encryptedKey, AsymmetricAlgorithm keyDecryptingKey, string keyEncryptionAlgorithm);

		/// <summary>
		/// Perform any updates to the encrypted data element.
		/// </summary>
		/// <param name="encryptedDataElement">The encrypted data element.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="maskGenerationFunction">The mask generation function.</param>
		void Update(XmlElement encryptedDataElement, string keyEncryptionAlgorithm, string digestMethod, string maskGenerationFunction);
	}
}
