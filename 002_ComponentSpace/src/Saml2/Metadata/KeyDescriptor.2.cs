/*
 * Models a key descriptor: an optional use value, a KeyInfo element in the XML signature
 * namespace, and EncryptionMethod elements in the metadata namespace. KeyInfo and the encryption
 * methods are kept as raw XmlElements rather than parsed into objects, and are deep-copied into
 * the target document when written. AddEncryptionMethod builds each new element in its own scratch
 * document. Before writing, ToXml checks the name and namespace of every entry in the list again.
 * Unlike the entity types, this class generates no ID.
 */
using System;
using ComponentSpace.SAML2.Exceptions;
using System.Xml;
using System.Collections.Generic;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Encapsulates a key descriptor.
	/// </summary>
	public class KeyDescriptor
	{
		/// <summary>
		/// Key type constants.
		/// </summary>
		public static class KeyTypes
		{
			/// <summary>
			/// Encryption.
			/// </summary>
			public const string Encryption = "encryption";

			/// <summary>
			/// Signing.
			/// </summary>
			public const string Signing = "signing";
		}

		/// <summary>
		/// Holds the trimmed use attribute as read, whether or not it equals one of the KeyTypes
		/// constants. A null or empty value means ToXml writes no use attribute.
		/// </summary>
		string use;
		XmlElement keyInfo;
		IList<XmlElement> encryptionMethods = new List<XmlElement>();

		/// <summary>
		/// KeyInfo is matched in the XML signature namespace, while EncryptionMethod below is
		/// matched in the metadata namespace. An element with the right name in the wrong namespace
		/// does not match.
		/// </summary>
		static bool IsKeyInfo(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("KeyInfo") &&
				xmlElement.NamespaceURI.Equals(SAML.XMLSignatureNamespaceURI);
		}

		static bool IsEncryptionMethod(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("EncryptionMethod") &&
				xmlElement.NamespaceURI.Equals(SAML.MetadataNamespaceURI);
		}

		/// <summary>
		/// Determines if an XML element corresponds to a key descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element corresponds to a key descriptor.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("KeyDescriptor") &&
				xmlElement.NamespaceURI.Equals(SAML.MetadataNamespaceURI);
		}

		/// <summary>
		/// Gets the algorithm attribute from an XML encryption method element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The algorithm if defined; null otherwise.</returns>
		public static string GetEncryptionMethodAlgorithm(XmlElement xmlElement)
		{
			// Returns null only when the attribute is absent. A present but empty attribute
			// returns an empty string, and unlike the constructor's attributes the value is not
			// trimmed.
			if (!xmlElement.HasAttribute("Algorithm"))
				return null;

			return xmlElement.GetAttribute("Algorithm");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public KeyDescriptor()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public KeyDescriptor(XmlElement xmlElement)
		{
			// Throws before reading anything if the element is not a KeyDescriptor in the metadata
			// namespace.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a key descriptor.");

			if (xmlElement.HasAttribute("use"))
				use = xmlElement.GetAttribute("use").Trim();

			// Read the other child XML elements.
			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					// A second KeyInfo replaces the first, while encryption methods accumulate in
					// document order. The stored elements still belong to the source document
					// until ToXml imports them.
					if (IsKeyInfo(childElement))
						keyInfo = childElement;
					else if (IsEncryptionMethod(childElement))
						encryptionMethods.Add(childElement);
				}
			}
		}

		/// <summary>
		/// Gets and sets the use.
		/// </summary>
		public string Use
		{
			get {return use;}
			set {use = value;}
		}

		/// <summary>
		/// Gets and sets the key info.
		/// </summary>
		public XmlElement KeyInfo
		{
			get {return keyInfo;}
			set {keyInfo = value;}
		}
		/// <summary>
		/// Gets and sets the encryption methods.
		/// </summary>
		public IList<XmlElement> EncryptionMethods
		{
			get {return encryptionMethods;}
			set {encryptionMethods = value;}
		}

		/// <summary>
		/// Add an encryption method.
		/// </summary>
		/// <param name="encryptionMethodAlgorithm">The encryption method algorithm.</param>
		public void AddEncryptionMethod(string encryptionMethodAlgorithm)
		{
			// The scratch document exists only to own the new element. ToXml later imports it into
			// the target document, so this owner never appears in the output.
			XmlDocument xmlDocument = Xml.CreateDocument();
			XmlElement xmlElement = xmlDocument.CreateElement(
				SAML.MetadataNamespacePrefix, "EncryptionMethod", SAML.MetadataNamespaceURI);

			xmlElement.SetAttribute("Algorithm", encryptionMethodAlgorithm);
			encryptionMethods.Add(xmlElement);
		}

		/// <summary>
		/// Represent as XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Represent as XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				SAML.MetadataNamespacePrefix, "KeyDescriptor", SAML.MetadataNamespaceURI);

			// Use. Optional.
			if (!string.IsNullOrEmpty(use))
				xmlElement.SetAttribute("use", use);

			// Key info. Optional.
			if (keyInfo != null)
				xmlElement.AppendChild(xmlDocument.ImportNode(keyInfo, true));

			// Encryption methods. Optional, zero or more.
			foreach (XmlElement encryptionMethod in encryptionMethods)
			{
				// The setter accepts any list of elements, so this check rejects foreign elements
				// at write time. It throws on the first bad entry, and any earlier entries are
				// left appended to the element that is never returned.
				if (!IsEncryptionMethod(encryptionMethod))
					throw new SAMLSerializationException("The XML is not an encryption method under the metadata namespace.");

				xmlElement.AppendChild(xmlDocument.ImportNode(encryptionMethod, true));
			}

			return xmlElement;
		}
	}
}
