using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates a SAML attribute.
	/// </summary>
	public class SAMLAttribute : AttributeType
	{
		/// <summary>
		/// Is an XML element valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True, if the XML element is valid, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Attribute") &&
						 xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SAMLAttribute"/> class.
		/// </summary>
		public SAMLAttribute()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SAMLAttribute"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public SAMLAttribute(string name, string nameFormat, string friendlyName)
			: base (name, nameFormat, friendlyName)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SAMLAttribute"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="attributeValue">The attribute string value.</param>
		public SAMLAttribute(string name, string nameFormat, string friendlyName, string attributeValue)
			: base (name, nameFormat, friendlyName, attributeValue)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SAMLAttribute"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="attributeType">The attribute type.</param>
		/// <param name="attributeValue">The attribute string value.</param>
		public SAMLAttribute(string name, string nameFormat, string friendlyName, string attributeType, string attributeValue)
			: base (name, nameFormat, friendlyName, attributeType, attributeValue)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SAMLAttribute"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="attributeType">The attribute type.</param>
		/// <param name="attributeValue">The attribute value.</param>
		public SAMLAttribute(string name, string nameFormat, string friendlyName, string attributeType, object attributeValue)
			: base (name, nameFormat, friendlyName, attributeType, attributeValue)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SAMLAttribute"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SAMLAttribute(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an attribute.");
		}
		/// <summary>
		///Serialize to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The parent XML document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("saml", "Attribute", "urn:oasis:names:tc:SAML:2.0:assertion");

			ToXml(xmlElement);

			return(xmlElement);
		}
	}
}
