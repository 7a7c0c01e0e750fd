/*
 * Encrypts and decrypts XML elements with XML Encryption, wrapping a fresh symmetric data key with
 * an RSA key, and pulls key info or a certificate out of XML. Encrypt builds EncryptedData holding
 * an EncryptedKey and encrypts the whole element; the certificate overload first builds KeyInfo
 * from the certificate. Decrypt finds the wrapped key through GetEncryptedKey, unwraps it with RSA
 * PKCS#1 v1.5 or OAEP, and rebuilds the symmetric key through CreateSymmetricKey. Methods named in
 * the document's own markup override those passed by the caller. Failures other than SAMLException
 * are wrapped in SAMLEncryptionException with the original as inner exception.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

#pragma warning disable 1591

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// XML encryption.
	/// </summary>
	internal static class XmlEncryption
	{
		#region Constructors

		/// <summary>
		/// Runs once, before the first use of any member; if it throws, every later use of the
		/// class fails with a TypeInitializationException.
		/// </summary>
		static XmlEncryption()
		{
			License.Check();
		}

		#endregion

		#region Public Methods
		
		/// <summary>
		/// The key encrypting key must be an RSA instance, or the cast below throws and is wrapped.
		/// The keyInfo is attached to the EncryptedKey, so the recipient sees which key wrapped the
		/// data key.
		/// </summary>
		public static XmlElement Encrypt(XmlElement plainTextElement, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod keyEncryptionMethod,
			EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
		{
			try
			{
				// Guarding on VerboseEnabled avoids building the OuterXml string when verbose
				// logging is off.
				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Encrypting XML: " + plainTextElement.OuterXml);

				// Create the encrypted data.
				EncryptedData encryptedData = new EncryptedData();
				// Marks the ciphertext as a whole element, which matches passing false to
				// EncryptData below.
				encryptedData.Type = EncryptedXml.XmlEncElementUrl;
				encryptedData.EncryptionMethod = dataEncryptionMethod;

				// Create a symmetric key for data encryption and encrypt it with the key encrypting key.
				EncryptedKey encryptedKey = new EncryptedKey();
				encryptedKey.EncryptionMethod = keyEncryptionMethod;
				encryptedKey.KeyInfo = keyInfo;

				// A null key makes CreateSymmetricKey return an algorithm whose Key is randomly
				// generated on first access. The using block disposes that key once it has been
				// wrapped and used.
				using (SymmetricAlgorithm symmetricDataEncryptionKey = CreateSymmetricKey(dataEncryptionMethod, null))
				{
					// OAEP padding is used only when the key algorithm equals the OAEP URL
					// exactly; any other value gives PKCS#1 v1.5 padding.
					encryptedKey.CipherData.CipherValue = EncryptedXml.EncryptKey(symmetricDataEncryptionKey.Key, (RSA)keyEncryptingKey, keyEncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);

					// Add the encrypted symmetric key to the encrypted data.
					KeyInfoEncryptedKey keyInfoDataEncryptionKey = new KeyInfoEncryptedKey(encryptedKey);
					// Embeds the wrapped key inside the EncryptedData's KeyInfo, which is the
					// first case GetEncryptedKey looks for on decryption.
					encryptedData.KeyInfo.AddClause(keyInfoDataEncryptionKey);

					// Encrypt the XML.
					EncryptedXml encryptedXml = new EncryptedXml();
					// False encrypts the element together with its own tags, not just its content.
					encryptedData.CipherData.CipherValue = encryptedXml.EncryptData(plainTextElement, symmetricDataEncryptionKey, false);
				}

				// Recreate the encrypted XML element.
				XmlElement encryptedElement = encryptedData.GetXml();

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Encrypted XML: " + encryptedElement.OuterXml);

				return encryptedElement;
			}
			catch (SAMLException)
			{
				// Library exceptions pass through unchanged so they aren't wrapped twice.
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to encrypt XML using X.509 certificate.", exception);
			}
		}

		/// <summary>
		/// Builds X509Data KeyInfo carrying the whole certificate, then encrypts with the public
		/// key obtained through CertificateHelper.
		/// </summary>
		public static XmlElement Encrypt(XmlElement plainTextElement, X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			KeyInfo keyInfo = null;

			try
			{
				// Create the key info element from the X.509 certificate.
				keyInfo = new KeyInfo();
				KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();
				keyInfoX509Data.AddCertificate(x509Certificate);
				keyInfo.AddClause(keyInfoX509Data);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to create key info using X.509 certificate.", exception);
			}

			return Encrypt(plainTextElement, CertificateHelper.GetPublicKey(x509Certificate), keyEncryptionMethod, dataEncryptionMethod, keyInfo);
		}

		/// <summary>
		/// The encryptedKeysNodeList is consulted when the EncryptedData has no KeyInfo or refers
		/// to its key by a retrieval method. The two method arguments are fallbacks used only when
		/// the document omits them.
		/// </summary>
		public static XmlElement Decrypt(XmlElement encryptedElement, XmlNodeList encryptedKeysNodeList, AsymmetricAlgorithm keyDecryptingKey, 
			EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Decrypting XML: " + encryptedElement.OuterXml);

				// Create the encrypted data.
				EncryptedData encryptedData = new EncryptedData();
				// Parsing fills EncryptionMethod, KeyInfo and CipherData from the element;
				// malformed markup throws here and is wrapped.
				encryptedData.LoadXml(encryptedElement);

				// Get the encrypted symmetric key.
				Diagnostics.Verbose("Retrieving the encrypted symmetric key.");
				EncryptedKey encryptedKey = GetEncryptedKey(encryptedData, encryptedKeysNodeList);

				// Decrypt the symmetric key using the key info of the encrypted symmetric key or the key encrypting key.
				byte[] key = null;

				// A method given in the EncryptedKey takes precedence over the caller's, but one
				// without an algorithm is rejected rather than falling back.
				if (encryptedKey.EncryptionMethod != null)
				{
					if (encryptedKey.EncryptionMethod.KeyAlgorithm == null)
						throw new SAMLEncryptionException("No algorithm has been specified in the key encryption method.");

					keyEncryptionMethod = encryptedKey.EncryptionMethod;
				}

				if (keyEncryptionMethod == null)
					throw new SAMLEncryptionException("No key encryption method has been specified.");

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Key encryption method: " + keyEncryptionMethod.KeyAlgorithm);

				Diagnostics.Verbose("Decrypting the encrypted symmetric key.");
				// Only the two RSA key transport URLs are accepted. For example, a key-wrap URL
				// here reaches the default branch and throws.
				switch (keyEncryptionMethod.KeyAlgorithm)
				{
					case EncryptedXml.XmlEncRSA15Url:
					{
						RSAPKCS1KeyExchangeDeformatter rsaPKCS1KeyExchangeDeformatter = new RSAPKCS1KeyExchangeDeformatter(keyDecryptingKey);
						key = rsaPKCS1KeyExchangeDeformatter.DecryptKeyExchange(encryptedKey.CipherData.CipherValue);
						break;
					}

					case EncryptedXml.XmlEncRSAOAEPUrl:
					{
						RSAOAEPKeyExchangeDeformatter rsaOAEPKeyExchangeDeformatter = new RSAOAEPKeyExchangeDeformatter(keyDecryptingKey);
						key = rsaOAEPKeyExchangeDeformatter.DecryptKeyExchange(encryptedKey.CipherData.CipherValue);
						break;
					}

					default:
						throw new SAMLEncryptionException("Unsupported key encryption method " + keyEncryptionMethod.KeyAlgorithm);
				}

				// Create the symmetric key to decrypt the data.
				if (encryptedData.EncryptionMethod != null)
				{
					// As with the key method, the document's data method overrides the argument
					// only when it names an algorithm.
					if (encryptedData.EncryptionMethod.KeyAlgorithm == null)
						throw new SAMLEncryptionException("No algorithm has been specified in the data encryption method.");

					dataEncryptionMethod = encryptedData.EncryptionMethod;
				}

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Data encryption method: " + dataEncryptionMethod.KeyAlgorithm);

				byte[] bytes;

				// Passing the unwrapped bytes makes CreateSymmetricKey check their length. For
				// example, 16 bytes give 128 bits, which only the AES-128 URLs accept.
				using (SymmetricAlgorithm symmetricKey = CreateSymmetricKey(dataEncryptionMethod, key))
				{
					// Decrypt the data using the symmetric key.
					Diagnostics.Verbose("Decrypting the encrypted data using the symmetric key.");
					EncryptedXml encryptedXml = new EncryptedXml();
					bytes = encryptedXml.DecryptData(encryptedData, symmetricKey);
				}

				// The plaintext is assumed to be UTF-8 encoded XML with a single root element.
				string decryptedXml = Encoding.UTF8.GetString(bytes);

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Decrypted XML: " + decryptedXml);

				// Return the decrypted XmlElement.
				XmlDocument xmlDocument = Xml.LoadDocument(decryptedXml);
				// The element belongs to a new XmlDocument, so callers must import it before
				// inserting it into another document.
				return xmlDocument.DocumentElement;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to decrypt XML.", exception);
			}
		}

		public static XmlElement Decrypt(XmlElement encryptedElement, XmlNodeList encryptedKeysNodeList, X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			// Decryption needs the private key, so a certificate holding only a public key is
			// rejected with a clear message.
			AsymmetricAlgorithm privateKey = CertificateHelper.GetPrivateKey(x509Certificate);

			if (privateKey == null)
				throw new SAMLEncryptionException("The X.509 certificate doesn't contain a private key.");

			return Decrypt(encryptedElement, encryptedKeysNodeList, privateKey, keyEncryptionMethod, dataEncryptionMethod);
		}
		
		/// <summary>
		/// Returns null when no XML-DSig KeyInfo is found among the element's descendants;
		/// otherwise the first match in document order is parsed.
		/// </summary>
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
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to extract key info from XML.", exception);
			}
		}

		/// <summary>
		/// Returns null when there is no X509Certificate element or its text is blank. Text that
		/// isn't valid base64 or DER throws and is wrapped.
		/// </summary>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			try
			{
				XmlElement certificateElement = GetCertificateElement(xmlElement);

				if (certificateElement == null)
					return null;

				// Trimming drops the whitespace that often surrounds base64 text in pretty-printed
				// XML.
				string certificateData = certificateElement.InnerText.Trim();

				if (string.IsNullOrEmpty(certificateData))
					return null;

				byte[] rawData = Convert.FromBase64String(certificateData);
				X509Certificate2 x509Certificate = new X509Certificate2(rawData);

				return x509Certificate;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to extract X.509 certificate from XML.", exception);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Create a symmetric key. If no key data is specified it'll be dynamically created.
		/// </summary>
		/// <param name="encryptionMethod">The encryption method.</param>
		/// <param name="key">The key - may be null.</param>
		/// <returns>The symmetric key.</returns>
		private static SymmetricAlgorithm CreateSymmetricKey(EncryptionMethod encryptionMethod, byte[] key)
		{
			// Null is rejected here, which also covers Decrypt when neither the document nor the
			// caller gave a data method.
			if (encryptionMethod == null)
				throw new SAMLEncryptionException("No data encryption method has been specified.");

			SymmetricAlgorithm symmetricKey = null;

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Creating symmetric key of type: " + encryptionMethod.KeyAlgorithm);

				if (key != null)
					Diagnostics.Verbose("Number of symmetric key bytes: " + key.Length);
			}

			// The key-wrap URLs map to the same cipher and size as their block-cipher
			// counterparts, so each URL pair yields identical key objects.
			switch (encryptionMethod.KeyAlgorithm)
			{
				case EncryptedXml.XmlEncTripleDESUrl:
				case EncryptedXml.XmlEncTripleDESKeyWrapUrl:
				{
					symmetricKey = TripleDES.Create();
					// Triple DES uses a three-key 192-bit key, so only 24-byte keys pass the size
					// check below.
					symmetricKey.KeySize = 192;
					break;
				}

				case EncryptedXml.XmlEncAES128Url:
				case EncryptedXml.XmlEncAES128KeyWrapUrl:
				{
					symmetricKey = Aes.Create();
					symmetricKey.KeySize = 128;
					break;
				}

				case EncryptedXml.XmlEncAES192Url:
				case EncryptedXml.XmlEncAES192KeyWrapUrl:
				{
					symmetricKey = Aes.Create();
					symmetricKey.KeySize = 192;
					break;
				}

				case EncryptedXml.XmlEncAES256Url:
				case EncryptedXml.XmlEncAES256KeyWrapUrl:
				{
					symmetricKey = Aes.Create();
					symmetricKey.KeySize = 256;
					break;
				}

				default:
					throw new SAMLEncryptionException("Unsupported data encryption method " + encryptionMethod.KeyAlgorithm);
			}

			// Supplied key bytes must match the algorithm's size exactly: 32 bytes gives 256 bits,
			// which passes for AES-256 and fails for AES-128.
			if (key != null)
			{
				int keySize = key.Length * 8;

				if (keySize != symmetricKey.KeySize)
					throw new SAMLEncryptionException(String.Format("The key size {0} doesn't match the key algorithm {1}", keySize, encryptionMethod.KeyAlgorithm));

				symmetricKey.Key = key;
			}

			// Ownership passes to the caller, which must dispose it.
			return symmetricKey;
		}

		/// <summary>
		/// Retrieve the encrypted key either using the key info from the data or the encrypted keys.
		/// </summary>
		/// <param name="encryptedData">The encrypted data.</param>
		/// <param name="encryptedKeysNodeList">The encrypted keys node list - may be null.</param>
		/// <returns>The encrypted key.</returns>
		private static EncryptedKey GetEncryptedKey(EncryptedData encryptedData, XmlNodeList encryptedKeysNodeList)
		{
			// When the EncryptedData has no KeyInfo, the first node of the list is used and any
			// others are ignored.
			EncryptedKey encryptedKey = null;

			if (encryptedData.KeyInfo == null || encryptedData.KeyInfo.Count == 0)
			{
				if (encryptedKeysNodeList == null || encryptedKeysNodeList.Count == 0)
					throw new SAMLEncryptionException("There are no encrypted keys included with the encrypted data.");

				// Only one key may be specified per encrypted data.
				encryptedKey = new EncryptedKey();
				// Each node used must be an XmlElement, or the cast throws.
				encryptedKey.LoadXml((XmlElement)encryptedKeysNodeList[0]);
			}
			else
			{
				// Locate the encrypted key from the data's key info.
				IEnumerator enumerator = encryptedData.KeyInfo.GetEnumerator();

				// The first clause that is an EncryptedKey or a retrieval method decides the
				// result; other clause types are logged and skipped.
				while (enumerator.MoveNext())
				{
					KeyInfoClause keyInfoClause = (KeyInfoClause)enumerator.Current;

					if (keyInfoClause is KeyInfoEncryptedKey)
					{
						encryptedKey = ((KeyInfoEncryptedKey)keyInfoClause).EncryptedKey;
						break;
					}
					else if (keyInfoClause is KeyInfoRetrievalMethod)
					{
						// Find the referenced encrypted key.
						KeyInfoRetrievalMethod keyInfoRetrievalMethod = (KeyInfoRetrievalMethod)keyInfoClause;

						if (encryptedKeysNodeList == null || encryptedKeysNodeList.Count == 0)
							throw new SAMLEncryptionException("There are no encrypted keys to reference from the key info retrieval method.");

						int encryptedKeyIndex = -1;

						if (!String.IsNullOrEmpty(keyInfoRetrievalMethod.Uri))
						{
							// Extract the referenced ID
							String encryptedKeyReference = keyInfoRetrievalMethod.Uri;

							// A same-document reference such as "#k1" is reduced to "k1" before
							// comparing it with each node's Id attribute, which must match
							// exactly, including case.
							if (encryptedKeyReference.StartsWith("#"))
								encryptedKeyReference = encryptedKeyReference.Substring(1);

							// Find the encrypted key with the matching ID.
							for (int i = 0; i < encryptedKeysNodeList.Count; i++)
							{
								XmlAttribute attribute = encryptedKeysNodeList[i].Attributes["Id"];

								if (attribute != null)
								{
									if (attribute.Value == encryptedKeyReference)
									{
										encryptedKeyIndex = i;
										break;
									}
								}
							}

							if (encryptedKeyIndex == -1)
								throw new SAMLEncryptionException(String.Format("An encrypted key with an ID of {0} couldn't be found.", encryptedKeyReference));
						}
						else
						{
							// A retrieval method without a URI falls back to the first key in the
							// list.
							encryptedKeyIndex = 0;
						}

						// Return the first or located key.
						encryptedKey = new EncryptedKey();
						encryptedKey.LoadXml((XmlElement)encryptedKeysNodeList[encryptedKeyIndex]);

						break;
					}
					else
					{
						Diagnostics.Verbose(String.Format("The key info clause {0} isn't supported and is being ignored.", keyInfoClause.GetType().Name));
					}
				}

				// Reached when KeyInfo held only unsupported clauses.
				if (encryptedKey == null)
					throw new SAMLEncryptionException("An encrypted key couldn't be found.");
			}

			return encryptedKey;
		}
		#endregion

		#region Public Helpers

		/// <summary>
		/// Matches by local name and namespace, so any prefix works and no namespace manager is
		/// needed. Only descendants are searched, never the element itself.
		/// </summary>
		public static XmlElement GetKeyInfoElement(XmlElement xmlElement)
		{
			return (XmlElement)xmlElement.SelectSingleNode(keyInfoXPath);
		}

		/// <summary>
		/// Uses the same descendant search in the XML-DSig namespace as GetKeyInfoElement.
		/// </summary>
		public static XmlElement GetCertificateElement(XmlElement xmlElement)
		{
			return (XmlElement)xmlElement.SelectSingleNode(x509CertificateXPath);
		}
		#endregion

		#region Public Types

		/// <summary>
		/// XML element names.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed.")]
		public static class ElementNames
		{
			/// <summary>
			/// Local names of XML Encryption and XML-DSig elements, also used to build the XPath
			/// expressions below.
			/// </summary>
			public const string EncryptedData = "EncryptedData";
			public const string EncryptedKey = "EncryptedKey";
			public const string KeyInfo = "KeyInfo";
			public const string X509Certificate = "X509Certificate";
		}

		/// <summary>
		/// XML namespace prefixes.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed.")]
		public static class Prefixes
		{
			public const string XENC = "xenc";
		}

		/// <summary>
		/// XML namespace URIs.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed.")]
		public static class NamespaceURIs
		{
			/// <summary>
			/// The XML Encryption namespace, paired with the xenc prefix above.
			/// </summary>
			public const string XmlEnc = "http://www.w3.org/2001/04/xmlenc#";
		}
		#endregion

		#region Private Properties

		/// <summary>
		/// The XPath expression for the key info element.
		/// </summary>
		private const string keyInfoXPath = ".//*[local-name(.) = '" + ElementNames.KeyInfo + "' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']";

		/// <summary>
		/// The XPath expression for the X.509 certificate element.
		/// </summary>
		private const string x509CertificateXPath = ".//*[local-name(.) = '" + ElementNames.X509Certificate + "' and namespace-uri(.) = '" + SignedXml.XmlDsigNamespaceUrl + "']";
		#endregion
	}
}
