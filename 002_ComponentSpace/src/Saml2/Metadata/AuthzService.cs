using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The authz (authorization decision query) service class describes a SAML authorization decision query service endpoint.
	/// </summary>
	public class AuthzService : EndpointType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an authz service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AuthzService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an authz service.
		/// </summary>
		public AuthzService()
		{
		}

		/// <summary>
		/// Construct an instance of an authz service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AuthzService(System.Xml.XmlElement xmlElement): base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an authz service.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AuthzService", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
