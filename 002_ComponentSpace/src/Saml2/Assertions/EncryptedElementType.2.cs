/*
 * Holds the EncryptedData element and any EncryptedKey elements that make up an encrypted SAML
 * element; the assertion and attribute types share it. Subclasses fill these values directly with
 * encryption output, or the constructor finds them among the direct children of an existing
 * element. ToXml copies them back under a new parent. The static helpers pass a whole encrypted
 * element to XmlEncryption to obtain its KeyInfo or certificate.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.SAML2.XmlSecurity.Encryption;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Class representing the EncryptedElementType defined in the XML Encryption specification.
	/// </summary>
	public class EncryptedElementType
	{
		/// <summary>
		/// Both XPaths test local-name() and namespace-uri() rather than a prefix, so they need no
		/// XmlNamespaceManager and match any prefix. The leading * limits them to direct element
		/// children, so EncryptedKey elements nested deeper, for example inside EncryptedData, are
		/// not collected.
		/// </summary>
		private const string encryptedDataXPath = "*[local-name(.) = 'EncryptedData' and namespace-uri(.) = '" + XmlSecurity.Constants.XmlEncryptionNamespace + "']";
		private const string encryptedKeyXPath =  "*[local-name(.) = 'EncryptedKey' and namespace-uri(.) = '" + XmlSecurity.Constants.XmlEncryptionNamespace + "']";

		/// <summary>
		/// Both fields are null after the parameterless constructor; ToXml skips whichever one is
		/// null.
		/// </summary>
		private XmlElement encryptedData;
		private XmlNodeList encryptedKeys;

		/// <summary>
		/// Get the KeyInfo for the decrypting key.
		/// </summary>
		/// <param name="xmlElement">The encrypted XML element.</param>
		/// <returns>The KeyInfo element.</returns>
		public static KeyInfo GetKeyInfo(XmlElement xmlElement)
		{
			return XmlEncryption.GetKeyInfo(xmlElement);
		}

		/// <summary>
		/// Get the X.509 certificate for the decrypting certificate.
		/// </summary>
		/// <param name="xmlElement">The encrypted XML element.</param>
		/// <returns>The X.509 certificate.</returns>
		public static X509Certificate2 GetCertificate(XmlElement xmlElement)
		{
			return XmlEncryption.GetCertificate(xmlElement);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EncryptedElementType()
		{}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="encryptedData">The EncryptedData element.</param>
		/// <param name="encryptedKeys">The EncryptedKey elements.</param>
		public EncryptedElementType(XmlElement encryptedData, XmlNodeList encryptedKeys)
		{
			this.encryptedData = encryptedData;
			this.encryptedKeys = encryptedKeys;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element to construct the object from.</param>
		public EncryptedElementType(XmlElement xmlElement)
		{
			// SelectSingleNode returns the first matching child, or null when there is none, so a
			// missing EncryptedData silently leaves the field null. SelectNodes returns an empty
			// list rather than null when no EncryptedKey child exists.
			encryptedData = (XmlElement) xmlElement.SelectSingleNode(encryptedDataXPath);
			encryptedKeys = xmlElement.SelectNodes(encryptedKeyXPath);
		}

		/// <summary>
		/// Get/set the EncryptedData element.
		/// </summary>
		public XmlElement EncryptedData
		{
			get {return encryptedData;}
			set {encryptedData = value;}
		}

		/// <summary>
		/// Get/set the EncryptedKey elements.
		/// </summary>
		public XmlNodeList EncryptedKeys
		{
			get {return encryptedKeys;}
			set {encryptedKeys = value;}
		}

		/// <summary>
		/// Return a XML representation of the object.
		/// </summary>
		/// <param name="xmlElement">The XML element to populate.</param>
		public void ToXml(XmlElement xmlElement)
		{
			if (encryptedData != null)
			{
				// ImportNode with deep set to true copies the whole subtree into the target
				// document, leaving the stored element unmoved, so ToXml can be called repeatedly.
				// EncryptedData always comes before the keys.
				xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(encryptedData, true));
			}

			if (encryptedKeys != null)
			{
				foreach (XmlElement encryptedKeyXmlElement in encryptedKeys)
				{
					xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(encryptedKeyXmlElement, true));
				}
			}
		}
	}
}
