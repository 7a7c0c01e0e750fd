using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata Key Descriptor element.
	/// </summary>
	public class KeyDescriptor
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("KeyDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets (optional) the use.
		/// </summary>
		public string Use { get; set; }

		/// <summary>
		/// Gets or sets (optional) the key information.
		/// </summary>
		public XmlElement KeyInfo { get; set; }

		/// <summary>
		/// Gets or sets (optional) the encryption methods.
		/// </summary>
		public IList<EncryptionMethod> EncryptionMethods { get; set; } = new List<EncryptionMethod>();

		#endregion

		public KeyDescriptor()
		{
		}

		public KeyDescriptor(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a key descriptor.");
			}

			Use = xmlElement.GetStringAttribute("use");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (childXmlElement.IsElement("KeyInfo", "http://www.w3.org/2000/09/xmldsig#"))
				{
					KeyInfo = childXmlElement;
				}
				else if (EncryptionMethod.IsValid(childXmlElement))
				{
					EncryptionMethods.Add(new EncryptionMethod(childXmlElement));
				}
			}
		}

		/// <summary>
		/// Returns the <see cref="KeyDescriptor"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="KeyDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = XmlExtensions.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);

			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the <see cref="KeyDescriptor"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="KeyDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "KeyDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

			xmlElement.SetStringAttribute("use", Use);

			if (KeyInfo != null)
			{
				xmlElement.AddChild(xmlDocument.ImportNode(KeyInfo, true));
			}

			foreach (EncryptionMethod encryptionMethod in EncryptionMethods)
			{
				xmlElement.AddChild(encryptionMethod.ToXml(xmlDocument));
			}

			return xmlElement;
		}

		#region Public Constants

		public static class KeyTypes
		{
			public const string Encryption = "encryption";
			public const string Signing = "signing";
		}

		#endregion
	}
}
