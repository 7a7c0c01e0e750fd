using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
	/// <summary>
	/// The XML encryption.
	/// </summary>
	/// <remarks>
	/// The symmetric key and the data are encrypted by the registered data encryption extension that supports
	/// the data encryption algorithm; the symmetric key is encrypted by the registered key encryption extension
	/// that supports the key encryption algorithm.
	/// </remarks>
	public class XmlEncryption : IXmlEncryption
	{
		private readonly IEnumerable<IXmlKeyEncryptionExtension> keyEncryptionExtensions;
		private readonly IEnumerable<IXmlDataEncryptionExtension> dataEncryptionExtensions;

		/// <summary>
		/// Runs once, before the first instance is created; if License.Check throws, the type fails to
		/// initialize and every later use of XmlEncryption throws a TypeInitializationException.
		/// </summary>
		static XmlEncryption()
		{
			License.Check();
		}

		/// <summary>
		/// Construct an XML encryption.
		/// </summary>
		/// <param name="keyEncryptionExtensions">The key encryption extensions.</param>
		/// <param name="dataEncryptionExtensions">The data encryption extensions.</param>
		public XmlEncryption(IEnumerable<IXmlKeyEncryptionExtension> keyEncryptionExtensions, IEnumerable<IXmlDataEncryptionExtension> dataEncryptionExtensions)
		{
			this.keyEncryptionExtensions = keyEncryptionExtensions;
			this.dataEncryptionExtensions = dataEncryptionExtensions;
		}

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
		public XmlElement Encrypt(XmlElement plainTextElement, AsymmetricAlgorithm keyEncryptingKey, string keyEncryptionAlgorithm, string dataEncryptionAlgorithm, X509Certificate2 x509Certificate = null, string digestMethod = null, string maskGenerationFunction = null)
		{
			try
			{
				var keyEncryptionExtension = GetExtension(keyEncryptionExtensions, keyEncryptionAlgorithm, "key");
				var dataEncryptionExtension = GetExtension(dataEncryptionExtensions, dataEncryptionAlgorithm, "data");

				var symmetricKey = dataEncryptionExtension.CreateSymmetricKey(dataEncryptionAlgorithm);

				var encryptedKey = new EncryptedKey()
				{
					EncryptionMethod = new EncryptionMethod(keyEncryptionAlgorithm)
				};

				if (x509Certificate != null)
				{
					encryptedKey.KeyInfo.AddClause(new KeyInfoX509Data(x509Certificate));
				}

				encryptedKey.CipherData.CipherValue = keyEncryptionExtension.EncryptSymmetricKey(symmetricKey, keyEncryptingKey, keyEncryptionAlgorithm, digestMethod, maskGenerationFunction);

				var encryptedData = new EncryptedData()
				{
					Type = EncryptedXml.XmlEncElementUrl,
					EncryptionMethod = new EncryptionMethod(dataEncryptionAlgorithm)
				};

				encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
				encryptedData.CipherData.CipherValue = dataEncryptionExtension.EncryptData(Encoding.UTF8.GetBytes(plainTextElement.OuterXml), symmetricKey, dataEncryptionAlgorithm);

				var encryptedDataElement = encryptedData.GetXml();

				keyEncryptionExtension.Update(encryptedDataElement, keyEncryptionAlgorithm, digestMethod, maskGenerationFunction);

				return encryptedDataElement;
			}
			catch (SamlException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SamlEncryptionException("Failed to encrypt XML.", exception);
			}
		}

		/// <summary>
		/// Decrypts the specified encrypted XML element.
		/// </summary>
		/// <param name="encryptedElement">The encrypted element.</param>
		/// <param name="encryptedKeyElements">The encrypted key elements or null.</param>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionAlgorithm">The key encryption algorithm or null to use the key encryption method specified in the XML.</param>
		/// <param name="dataEncryptionAlgorithm">The data encryption algorithm or null to use the data encryption method specified in the XML.</param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement Decrypt(XmlElement encryptedElement, IEnumerable<XmlElement> encryptedKeyElements,
			AsymmetricAlgorithm keyDecryptingKey, string keyEncryptionAlgorithm = null, string dataEncryptionAlgorithm = null)
		{
			try
			{
				var encryptedData = new EncryptedData();
				encryptedData.LoadXml(encryptedElement);

				var encryptedKey = GetEncryptedKey(encryptedData, encryptedKeyElements?.ToList() ?? new List<XmlElement>());

				keyEncryptionAlgorithm ??= encryptedKey.EncryptionMethod?.KeyAlgorithm;
				dataEncryptionAlgorithm ??= encryptedData.EncryptionMethod?.KeyAlgorithm;

				if (string.IsNullOrEmpty(keyEncryptionAlgorithm))
				{
					throw new SamlEncryptionException("No key encryption method has been specified.");
				}

				if (string.IsNullOrEmpty(dataEncryptionAlgorithm))
				{
					throw new SamlEncryptionException("No data encryption method has been specified.");
				}

				var symmetricKey = GetExtension(keyEncryptionExtensions, keyEncryptionAlgorithm, "key").DecryptSymmetricKey(encryptedKey, keyDecryptingKey, keyEncryptionAlgorithm);
				var plainText = GetExtension(dataEncryptionExtensions, dataEncryptionAlgorithm, "data").DecryptData(encryptedData, symmetricKey, dataEncryptionAlgorithm);

				return Encoding.UTF8.GetString(plainText).CreateDocument().DocumentElement;
			}
			catch (SamlException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SamlEncryptionException("Failed to decrypt XML.", exception);
			}
		}

		/// <summary>
		/// Gets the extension that supports the encryption algorithm.
		/// </summary>
		private static T GetExtension<T>(IEnumerable<T> extensions, string encryptionAlgorithm, string use) where T : IXmlEncryptionExtension
		{
			var extension = extensions.FirstOrDefault(e => e.IsSupported(encryptionAlgorithm));

			if (extension == null)
			{
				throw new SamlEncryptionException($"The {use} encryption algorithm {encryptionAlgorithm} is not supported.");
			}

			return extension;
		}

		/// <summary>
		/// Gets the encrypted key identified by the key info of the encrypted data, or else the first encrypted key included alongside it.
		/// </summary>
		private static EncryptedKey GetEncryptedKey(EncryptedData encryptedData, IList<XmlElement> encryptedKeyElements)
		{
			foreach (KeyInfoClause keyInfoClause in encryptedData.KeyInfo)
			{
				if (keyInfoClause is KeyInfoEncryptedKey keyInfoEncryptedKey)
				{
					return keyInfoEncryptedKey.EncryptedKey;
				}

				if (keyInfoClause is KeyInfoRetrievalMethod keyInfoRetrievalMethod && !string.IsNullOrEmpty(keyInfoRetrievalMethod.Uri))
				{
					var id = keyInfoRetrievalMethod.Uri.TrimStart('#');
					var encryptedKeyElement = encryptedKeyElements.FirstOrDefault(e => e.GetAttribute("Id") == id);

					if (encryptedKeyElement == null)
					{
						throw new SamlEncryptionException($"An encrypted key with an ID of {id} couldn't be found.");
					}

					return LoadEncryptedKey(encryptedKeyElement);
				}
			}

			if (encryptedKeyElements.Count == 0)
			{
				throw new SamlEncryptionException("There are no encrypted keys included with the encrypted data.");
			}

			return LoadEncryptedKey(encryptedKeyElements[0]);
		}

		private static EncryptedKey LoadEncryptedKey(XmlElement encryptedKeyElement)
		{
			var encryptedKey = new EncryptedKey();
			encryptedKey.LoadXml(encryptedKeyElement);

			return encryptedKey;
		}
	}
}
