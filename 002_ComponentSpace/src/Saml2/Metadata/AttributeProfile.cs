using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The attribute profile class represents an attribute profile.
	/// </summary>
	public class AttributeProfile
	{
		/// <summary>
		/// The XML element is validated to ensure it is an attribute profile.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AttributeProfile", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The URI of an attribute profile implemented by the attribute authority.
		/// </summary>
		public string Profile { get; set; }

		/// <summary>
		/// Construct an instance of an attribute profile.
		/// </summary>
		public AttributeProfile()
		{
		}

		/// <summary>
		/// Construct an instance of an attribute profile from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AttributeProfile(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an attribute profile.");

			Profile = xmlElement.GetValue();
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AttributeProfile", Saml2Constants.METADATA_NS);
			xmlElement.SetValue(Profile);

			return xmlElement;
		}
	}
}
