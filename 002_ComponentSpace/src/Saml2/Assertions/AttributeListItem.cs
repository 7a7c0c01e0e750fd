using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML 2.0 Attribute list item.
	/// </summary>
	public class AttributeListItem
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public AttributeListItem()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AttributeListItem(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an attribute list item.");
			}

			if (SamlAttribute.IsValid(xmlElement))
			{
				SamlAttribute = new SamlAttribute(xmlElement);
			}
			else if (EncryptedAttribute.IsValid(xmlElement))
			{
				EncryptedAttribute = new EncryptedAttribute(xmlElement);
			}
		}

		/// <summary>
		/// Check if the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			if (SamlAttribute.IsValid(xmlElement))
			{
				return true;
			}

			if (EncryptedAttribute.IsValid(xmlElement))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// SAML attribute.
		/// </summary>
		public SamlAttribute? SamlAttribute { get; set; }

		/// <summary>
		/// Encrypted attribute.
		/// </summary>
		public EncryptedAttribute? EncryptedAttribute { get; set; }

		public XmlElement? ToXml(XmlDocument xmlDocument)
		{
			if (SamlAttribute != null)
			{
				return SamlAttribute.ToXml(xmlDocument);
			}
			else if (EncryptedAttribute != null)
			{
				return EncryptedAttribute.ToXml(xmlDocument);
			}

			return null;
		}
	}
}
