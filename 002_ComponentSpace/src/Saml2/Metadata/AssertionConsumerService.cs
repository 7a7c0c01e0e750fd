using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The assertion consumer service class describes an indexed SAML artifact consumer endpoint.
	/// </summary>
	public class AssertionConsumerService : IndexedEndpointType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an assertion consumer service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AssertionConsumerService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an assertion consumer service.
		/// </summary>
		public AssertionConsumerService()
		{
		}

		/// <summary>
		/// Construct an instance of an assertion consumer service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AssertionConsumerService(System.Xml.XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an asserton consumer service.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AssertionConsumerService", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
