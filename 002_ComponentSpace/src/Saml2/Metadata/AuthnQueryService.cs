using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The authentication query service class describes a SAML authentication query service endpoint.
	/// </summary>
	public class AuthnQueryService : EndpointType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an authentication query service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AuthnQueryService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an authentication query service.
		/// </summary>
		public AuthnQueryService()
		{
		}

		/// <summary>
		/// Construct an instance of an authentication query service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AuthnQueryService(System.Xml.XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an authn query service.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AuthnQueryService", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
