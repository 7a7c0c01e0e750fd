namespace ComponentSpace.Saml2.Assertions
{
	using System.Collections.Generic;
	using System.Xml;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// EncryptedElementType class.
	/// </summary>
	public class EncryptedElementType
	{
		/// <summary>
		/// Gets or sets the encrypted data.
		/// </summary>
		public XmlElement EncryptedData { get; set; }

		/// <summary>
		/// Gets or sets the encrypted keys.
		/// </summary>
		public IEnumerable<XmlElement> EncryptedKeys { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public EncryptedElementType()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public EncryptedElementType(XmlElement xmlElement)
		{
			EncryptedData = xmlElement.GetChildElement(SamlConst.ENCRYPTED_DATA_LOCAL_NAME,
														 SamlConst.XML_ENC_NAMESPACE_URI);
			EncryptedKeys = xmlElement.GetChildElements(SamlConst.ENCRYPTED_KEY_LOCAL_NAME,
														  SamlConst.XML_ENC_NAMESPACE_URI);
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public void ToXml(XmlElement xmlElement)
		{
			if (EncryptedData != null)
				xmlElement.AddChild(xmlElement.OwnerDocument.ImportNode(EncryptedData, true));

			if (EncryptedKeys != null)
			{
				foreach (var xmlNode in EncryptedKeys)
					xmlElement.AddChild(xmlElement.OwnerDocument.ImportNode(xmlNode, true));
			}
		}
	}
}
