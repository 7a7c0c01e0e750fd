using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
	/// <summary>
	/// Interface for XML encryption.
	/// </summary>
	public interface IXmlEncryption
	{
		/// <summary>
		/// Encrypts the specified plain-text XML element.
		/// </summary>
		/// <param name="plainTextElement">The plain-text element.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm.</param>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm.</param>
		/// <param name="x509Certificate">The X509 certificate or null to avoid KeyInfo being included.</param>
		/// <param name="digestMethod">The digest method.</param>
		/// <param name="maskGenerationFunction">The mask generation function.</param>
		/// <returns>The encrypted XML element.</returns>
		XmlElement Encrypt(XmlElement plainTextElement, AsymmetricAlgorithm keyEncryptingKey, string keyEncryptionAlgorithm, string dataEncryptionAlgorithm, X509Certificate2 x509Certificate = null, string digestMethod = null, string maskGenerationFunction = null);

		/// <summary>
		/// Decrypts the specified encrypted XML element.
		/// </summary>
		/// <param name="encryptedElement">The encrypted element.</param>
		/// <param name="encryptedKeyElements">The encrypted key elements or null.</param>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm or null to use the key encryption method specified in the XML.</param>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm or null to use the data encryption method specified in the XML.</param>
		/// <returns>The decrypted XML element.</returns>
		XmlElement Decrypt(XmlElement encryptedElement, IEnumerable<XmlElement> encryptedKeyElements,
			AsymmetricAlgorithm keyDecryptingKey, string keyEncryptionAlgorithm = null, string dataEncryptionAlgorithm = null);
	}
}
