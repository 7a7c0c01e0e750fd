using System.Security.Cryptography.Xml;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
	/// <summary>
	/// Interface for XML data encryption extensions.
	/// </summary>
	/// <remarks>
	/// An XML encryptor may query XML data encryption extensions to find one that supports a data encryption algorithm.
	/// </remarks>
	public interface IXmlDataEncryptionExtension : IXmlEncryptionExtension
	{
		/// <summary>
		/// Creates the symmetric key.
		/// </summary>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
		/// <returns>The symmetric key.</returns>
		byte[] CreateSymmetricKey(string dataEncryptionAlgorithm);

		/// <summary>
		/// Encrypts the data.
		/// </summary>
		/// <param name="plainText">The plain-text.</param>
		/// <param name="symmetricKey">The symmetric key.</param>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
		/// <returns>The cipher text.</returns>
		byte[] EncryptData(byte[] plainText, byte[] symmetricKey, string dataEncryptionAlgorithm);

		/// <summary>
		/// Decrypts the data.
		/// </summary>
		/// <param name="encryptedData">The encrypted data.</param>
		/// <param name="symmetricKey">The symmetric key.</param>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
		/// <returns>The plain-text.</returns>
		byte[] DecryptData(EncryptedData encryptedData, byte[] symmetricKey, string dataEncryptionAlgorithm);
	}
}
