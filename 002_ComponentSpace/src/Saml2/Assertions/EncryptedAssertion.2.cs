/*
 * Wraps a SAML assertion in XML encryption and takes it back out. Each encrypting constructor
 * first gets the assertion as an XmlElement, either as given or through SAMLAssertion.ToXml. It
 * then hands that element, with a recipient key or certificate, to XmlEncryption.Encrypt and keeps
 * the result in the inherited EncryptedData. Shorter overloads only fill in RSA-OAEP key transport
 * and AES-256-CBC before chaining to the full ones. Parsing goes the other way through the base
 * constructor, and DecryptToXml and Decrypt pass the inherited EncryptedData and EncryptedKeys to
 * XmlEncryption.Decrypt. Every path lets SAMLException through unchanged and wraps anything else
 * in SAMLEncryptionException.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2.XmlSecurity.Encryption;
using ComponentSpace.SAML2.Utility;
using SAML2XmlSecurity = ComponentSpace.SAML2.XmlSecurity;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
    /// The class represents a SAML encrypted assertion.
	/// </summary>
	public class EncryptedAssertion : EncryptedElementType
	{
		/// <summary>
		/// Is the XML element a valid SAML EncryptedAssertion element?
		/// </summary>
		/// <param name="xmlElement">The XML element under consideration.</param>
		/// <returns>True if the XML element is a valid SAML EncryptedAssertion element, false otherwise.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Matches on local name and namespace URI only, using ordinal string comparison, so
			// the prefix does not matter. For example, saml:EncryptedAssertion and
			// saml2:EncryptedAssertion in the assertion namespace both pass, while an
			// EncryptedAssertion element in any other namespace fails. A null element throws
			// NullReferenceException rather than returning false.
			return xmlElement.LocalName.Equals(Schema.SAMLSchemaConstants.EncryptedAssertionElementName) &&
					 xmlElement.NamespaceURI.Equals(Schema.SAMLSchemaConstants.AssertionNamespace);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EncryptedAssertion()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="encryptedData">The EncryptedData element.</param>
		/// <param name="encryptedKeys">The EncryptedKey elements.</param>
		public EncryptedAssertion(XmlElement encryptedData, XmlNodeList encryptedKeys) : base(encryptedData, encryptedKeys)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element to construct the object from.</param>
		public EncryptedAssertion(XmlElement xmlElement) : base(xmlElement)
		{
			// The base constructor has already run by the time this body executes. The
			// EncryptedData and EncryptedKey children are therefore searched for before the
			// element name is checked, and a wrong element is rejected only after that search. The
			// check does not require that an EncryptedData child was actually found.
			if (!IsValid(xmlElement))
			{
				// Serialization errors are reported with their own exception type, separate from
				// the encryption failures below.
				throw new SAMLSerializationException("The XML is not an EncryptedAssertion.");
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAssertion(XmlElement samlAssertion, AsymmetricAlgorithm keyEncryptingKey, KeyInfo keyInfo) : this(samlAssertion, keyEncryptingKey, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.Aes256Cbc), keyInfo)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="dataEncryptionMethod">The data encryption method.</param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAssertion(XmlElement samlAssertion, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo) : this(samlAssertion, keyEncryptingKey, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), dataEncryptionMethod, keyInfo)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAssertion(XmlElement samlAssertion, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
		{
			// The caller's KeyInfo travels alongside the raw AsymmetricAlgorithm, whereas the
			// certificate overloads pass none. This constructor never sets EncryptedKeys, so it
			// stays null and ToXml emits only the EncryptedData child.
			try
			{
				// The element goes to the encryptor as given, with no conversion. For example, a
				// call with a key and KeyInfo only reaches here with RsaOaepMgf1p and Aes256Cbc,
				// and adding an Aes128 data method gives RsaOaepMgf1p with Aes128.
				EncryptedData = XmlEncryption.Encrypt(samlAssertion, keyEncryptingKey, keyEncryptionMethod, dataEncryptionMethod, keyInfo);
			}
			catch (SAMLException)
			{
				// The bare throw keeps the original stack trace. This clause must stay ahead of
				// the general catch, or SAMLExceptions raised inside the encryption layer would be
				// wrapped again.
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception type becomes a SAMLEncryptionException that keeps the
				// original as InnerException.
				throw new SAMLEncryptionException("Failed to encrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="x509Certificate">The X.509 certificate for encryption.</param>
		public EncryptedAssertion(XmlElement samlAssertion, X509Certificate2 x509Certificate) : this(samlAssertion, x509Certificate, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.Aes256Cbc))
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="x509Certificate">The X.509 certificate for encryption.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		public EncryptedAssertion(XmlElement samlAssertion, X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod) : this(samlAssertion, x509Certificate, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), dataEncryptionMethod)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="x509Certificate">The X.509 certificate for encryption.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		public EncryptedAssertion(XmlElement samlAssertion, X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// No KeyInfo argument exists on this path, so only the certificate identifies the
				// recipient. A call with just the assertion and certificate arrives here with
				// RsaOaepMgf1p and Aes256Cbc.
				EncryptedData = XmlEncryption.Encrypt(samlAssertion, x509Certificate, keyEncryptionMethod, dataEncryptionMethod);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to encrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAssertion(SAMLAssertion samlAssertion, AsymmetricAlgorithm keyEncryptingKey, KeyInfo keyInfo) : this(samlAssertion, keyEncryptingKey, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.Aes256Cbc), keyInfo)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="dataEncryptionMethod">The data encryption method.</param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAssertion(SAMLAssertion samlAssertion, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo) : this(samlAssertion, keyEncryptingKey, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), dataEncryptionMethod, keyInfo)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAssertion(SAMLAssertion samlAssertion, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
		{
			try
			{
				// ToXml runs inside the try, so a failure to serialize the assertion is reported
				// as an encryption failure, unless it is already a SAMLException, which is
				// rethrown unchanged.
				XmlElement samlAssertionXmlElement = samlAssertion.ToXml();
				EncryptedData = XmlEncryption.Encrypt(samlAssertionXmlElement, keyEncryptingKey, keyEncryptionMethod, dataEncryptionMethod, keyInfo);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to encrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="x509Certificate">The X509 certificate for encryption.</param>
		public EncryptedAssertion(SAMLAssertion samlAssertion, X509Certificate2 x509Certificate) : this(samlAssertion, x509Certificate, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.Aes256Cbc))
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="x509Certificate">The X509 certificate for encryption.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		public EncryptedAssertion(SAMLAssertion samlAssertion, X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod) : this(samlAssertion, x509Certificate, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), dataEncryptionMethod)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion to encrypt.</param>
		/// <param name="x509Certificate">The X509 certificate for encryption.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		public EncryptedAssertion(SAMLAssertion samlAssertion, X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// The steps run in the same order as the key-based overload, serializing first and
				// then encrypting; only the source of the recipient key differs.
				XmlElement samlAssertionXmlElement = samlAssertion.ToXml();
				EncryptedData = XmlEncryption.Encrypt(samlAssertionXmlElement, x509Certificate, keyEncryptionMethod, dataEncryptionMethod);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to encrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Return a XML representation of the object.
		/// </summary>
		/// <returns>The XML representation of the object.</returns>
		public XmlElement ToXml()
		{
			// The fresh document becomes the owner of the created element and of the imported
			// EncryptedData and EncryptedKey copies.
			XmlDocument xmlDocument = Utility.Xml.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);

			// Appending makes the element the document's root, so the returned element has a
			// parent and OwnerDocument.DocumentElement refers to it.
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Return a XML representation of the object.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>The XML representation of the object.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			// The element is created in the given document but not attached to it, so the caller
			// decides where to insert it. Its children come from the inherited ToXml(XmlElement),
			// which imports deep copies. This object's own EncryptedData therefore stays in its
			// original document.
			XmlElement encryptedAssertionXmlElement = xmlDocument.CreateElement(Schema.SAMLSchemaConstants.AssertionPrefix,
				Schema.SAMLSchemaConstants.EncryptedAssertionElementName, Schema.SAMLSchemaConstants.AssertionNamespace);

			ToXml(encryptedAssertionXmlElement);

			return encryptedAssertionXmlElement;
		}

		/// <summary>
		/// Decrypt to an XML element.
		/// </summary>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement DecryptToXml(AsymmetricAlgorithm keyDecryptingKey)
		{
			// Both methods are passed as null here, not the RSA-OAEP and AES-256-CBC defaults that
			// the encrypting constructors fill in. The nulls go straight through to
			// XmlEncryption.Decrypt.
			return DecryptToXml(keyDecryptingKey, null, null);
		}

		/// <summary>
		/// Decrypt to an XML element.
		/// </summary>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement DecryptToXml(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod dataEncryptionMethod)
		{
			// Only the key transport method is left null; the data method comes from the caller.
			return DecryptToXml(keyDecryptingKey, null, dataEncryptionMethod);
		}

		/// <summary>
		/// Decrypt to an XML element.
		/// </summary>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement DecryptToXml(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Decryption uses the inherited EncryptedData and EncryptedKeys exactly as the
				// constructor left them. After an encrypting constructor, EncryptedKeys is null.
				// After parsing, it is the list of EncryptedKey children found, which may be
				// empty. A null EncryptedData is not checked here.
				XmlElement samlAssertionXmlElement = XmlEncryption.Decrypt(EncryptedData, EncryptedKeys, keyDecryptingKey, keyEncryptionMethod, dataEncryptionMethod);

				return samlAssertionXmlElement;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Decrypt to an XML element.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate for decryption.</param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement DecryptToXml(X509Certificate2 x509Certificate)
		{
			// This is the certificate counterpart of the key-based call that passes both methods
			// as null.
			return DecryptToXml(x509Certificate, null, null);
		}

		/// <summary>
		/// Decrypt to an XML element.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate for decryption.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement DecryptToXml(X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod)
		{
			return DecryptToXml(x509Certificate, null, dataEncryptionMethod);
		}

		/// <summary>
		/// Decrypt to an XML element.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate for decryption.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted XML element.</returns>
		public XmlElement DecryptToXml(X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Mirrors the key-based path, with the certificate supplying the decrypting
				// material in place of a raw AsymmetricAlgorithm.
				XmlElement samlAssertionXmlElement = XmlEncryption.Decrypt(EncryptedData, EncryptedKeys, x509Certificate, keyEncryptionMethod, dataEncryptionMethod);

				return samlAssertionXmlElement;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Decrypt the object.
		/// </summary>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <returns>The decrypted object.</returns>
		public SAMLAssertion Decrypt(AsymmetricAlgorithm keyDecryptingKey)
		{
			// Both methods are null here and resolve through the three-argument key-based Decrypt.
			return Decrypt(keyDecryptingKey, null, null);
		}

		/// <summary>
		/// Decrypt the object.
		/// </summary>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted object.</returns>
		public SAMLAssertion Decrypt(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod dataEncryptionMethod)
		{
			return Decrypt(keyDecryptingKey, null, dataEncryptionMethod);
		}

		/// <summary>
		/// Decrypt the object.
		/// </summary>
		/// <param name="keyDecryptingKey">The key decrypting key.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted object.</returns>
		public SAMLAssertion Decrypt(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// The SAMLAssertion constructor parses the decrypted element inside this try.
				// Content that decrypts but does not parse as an assertion is therefore also
				// reported as a decryption failure, unless the parser throws a SAMLException
				// itself.
				return new SAMLAssertion(DecryptToXml(keyDecryptingKey, keyEncryptionMethod, dataEncryptionMethod));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt SAML assertion.", ex);
			}
		}

		/// <summary>
		/// Decrypt the object.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate for decryption.</param>
		/// <returns>The decrypted object.</returns>
		public SAMLAssertion Decrypt(X509Certificate2 x509Certificate)
		{
			// Both methods are null here and resolve through the three-argument certificate
			// Decrypt.
			return Decrypt(x509Certificate, null, null);
		}

		/// <summary>
		/// Decrypt the object.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate for decryption.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted object.</returns>
		public SAMLAssertion Decrypt(X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod)
		{
			return Decrypt(x509Certificate, null, dataEncryptionMethod);
		}

		/// <summary>
		/// Decrypt the object.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate for decryption.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <returns>The decrypted object.</returns>
		public SAMLAssertion Decrypt(X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Follows the same two stages as the key-based Decrypt: decrypt to XML, then parse
				// into a SAMLAssertion.
				return new SAMLAssertion(DecryptToXml(x509Certificate, keyEncryptionMethod, dataEncryptionMethod));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt SAML assertion.", ex);
			}
		}
	}
}
