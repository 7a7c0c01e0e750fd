using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ComponentSpace.Saml2.XmlSecurity
{
	/// <summary>
	/// XML encryption and decryption interface.
	/// </summary>
	public interface IXmlEncryption
	{
		/// <summary>
		/// Encrypt the XML element using the specified asymmetric encryption method and key to encrypt the symmetric key.
		/// </summary>
		/// <param name="plainTextElement">The plain text element to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm uri.</param>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm uri.</param>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <returns>The encrypted element.</returns>
		XmlElement Encrypt(XmlElement plainTextElement, AsymmetricAlgorithm keyEncryptingKey, string keyEncryptionAlgorithm, string dataEncryptionAlgorithm, X509Certificate2 x509Certificate = null);

		/// <summary>
		/// Decrypt the XML element using the specified encrypted key.
		/// </summary>
		/// <param name="encryptedElement">The encrypted element to decrypt.</param>
		/// <param name="encryptedKeyElements">The enumerable encrypted key elements.</param>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The optional key encryption algorithm.</param>
		/// <param name="dataEncryptionAlgorithm">The optional data encryption algorithm.</param>
		/// <returns>The decrypted element.</returns>
		XmlElement Decrypt(XmlElement encryptedElement, IEnumerable<XmlElement> encryptedKeyElements, AsymmetricAlgorithm keyDecryptingKey, string keyEncryptionAlgorithm = null, string dataEncryptionAlgorithm = null);
	}
}
