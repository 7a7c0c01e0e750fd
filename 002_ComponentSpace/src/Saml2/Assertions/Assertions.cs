/*
 * Wraps a SAML name identifier in XML encryption and back, models the proxy-count-and-audience
 * condition, and moves whole assertions through streams as text. NewEncryptedID turns a NameID
 * into an element in a fresh document and stores the result of XmlEncryption.Encrypt as
 * EncryptedData. Its Decrypt overloads use the stored EncryptedData and EncryptedKeys and rebuild
 * a NameID from the decrypted element. Constructors and overloads that omit a key encryption
 * method supply the XML Encryption RSA-OAEP (MGF1) identifier when encrypting and null when
 * decrypting. In every type, SAMLException passes through unchanged and any other failure is
 * wrapped in a SAML-specific exception that keeps the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.XmlSecurity.Encryption;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Models the SAML NewEncryptedID.
	/// </summary>
	public class NewEncryptedID : EncryptedElementType
	{
		/// <summary>
		/// Determines whether the specified XmlElement is a valid instance of a NewEncryptedID.
		/// </summary>
		/// <param name="xmlElement">The XmlElement instance.</param>
		/// <returns>True if the XmlElement is a valid instance, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// The match is exact and case-sensitive on the local name and namespace URI, and the
			// prefix is ignored, so both "saml:NewEncryptedID" and an unprefixed element in the
			// assertion namespace qualify.
			return xmlElement.LocalName.Equals("NewEncryptedID") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class.
		/// </summary>
		public NewEncryptedID()
		{
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class from its data.
		/// </summary>
		/// <param name="encryptedData">The encrypted data.</param>
		/// <param name="encryptedKeys">The encrypted keys.</param>
		public NewEncryptedID(XmlElement encryptedData, XmlNodeList encryptedKeys) :
			base(encryptedData, encryptedKeys)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class from its XML representation.
		/// </summary>
		/// <param name="xmlElement">The XML representation.</param>
		public NewEncryptedID(XmlElement xmlElement) :
			base(xmlElement)
		{
			// The base constructor has already read the element before this check runs, so a wrong
			// element is still handed to the base before the exception is raised.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a NewEncryptedID.");
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class using the encryption method for the encrypted data keys.
		/// </summary>
		/// <param name="nameID">The name ID.</param>
		/// <param name="keyEncryptingKey">
		/// The public key for encrypting the data encryption key. The key must match the algorithm
		/// version identified by the key encryption method.
		/// </param>
		/// <param name="dataEncryptionMethod">The encryption method to be used for the data encryption.</param>
		/// <param name="keyInfo">
		/// Key information describing how to lookup or derive the public key used to encrypt the data encryption
		/// key.
		/// </param>
		public NewEncryptedID(NameID nameID, AsymmetricAlgorithm keyEncryptingKey,
			EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo) :
			this(nameID, keyEncryptingKey, new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p"), dataEncryptionMethod, keyInfo)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class using the encryption methods for the encrypted data keys and encrypted data.
		/// </summary>
		/// <param name="nameID">The name ID.</param>
		/// <param name="keyEncryptingKey">
		/// The public key for encrypting the data encryption key. The key must match the algorithm
		/// version identified by the key encryption method.
		/// </param>
		/// <param name="keyEncryptionMethod">The encryption method to be used for the encrypted data keys.</param>
		/// <param name="dataEncryptionMethod">The encryption method to be used for the data encryption.</param>
		/// <param name="keyInfo">
		/// Key information describing how to lookup or derive the public key used to encrypt the data encryption
		/// key.
		/// </param>
		public NewEncryptedID(NameID nameID, AsymmetricAlgorithm keyEncryptingKey,
			EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod, KeyInfo keyInfo)
		{
			// The key encryption method arrives here as an argument, so the shorter overload's
			// RSA-OAEP default ends up here too.
			try
			{
				// The NameID is serialized into its own new document; the encrypted output does
				// not belong to any caller's document.
				XmlDocument xmlDocument = Utility.Xml.CreateDocument();
				XmlElement nameIDXml = nameID.ToXml(xmlDocument);

				EncryptedData = XmlEncryption.Encrypt(nameIDXml, keyEncryptingKey, keyEncryptionMethod, dataEncryptionMethod, keyInfo);
			}
			catch (SAMLException)
			{
				// Already-specific SAML errors are rethrown as they are, so they are not wrapped a
				// second time by the handler below.
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to encrypt ID.", exception);
			}
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class using the encryption method for the encrypted data keys.
		/// </summary>
		/// <param name="nameID">The name ID.</param>
		/// <param name="x509Certificate">
		/// The certificate containing the public key for encrypting the data encryption key. The key must match the algorithm
		/// version identified by the key encryption method.
		/// </param>
		/// <param name="dataEncryptionMethod">The encryption method to be used for the data encryption.</param>
		public NewEncryptedID(NameID nameID, X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod) :
			this(nameID, x509Certificate, new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p"), dataEncryptionMethod)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NewEncryptedID class using the encryption methods for the encrypted data keys and encrypted data.
		/// </summary>
		/// <param name="nameID">The name ID.</param>
		/// <param name="x509Certificate">
		/// The certificate containing the public key for encrypting the data encryption key. The key must match the algorithm
		/// version identified by the key encryption method.
		/// </param>
		/// <param name="keyEncryptionMethod">The encryption method to be used for the encrypted data keys.</param>
		/// <param name="dataEncryptionMethod">The encryption method to be used for the data encryption.</param>
		public NewEncryptedID(NameID nameID, X509Certificate2 x509Certificate,
			EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			// Same path as the key-based constructor, except the certificate is handed to
			// XmlEncryption instead of an AsymmetricAlgorithm.
			try
			{
				XmlDocument xmlDocument = Utility.Xml.CreateDocument();
				XmlElement nameIDXml = nameID.ToXml(xmlDocument);

				EncryptedData = XmlEncryption.Encrypt(nameIDXml, x509Certificate, keyEncryptionMethod, dataEncryptionMethod);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to encrypt ID.", exception);
			}
		}

		/// <summary>
		/// Serializes the NewEncryptedID to XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document to use.</param>
		/// <returns>The NewEncryptedID serialized to XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			// The outer element always uses the "saml" prefix and the assertion namespace, so the
			// result passes IsValid when read back.
			var result = xmlDocument.CreateElement("saml", "NewEncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");

			// The new element is passed to the inherited ToXml overload, which receives it as the
			// container to write into.
			ToXml(result);

			return result;
		}

		/// <summary>
		/// Decrypts the name ID using the private key.
		/// </summary>
		/// <param name="keyDecryptingKey">The private key for decrypting the data encryption key.</param>
		/// <param name="dataEncryptionMethod">The encryption method used for the data encryption.</param>
		/// <returns>The decrypted name ID.</returns>
		public NameID Decrypt(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod dataEncryptionMethod)
		{
			// Forwards a null key encryption method to the three-argument overload, which hands it
			// on to XmlEncryption.Decrypt.
			return Decrypt(keyDecryptingKey, null, dataEncryptionMethod);
		}

		/// <summary>
		/// Decrypts the name ID using the private key and encryption methods.
		/// </summary>
		/// <param name="keyDecryptingKey">The private key for decrypting the data encryption key.</param>
		/// <param name="keyEncryptionMethod">The encryption method used for the encrypted data keys.</param>
		/// <param name="dataEncryptionMethod">The encryption method used for the data encryption.</param>
		/// <returns>The decrypted name ID.</returns>
		public NameID Decrypt(AsymmetricAlgorithm keyDecryptingKey, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Uses the EncryptedData and EncryptedKeys this instance already holds, so it must
				// have been built by an encrypting constructor or read from XML first; the
				// decrypted element goes straight to the NameID constructor.
				return new NameID(XmlEncryption.Decrypt(EncryptedData, EncryptedKeys, keyDecryptingKey, keyEncryptionMethod, dataEncryptionMethod));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// Other failures from decryption or from building the NameID become a
				// SAMLEncryptionException that keeps the original as its inner exception.
				throw new SAMLEncryptionException("Failed to decrypt identifier.", exception);
			}
		}

		/// <summary>
		/// Decrypts the name ID using the certificate's private key.
		/// </summary>
		/// <param name="x509Certificate">The certificate containing the private key for decrypting the data encryption key.</param>
		/// <param name="dataEncryptionMethod">The encryption method used for the data encryption.</param>
		/// <returns>The decrypted name ID.</returns>
		public NameID Decrypt(X509Certificate2 x509Certificate, EncryptionMethod dataEncryptionMethod)
		{
			// Same null forwarding as the key-based overload, with the certificate as the key
			// source.
			return Decrypt(x509Certificate, null, dataEncryptionMethod);
		}

		/// <summary>
		/// Decrypts the name ID using the certificate's private key and encryption methods.
		/// </summary>
		/// <param name="x509Certificate">The certificate containing the private key for decrypting the data encryption key.</param>
		/// <param name="keyEncryptionMethod">The encryption method used for the encrypted data keys.</param>
		/// <param name="dataEncryptionMethod">The encryption method used for the data encryption.</param>
		/// <returns>The decrypted name ID.</returns>
		public NameID Decrypt(X509Certificate2 x509Certificate, EncryptionMethod keyEncryptionMethod, EncryptionMethod dataEncryptionMethod)
		{
			try
			{
				// Mirrors the key-based Decrypt, but XmlEncryption takes the private key from the
				// certificate.
				return new NameID(XmlEncryption.Decrypt(EncryptedData, EncryptedKeys, x509Certificate, keyEncryptionMethod, dataEncryptionMethod));
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLEncryptionException("Failed to decrypt identifier.", exception);
			}
		}
	}

	/// <summary>
	/// Models the SAML ProxyRestriction.
	/// </summary>
	public class ProxyRestriction : ICondition
	{
		/// <summary>
		/// Determines whether the specified XmlElement is a valid instance of a ProxyRestriction.
		/// </summary>
		/// <param name="xmlElement">The XmlElement instance.</param>
		/// <returns>True if the XmlElement is a valid instance, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Same exact local-name and namespace test as NewEncryptedID.IsValid; the prefix is
			// not checked.
			return xmlElement.LocalName.Equals("ProxyRestriction") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}

		/// <summary>
		/// int.MinValue means "no Count attribute". ToXml leaves the attribute out for this value,
		/// so a Count of -2147483648 read from XML is not written back.
		/// </summary>
		private int count = int.MinValue;
		/// <summary>
		/// Starts as an empty list, so an element with no Audience children gives an empty list
		/// rather than null.
		/// </summary>
		private IList<Audience> audiences = new List<Audience>();

		/// <summary>
		/// Initializes a new instance of the ProxyRestriction class.
		/// </summary>
		public ProxyRestriction()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ProxyRestriction class from its XML representation.
		/// </summary>
		/// <param name="xmlElement">The XML representation.</param>
		public ProxyRestriction(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a ProxyRestriction.");

			if (xmlElement.HasAttribute("Count"))
			{
				// Trim lets " 3 " parse as 3. An empty string or "abc" fails to parse and
				// "3000000000" overflows Int32; both become a SAMLSerializationException with the
				// original as inner.
				try
				{
					if (xmlElement.HasAttribute("Count"))
						count = Convert.ToInt32(xmlElement.GetAttribute("Count").Trim());
				}
				catch (SAMLException)
				{
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLSerializationException("Failed to convert count to an integer.", exception);
				}
			}

			// Only element children that pass Audience.IsValid are kept, in document order; text,
			// comments and other elements are skipped without error.
			foreach(XmlNode childNode in xmlElement.ChildNodes)
			{
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					if (Audience.IsValid(childElement))
					{
						audiences.Add(new Audience(childElement));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the count.
		/// </summary>
		public int Count
		{
			get { return count; }
			// No range check is made; assigning int.MinValue has the same effect as removing the
			// Count.
			set { count = value; }
		}

		/// <summary>
		/// Gets or sets the audiences.
		/// </summary>
		public IList<Audience> Audiences
		{
			get { return audiences;}
			// The given list itself is stored, not a copy, so later changes the caller makes to it
			// show up in ToXml.
			set { audiences = value;}
		}

		/// <summary>
		/// Serializes the ProxyRestriction to XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document to use.</param>
		/// <returns>The ProxyRestriction serialized to XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			// Uses the same prefix and namespace that the XML constructor checks, so the output
			// reads back in.
			XmlElement result = xmlDocument.CreateElement("saml", "ProxyRestriction", "urn:oasis:names:tc:SAML:2.0:assertion");

			// Compares against the sentinel from the field declaration; any other value, including
			// 0 or a negative number, is written.
			if (count != int.MinValue)
				result.SetAttribute("Count", count.ToString());

			// Audiences are written as child elements in list order, matching the order the XML
			// constructor reads them in.
			foreach (Audience audience in audiences)
			{
				result.AppendChild(audience.ToXml(xmlDocument));
			}

			return result;
		}
	}

	/// <summary>
	/// Provides simple static methods to serialize SAML assertions.
	/// </summary>
	public static class SAMLAssertionSerializer
	{
		/// <summary>
		/// Serializes a SAML assertion to a stream.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <param name="stream">The stream to which to write the SAML assertion.</param>
		public static void Serialize(SAMLAssertion samlAssertion, Stream stream)
		{
			try
			{
				// Disposing the StreamWriter also closes the caller's stream, so the stream cannot
				// be used after Serialize returns.
				using (StreamWriter w = new StreamWriter(stream))
				{
					// The object overload of Write writes the assertion's ToString() text, and
					// writes nothing if the assertion is null.
					w.Write(samlAssertion);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// Write and disposal failures, including I/O errors, surface as
				// SAMLSerializationException.
				throw new SAMLSerializationException("The SAML assertion couldn't be serialized.", exception);
			}
		}

		/// <summary>
		/// Deserializes a SAML assertion from a stream.
		/// </summary>
		/// <param name="stream">The stream from which to read the SAML assertion.</param>
		/// <returns>The SAML assertion.</returns>
		public static SAMLAssertion Deserialize(Stream stream)
		{
			try
			{
				// Disposing the reader closes the caller's stream. ReadToEnd reads from the
				// stream's current position, so the stream must be positioned at the start of the
				// assertion.
				using (StreamReader r = new StreamReader(stream))
				{
					// The whole remaining text is passed as one string to the SAMLAssertion
					// constructor, which does the parsing.
					return new SAMLAssertion(r.ReadToEnd());
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// Read or parse failures that are not already SAML exceptions are wrapped with the
				// original kept as the inner exception.
				throw new SAMLSerializationException("The SAML assertion couldn't be deserialized.", exception);
			}
		}
	}
}
