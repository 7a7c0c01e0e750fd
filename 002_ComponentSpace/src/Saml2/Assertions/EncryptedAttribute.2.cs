/*
 * Encrypts and decrypts a single SAML attribute held in an EncryptedAttribute element. The
 * encrypting constructors serialize the SAMLAttribute into a newly created document and pass that
 * element, with the recipient's key or certificate, to XmlEncryption.Encrypt. The result is stored
 * in the inherited EncryptedData. Parsing relies on the base constructor to find the EncryptedData
 * and EncryptedKey children, and Decrypt passes both to XmlEncryption.Decrypt before building a
 * SAMLAttribute from the output. Every overload needs an explicit data encryption method. Only the
 * encrypting constructors default the key transport method to RSA-OAEP; Decrypt passes null
 * instead.
 */
using System;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2.XmlSecurity.Encryption;
using ComponentSpace.SAML2.Utility;
using SAML2XmlSecurity = ComponentSpace.SAML2.XmlSecurity;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
    /// The class represents a SAML encrypted attribute.
	/// </summary>
	public class EncryptedAttribute : EncryptedElementType
	{
		/// <summary>
		/// Is the XML element a valid SAML EncryptedAttribute element?
		/// </summary>
		/// <param name="xmlElement">The XML element under consideration.</param>
		/// <returns>
		/// True if the XML element is a valid SAML EncryptedAttribute element, false otherwise.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Applies the same rule as for assertions: local name and namespace only, with the
			// prefix ignored. An EncryptedAssertion element therefore fails here even though it
			// shares the assertion namespace.
			return xmlElement.LocalName.Equals(Schema.SAMLSchemaConstants.EncryptedAttributeElementName) &&
					 xmlElement.NamespaceURI.Equals(Schema.SAMLSchemaConstants.AssertionNamespace);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EncryptedAttribute()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="encryptedData">The EncryptedData element.</param>
		/// <param name="encryptedKeys">The EncryptedKey elements.</param>
		public EncryptedAttribute(XmlElement encryptedData, XmlNodeList encryptedKeys) : base(encryptedData, encryptedKeys)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element to construct the object from.</param>
		public EncryptedAttribute(XmlElement xmlElement) : base(xmlElement)
		{
			// The base constructor has already extracted the children before this name check
			// rejects an element that is not an EncryptedAttribute.
			if (!IsValid(xmlElement))
			{
				// Serialization errors keep their own exception type, distinct from the encryption
				// failures below.
				throw new SAMLSerializationException("The XML is not an EncryptedAttribute.");
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAttribute">The SAML attribute to encrypt.</param>
		/// <param name="keyEncryptingKey">The key encrypting key.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		/// <param name="keyInfo">The KeyInfo element.</param>
		public EncryptedAttribute(SAMLAttribute samlAttribute, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo) : this(samlAttribute, keyEncryptingKey, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), dataEncryptionMethod, keyInfo)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAttribute">The SAML attribute to encrypt.</param>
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
		public EncryptedAttribute(SAMLAttribute samlAttribute, AsymmetricAlgorithm keyEncryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
		{
			try
			{
				// SAMLAttribute.ToXml needs an owner document, so one is created for this call
				// alone. This method does not append the returned element to it, and the document
				// is not kept after the constructor finishes.
				XmlDocument xmlDocument = Utility.Xml.CreateDocument();
				XmlElement samlAttributeXmlElement = samlAttribute.ToXml(xmlDocument);
				// EncryptedKeys stays null after this constructor, so ToXml writes the
				// EncryptedData element alone.
				EncryptedData = XmlEncryption.Encrypt(samlAttributeXmlElement, keyEncryptingKey, keyEncryptionMethod, dataEncryptionMethod, keyInfo);
			}
			catch (SAMLException)
			{
				// Placed ahead of the general catch so that SAMLExceptions are rethrown with their
				// stack trace intact rather than wrapped.
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception type is wrapped, with the original kept as InnerException.
				throw new SAMLEncryptionException("Failed to encrypt SAML attribute.", ex);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAttribute">The SAML attribute to encrypt.</param>
		/// <param name="x509Certificate">The X.509 certificate for encryption.</param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		public EncryptedAttribute(SAMLAttribute samlAttribute, X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod) : this(samlAttribute, x509Certificate, new EncryptionMethod(SAML2XmlSecurity.EncryptionMethod.RsaOaepMgf1p), dataEncryptionMethod)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlAttribute">The SAML attribute to encrypt.</param>
		/// <param name="x509Certificate">The X.509 certificate for encryption.</param>
		/// <param name="keyEncryptionMethod">
		/// The key encryption method.
		/// Valid methods are RsaV15 and RsaOaepMgf1p.
		/// </param>
		/// <param name="dataEncryptionMethod">
		/// The data encryption method.
		/// Valid methods are TripleDes, Aes128 and Aes256.
		/// </param>
		public EncryptedAttribute(SAMLAttribute samlAttribute, X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// The certificate overload builds its own owner document for the attribute in the
				// same way.
				XmlDocument xmlDocument = Utility.Xml.CreateDocument();
				XmlElement samlAttributeXmlElement = samlAttribute.ToXml(xmlDocument);
				// A call with a certificate and an Aes128 data method reaches here with
				// RsaOaepMgf1p as the key method. No KeyInfo is passed on this path.
				EncryptedData = XmlEncryption.Encrypt(samlAttributeXmlElement, x509Certificate, keyEncryptionMethod, dataEncryptionMethod);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to encrypt SAML attribute.", ex);
			}
		}

		/// <summary>
		/// Return an XML representation of the object.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>The XML representation of the object.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			// Created in the caller's document but not appended to it. There is no parameterless
			// ToXml here, unlike the assertion type, so callers must always supply the owner
			// document.
			XmlElement encryptedAttributeXmlElement = xmlDocument.CreateElement(Schema.SAMLSchemaConstants.AssertionPrefix,
				Schema.SAMLSchemaConstants.EncryptedAttributeElementName, Schema.SAMLSchemaConstants.AssertionNamespace);

			ToXml(encryptedAttributeXmlElement);

			return encryptedAttributeXmlElement;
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
		public SAMLAttribute Decrypt(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod dataEncryptionMethod)
		{
			// The key transport method is passed as null, not the RSA-OAEP default used when
			// encrypting.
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
		public SAMLAttribute Decrypt(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Decryption and parsing happen in one expression. An XML failure from the
				// SAMLAttribute constructor is therefore wrapped the same way as a decryption
				// failure, unless it is a SAMLException.
				return new SAMLAttribute(XmlEncryption.Decrypt(EncryptedData, EncryptedKeys, keyDecryptingKey, keyEncryptionMethod, dataEncryptionMethod));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt SAML attribute.", ex);
			}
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
		public SAMLAttribute Decrypt(X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod)
		{
			// This is the certificate counterpart that leaves the key transport method null.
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
		public SAMLAttribute Decrypt(X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Mirrors the key-based Decrypt, using the certificate as the decrypting material.
				return new SAMLAttribute(XmlEncryption.Decrypt(EncryptedData, EncryptedKeys, x509Certificate, keyEncryptionMethod, dataEncryptionMethod));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SAMLEncryptionException("Failed to decrypt SAML attribute.", ex);
			}
		}
	}
}
