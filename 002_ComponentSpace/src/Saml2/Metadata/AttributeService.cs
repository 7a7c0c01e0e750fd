using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The attribute service class describes a SAML attribute service endpoint.
	/// </summary>
	public class AttributeService : EndpointType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an attribute service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AttributeService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of the attribute service.
		/// </summary>
		public AttributeService()
		{
		}

		/// <summary>
		/// Construct an instance of an attribute service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AttributeService(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an attribute service.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AttributeService", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
