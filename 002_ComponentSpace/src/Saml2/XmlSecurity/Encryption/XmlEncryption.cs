using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.XmlSecurity.Encryption
{
	/// <summary>
	/// Implements XML encryption helper methods.
	/// </summary>
	static class XmlEncryption
	{
		const string keyInfoXPath = ".//*[local-name(.) = 'KeyInfo' and namespace-uri(.) = '" +
			SignedXml.XmlDsigNamespaceUrl + "']";

		const string x509CertificateXPath = ".//*[local-name(.) = 'X509Certificate' and namespace-uri(.) = '" +
			SignedXml.XmlDsigNamespaceUrl + "']";

		static XmlEncryption()
		{
			Utility.License.Check();
		}
		
		/// <summary>
		/// Creates an instance of a symmetric key for the specified data encryption method.
		/// </summary>
		/// <param name="encryptionMethod">The data encryption method.</param>
		/// <param name="key">The optional key.</param>
		/// <returns>The symmetric key.</returns>
		static SymmetricAlgorithm CreateSymmetricKey(System.Security.Cryptography.Xml.EncryptionMethod encryptionMethod, byte[] key)
		{
			if (encryptionMethod == null)
				throw new SAMLEncryptionException("No data encryption method has been specified.");

			SymmetricAlgorithm symmetricAlgorithm = null;

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Creating symmetric key of type: " + encryptionMethod.KeyAlgorithm);

				if (key != null)
					Diagnostics.Verbose("Number of symmetric key bytes: " + key.Length);
			}

			switch (encryptionMethod.KeyAlgorithm)
			{
				case EncryptedXml.XmlEncTripleDESUrl:
				case EncryptedXml.XmlEncTripleDESKeyWrapUrl:
					symmetricAlgorithm = TripleDES.Create();
					symmetricAlgorithm.KeySize = 192;
					break;

				case EncryptedXml.XmlEncAES128Url:
				case EncryptedXml.XmlEncAES128KeyWrapUrl:
					symmetricAlgorithm = Aes.Create();
					symmetricAlgorithm.KeySize = 128;
					break;

				case EncryptedXml.XmlEncAES192Url:
				case EncryptedXml.XmlEncAES192KeyWrapUrl:
					symmetricAlgorithm = Aes.Create();
					symmetricAlgorithm.KeySize = 192;
					break;

				case EncryptedXml.XmlEncAES256Url:
				case EncryptedXml.XmlEncAES256KeyWrapUrl:
					symmetricAlgorithm = Aes.Create();
					symmetricAlgorithm.KeySize = 256;
					break;

				default:
					throw new SAMLEncryptionException("Unsupported data encryption method " + encryptionMethod.KeyAlgorithm);
			}

			// If the key is specified, use it. Otherwise, let the symmetric provider create a random key.
			if (key != null)
			{
				// Ensure that the key size matches.
				int keySize = key.Length * 8;

				if (keySize != symmetricAlgorithm.KeySize)
					throw new SAMLEncryptionException(string.Format("The key size {0} doesn't match the key algorithm {1}",
								keySize, encryptionMethod.KeyAlgorithm));

				symmetricAlgorithm.Key = key;
			}

			return symmetricAlgorithm;
		}

		/// <summary>
		/// Gets the encrypted key.
		/// </summary>
		/// <param name="encryptedData">The encrypted data.</param>
		/// <param name="encryptedKeysNodeList">The list of encrypted keys.</param>
		/// <returns>The encrypted key.</returns>
		static EncryptedKey GetEncryptedKey(EncryptedData encryptedData, XmlNodeList encryptedKeysNodeList)
		{
			EncryptedKey encryptedKey = null;

			// Attempt to get the encrypted key from the key info element.
			if (encryptedData.KeyInfo == null || encryptedData.KeyInfo.Count == 0)
			{
				// A key info element isn't specified. Get the first encrypted key that was included along side the encrypted data, if any.
				if (encryptedKeysNodeList == null || encryptedKeysNodeList.Count == 0)
					throw new SAMLEncryptionException("There are no encrypted keys included with the encrypted data.");

				encryptedKey = new EncryptedKey();
				encryptedKey.LoadXml((XmlElement) encryptedKeysNodeList[0]);
			}
			else
			{
				var keyInfoEnumerator = encryptedData.KeyInfo.GetEnumerator();

				while (keyInfoEnumerator.MoveNext())
				{
					KeyInfoClause keyInfoClause = (KeyInfoClause) keyInfoEnumerator.Current;

					// Check if the key info identifies the encrypted key that was encrypted using the key info.
					if (keyInfoClause is KeyInfoEncryptedKey)
					{
						encryptedKey = ((KeyInfoEncryptedKey) keyInfoClause).EncryptedKey;
						break;
					}
					else if (keyInfoClause is KeyInfoRetrievalMethod)
					{
						KeyInfoRetrievalMethod keyInfoRetrievalMethod = (KeyInfoRetrievalMethod) keyInfoClause;

						if (encryptedKeysNodeList == null || encryptedKeysNodeList.Count == 0)
							throw new SAMLEncryptionException("There are no encrypted keys to reference from the key info retrieval method.");

						int index = -1;

						if (!String.IsNullOrEmpty(keyInfoRetrievalMethod.Uri))
						{
							string id = keyInfoRetrievalMethod.Uri;

							// Attempt to find the encrypted key that corresponds to the retrieval method URI.
							if (id.StartsWith("#"))
								id = id.Substring(1);

							for (int i = 0; i < encryptedKeysNodeList.Count; i++)
							{
								XmlAttribute idAttribute = encryptedKeysNodeList[i].Attributes["Id"];

								if (idAttribute != null && idAttribute.Value == id)
								{
									index = i;
									break;
								}

							}

							if (index == -1)
								throw new SAMLEncryptionException(string.Format("An encrypted key with an ID of {0} couldn't be found.", id));
						}
						else
						{
							// Just use the first encrypted key.
							index = 0;
						}

						encryptedKey = new EncryptedKey();
						encryptedKey.LoadXml((XmlElement) encryptedKeysNodeList[index]);
						break;
					}

					Diagnostics.Verbose(String.Format("The key info clause {0} isn't supported and is being ignored.",
						keyInfoClause.GetType().Name));
				}

				if (encryptedKey == null)
					throw new SAMLEncryptionException("An encrypted key couldn't be found.");
			}

			return encryptedKey;
		}

		/// <summary>
		/// Returns the key info element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The key info element.</returns>
		public static XmlElement GetKeyInfoElement(XmlElement xmlElement)
		{
			return (XmlElement) xmlElement.SelectSingleNode(keyInfoXPath);
		}

		/// <summary>
		/// Returns the certificate element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The certificate element.</returns>
		public static XmlElement GetCertificateElement(XmlElement xmlElement)
		{
			return (XmlElement) xmlElement.SelectSingleNode(x509CertificateXPath);
		}

		/// <summary>
		/// Encrypts XML using the specified key.
		/// </summary>
		/// <param name="plainTextElement">The XML element to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyEncryptionMethod">The key encryption method.</param>
		/// <param name="dataEncryptionMethod">The data encryption method.</param>
		/// <param name="keyInfo">The key info.</param>
		/// <returns>The encrypted XML element.</returns>
		public static XmlElement Encrypt(XmlElement plainTextElement, AsymmetricAlgorithm keyEncryptingKey,
			System.Security.Cryptography.Xml.EncryptionMethod keyEncryptionMethod, System.Security.Cryptography.Xml.EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Encrypting XML: " + plainTextElement.OuterXml);

				// Create the encrypted data element.
				EncryptedData encryptedData = new EncryptedData()
				{
					Type = EncryptedXml.XmlEncElementUrl,
					EncryptionMethod = dataEncryptionMethod
				};

				// Create the encrypted key element.
				EncryptedKey encryptedKey = new EncryptedKey()
				{
					EncryptionMethod = keyEncryptionMethod,
					KeyInfo = keyInfo
				};

				Diagnostics.Verbose("Creating the random symmetric key.");

				SymmetricAlgorithm symmetricAlgorithm = null;
				byte[] symmetricKey = null;

				if (XmlEncryptionExtensions.DataEncryptionExtensions.ContainsKey(dataEncryptionMethod.KeyAlgorithm))
				{
					// Use the encryption extension to create the symmetric key.
					Diagnostics.Verbose("Creating the symmetric key using the extension for the " + dataEncryptionMethod.KeyAlgorithm + " algorithm.");
					symmetricKey = XmlEncryptionExtensions.DataEncryptionExtensions[dataEncryptionMethod.KeyAlgorithm].CreateSymmetricKey(dataEncryptionMethod.KeyAlgorithm);
				}
				else
				{
					symmetricAlgorithm = CreateSymmetricKey(dataEncryptionMethod, null);
					symmetricKey = symmetricAlgorithm.Key;
				}
				
				// Encrypt the symmetric key.
				Diagnostics.Verbose("Encrypting the symmetric key.");
				byte[] encryptedSymmetricKey = null;

				if (XmlEncryptionExtensions.KeyEncryptionExtensions.ContainsKey(keyEncryptionMethod.KeyAlgorithm))
				{
					// Use the encryption extension to encrypt the symmetric key.
					Diagnostics.Verbose("Encrypting the symmetric key using the extension for the " + keyEncryptionMethod.KeyAlgorithm + " algorithm.");
					encryptedSymmetricKey = XmlEncryptionExtensions.KeyEncryptionExtensions[keyEncryptionMethod.KeyAlgorithm].EncryptKey(keyEncryptingKey, symmetricKey);
				}
				else
				{
					// Otherwise, use the built-in algorithms.
					encryptedSymmetricKey = EncryptedXml.EncryptKey(symmetricKey, (RSA) keyEncryptingKey,
						keyEncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);
				}

				encryptedKey.CipherData.CipherValue = encryptedSymmetricKey;
				
				// Embed the encrypted symmetric key in the encrypted data element.
				KeyInfoEncryptedKey keyInfoEncryptedSymmetricKey = new KeyInfoEncryptedKey(encryptedKey);
				encryptedData.KeyInfo.AddClause(keyInfoEncryptedSymmetricKey);

				// Encrypt the plain text using the symmetric key.
				Diagnostics.Verbose("Encrypting the data using the symmetric key.");
				byte[] encryptedPlainText = null;
				XmlElement xmlElement = null;

				if (XmlEncryptionExtensions.DataEncryptionExtensions.ContainsKey(dataEncryptionMethod.KeyAlgorithm))
				{
					// Use the extension to encrypt the data using the symmetric key.
					Diagnostics.Verbose("Encrypting the data using the extension for the " + dataEncryptionMethod.KeyAlgorithm + " algorithm.");
					var plainText = Encoding.UTF8.GetBytes(plainTextElement.OuterXml);
					encryptedPlainText = XmlEncryptionExtensions.DataEncryptionExtensions[dataEncryptionMethod.KeyAlgorithm].EncryptData(symmetricKey, plainText);
				}
				else
				{
					// Otherwise, use the built-in algorithms.
					var encryptedXml = new EncryptedXml();
					encryptedPlainText = encryptedXml.EncryptData(plainTextElement, symmetricAlgorithm, content: false);
				}

				// Embed the encrypted data in the encrypted data element.
				encryptedData.CipherData.CipherValue = encryptedPlainText;
				xmlElement = encryptedData.GetXml();

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Encrypted XML: " + xmlElement.OuterXml);

				if (XmlEncryptionExtensions.DataEncryptionExtensions.ContainsKey(dataEncryptionMethod.KeyAlgorithm))
				{
					// Update the encrypted XML using the extension.
					Diagnostics.Verbose("Updating the encrypted XML using the extension for the " + dataEncryptionMethod.KeyAlgorithm + " algorithm.");
					xmlElement = XmlEncryptionExtensions.DataEncryptionExtensions[dataEncryptionMethod.KeyAlgorithm].Update(xmlElement);
				}

				if (XmlEncryptionExtensions.KeyEncryptionExtensions.ContainsKey(keyEncryptionMethod.KeyAlgorithm))
				{
					// Update the encrypted XML using the extension.
					Diagnostics.Verbose("Updating the encrypted XML using the extension for the " + keyEncryptionMethod.KeyAlgorithm + " algorithm.");
					xmlElement = XmlEncryptionExtensions.KeyEncryptionExtensions[keyEncryptionMethod.KeyAlgorithm].Update(xmlElement);
				}

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Updated encrypted XML: " + xmlElement.OuterXml);

				return xmlElement;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to encrypt XML using X.509 certificate.", ex);
			}
		}

		/// <summary>
		/// Encrypts XML using the specified X.509 certificate.
		/// </summary>
		/// <param name="plainTextElement">The XML element to encrypt.</param>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <param name="keyEncryptionMethod">The key encryption method.</param>
		/// <param name="dataEncryptionMethod">The data encryption method.</param>
		/// <returns>The encrypted XML element.</returns>
		public static XmlElement Encrypt(XmlElement plainTextElement, X509Certificate2 x509Certificate,
			System.Security.Cryptography.Xml.EncryptionMethod keyEncryptionMethod, System.Security.Cryptography.Xml.EncryptionMethod dataEncryptionMethod)
		{
			KeyInfo keyInfo = null;

			try
			{
				keyInfo = new KeyInfo();
				KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();
				keyInfoX509Data.AddCertificate(x509Certificate);
				keyInfo.AddClause(keyInfoX509Data);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to create key info using X.509 certificate.", ex);
			}

			return Encrypt(plainTextElement, CertificateHelper.GetPublicKey(x509Certificate), keyEncryptionMethod, dataEncryptionMethod, keyInfo);
		}

		/// <summary>
		/// Decrypts the specified XML element.
		/// </summary>
		/// <param name="encryptedElement">The XML element to decrypt.</param>
		/// <param name="encryptedKeysNodeList">The optional encrypted keys that can optionally be specified by the decrypted XML element.</param>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionMethod">The optional key encryption method. Used if no key encryption method is specified in the encrypted key.</param>
		/// <param name="dataEncryptionMethod">The optional data encryption method. Used if no data encryption method is specified in the encrypted data.</param>
		/// <returns>The decrypted XML element.</returns>
		public static XmlElement Decrypt(XmlElement encryptedElement, XmlNodeList encryptedKeysNodeList, AsymmetricAlgorithm keyDecryptingKey,
			System.Security.Cryptography.Xml.EncryptionMethod keyEncryptionMethod, System.Security.Cryptography.Xml.EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Decrypting XML: " + encryptedElement.OuterXml);

				EncryptedData encryptedData = new EncryptedData();
				encryptedData.LoadXml(encryptedElement);

				Diagnostics.Verbose("Retrieving the encrypted symmetric key.");
				EncryptedKey encryptedKey = GetEncryptedKey(encryptedData, encryptedKeysNodeList);
				byte[] symmetricKey = null;

				if (encryptedKey.EncryptionMethod != null)
				{
					if (encryptedKey.EncryptionMethod.KeyAlgorithm == null)
						throw new SAMLEncryptionException("No algorithm has been specified in the key encryption method.");

					// Use the specified encryption algorithm.
					keyEncryptionMethod = encryptedKey.EncryptionMethod;
				}

				if (keyEncryptionMethod == null)
					throw new SAMLEncryptionException("No key encryption method has been specified.");

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Key encryption method: " + keyEncryptionMethod.KeyAlgorithm);

				// Decrypt the encrypted symmetric key.
				Diagnostics.Verbose("Decrypting the encrypted symmetric key.");

				if (XmlEncryptionExtensions.KeyEncryptionExtensions.ContainsKey(keyEncryptionMethod.KeyAlgorithm))
				{
					// Use the decryption extension to decrypt the encrypted symmetric key.
					Diagnostics.Verbose("Decrypting the encrypted symmetric key using the extension for the " + keyEncryptionMethod.KeyAlgorithm + " algorithm.");
					symmetricKey = XmlEncryptionExtensions.KeyEncryptionExtensions[keyEncryptionMethod.KeyAlgorithm].DecryptKey(keyDecryptingKey, encryptedKey);
				}
				else
				{
					switch (keyEncryptionMethod.KeyAlgorithm)
					{
						case EncryptedXml.XmlEncRSA15Url:
							symmetricKey = new RSAPKCS1KeyExchangeDeformatter(keyDecryptingKey).DecryptKeyExchange(encryptedKey.CipherData.CipherValue);
							break;

						case EncryptedXml.XmlEncRSAOAEPUrl:
							symmetricKey = new RSAOAEPKeyExchangeDeformatter(keyDecryptingKey).DecryptKeyExchange(encryptedKey.CipherData.CipherValue);
							break;

						default:
							throw new SAMLEncryptionException("Unsupported key encryption method " + keyEncryptionMethod.KeyAlgorithm);
					}
				}

				if (encryptedData.EncryptionMethod != null)
				{
					if (encryptedData.EncryptionMethod.KeyAlgorithm == null)
						throw new SAMLEncryptionException("No algorithm has been specified in the data encryption method.");

					// Use the specified encryption algorithm.
					dataEncryptionMethod = encryptedData.EncryptionMethod;
				}

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Data encryption method: " + dataEncryptionMethod.KeyAlgorithm);
					
				// Decrypt the encrypted data using the symmetric key.
				Diagnostics.Verbose("Decrypting the encrypted data using the symmetric key.");
				byte[] plainText = null;

				if (XmlEncryptionExtensions.DataEncryptionExtensions.ContainsKey(dataEncryptionMethod.KeyAlgorithm))
				{
					// Use the decryption extension to decrypt the encrypted data.
					Diagnostics.Verbose("Decrypting the encrypted data using the extension for the " + dataEncryptionMethod.KeyAlgorithm + " algorithm.");
					plainText = XmlEncryptionExtensions.DataEncryptionExtensions[dataEncryptionMethod.KeyAlgorithm].DecryptData(symmetricKey, encryptedData);
				}
				else
				{
					// Otherwise, use the built-in algorithms.
					SymmetricAlgorithm symmetricAlgorithm = CreateSymmetricKey(dataEncryptionMethod, symmetricKey);
					var encryptedXml = new EncryptedXml();
					plainText = encryptedXml.DecryptData(encryptedData, symmetricAlgorithm);
				}

				string plainTextXml = Encoding.UTF8.GetString(plainText);

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Decrypted XML: " + plainTextXml);

				return Xml.LoadDocument(plainTextXml).DocumentElement;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt XML.", ex);
			}
		}

		/// <summary>
		/// Decrypts the specified XML element.
		/// </summary>
		/// <param name="encryptedElement">The XML element to decrypt.</param>
		/// <param name="encryptedKeysNodeList">The encrypted keys that can optionally be specified by the decrypted XML element.</param>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <param name="keyEncryptionMethod">The optional key encryption method. Used if no key encryption method is specified in the encrypted key.</param>
		/// <param name="dataEncryptionMethod">The optional data encryption method. Used if no data encryption method is specified in the encrypted data.</param>
		/// <returns>The decrypted XML element.</returns>
		public static XmlElement Decrypt(XmlElement encryptedElement, XmlNodeList encryptedKeysNodeList, X509Certificate2 x509Certificate,
			System.Security.Cryptography.Xml.EncryptionMethod keyEncryptionMethod, System.Security.Cryptography.Xml.EncryptionMethod dataEncryptionMethod)
		{
			AsymmetricAlgorithm asymmetricAlgorithm = CertificateHelper.GetPrivateKey(x509Certificate);

			if (asymmetricAlgorithm == null)
				throw new SAMLEncryptionException("The X.509 certificate doesn't contain a private key.");

			return Decrypt(encryptedElement, encryptedKeysNodeList, asymmetricAlgorithm, keyEncryptionMethod, dataEncryptionMethod);
		}

		/// <summary>
		/// Gets the key info from the specified XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The KeyInfo.</returns>
		public static KeyInfo GetKeyInfo(XmlElement xmlElement)
		{
			try
			{
				XmlElement keyInfoElement = GetKeyInfoElement(xmlElement);

				if (keyInfoElement == null)
					return null;

				KeyInfo keyInfo = new KeyInfo();
				keyInfo.LoadXml(keyInfoElement);

				return keyInfo;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to extract key info from XML.", ex);
			}
		}

		/// <summary>
		/// Gets the X.509 certificate from the specified XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The X.509 certificate if one is present in the specified XML element or <see langword="null"/> if it isn't.</returns>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			try
			{
				XmlElement certificateElement = GetCertificateElement(xmlElement);

				if (certificateElement == null)
					return null;

				string certificateOuterXml = certificateElement.InnerText.Trim();
				
				if (string.IsNullOrEmpty(certificateOuterXml))
					return null;

				return new X509Certificate2(Convert.FromBase64String(certificateOuterXml));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to extract X.509 certificate from XML.", ex);
			}
		}

		public static class Prefixes
		{
			public const string XENC = "xenc";
		}

		public static class NamespaceURIs
		{
			public const string XmlEnc = "http://www.w3.org/2001/04/xmlenc#";
		}

		public static class ElementNames
		{
			public const string EncryptedData = "EncryptedData";
			public const string EncryptedKey = "EncryptedKey";
			public const string KeyInfo = "KeyInfo";
			public const string X509Certificate = "X509Certificate";
		}
	}
}
