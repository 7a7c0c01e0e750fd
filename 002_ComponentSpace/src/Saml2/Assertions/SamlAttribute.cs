using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML attribute.
	/// </summary>
	public class SamlAttribute : AttributeType
	{
		/// <summary>
		/// Is valid SAML attribute.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True; if a valid SAML attribute.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return (xmlElement.IsElement("Attribute", "urn:oasis:names:tc:SAML:2.0:assertion"));
		}

		/// <summary>
		/// Initializes a new <see cref="SamlAttribute"/> instance.
		/// </summary>
		public SamlAttribute()
		{
		}

		/// <summary>
		/// Initializes a new <see cref="SamlAttribute"/> instance.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		public SamlAttribute(string name, string value)
			: base(name, value)
		{
		}

		/// <summary>
		/// Initializes a new <see cref="SamlAttribute"/> instance.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="nameFormat">Name format.</param>
		/// <param name="friendlyName">Friendly name.</param>
		/// <param name="value">Value.</param>
		public SamlAttribute(string name, string nameFormat, string friendlyName, string value)
		: base(name, nameFormat, friendlyName, value)
		{
		}

		/// <summary>
		/// Initializes a new <see cref="SamlAttribute"/> instance from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public SamlAttribute(XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a SAML attribute.");
			}
		}

		/// <summary>
		/// Gets an XML element.
		/// </summary>
		/// <param name="xmlDocument">XML document.</param>
		/// <returns>XMLelement.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "Attribute", "urn:oasis:names:tc:SAML:2.0:assertion");

			ToXml(xmlElement);

			return (xmlElement);
		}
	}
}
