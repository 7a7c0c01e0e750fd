using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The assertion ID request service class describes a SAML assertion service endpoint.
	/// </summary>
	public class AssertionIDRequestService : EndpointType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an assertion ID request service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AssertionIDRequestService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an assertion ID request service.
		/// </summary>
		public AssertionIDRequestService()
		{
		}

		/// <summary>
		/// Construct an instance of an assertion ID request service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AssertionIDRequestService(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an assertion ID request service.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AssertionIDRequestService", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
