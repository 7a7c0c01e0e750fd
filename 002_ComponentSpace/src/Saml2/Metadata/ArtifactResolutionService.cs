using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The artifact resolution service class describes an indexed artifact resolution service endpoint.
	/// </summary>
	public class ArtifactResolutionService : IndexedEndpointType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an artifact resolution service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("ArtifactResolutionService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an artifact resolution service.
		/// </summary>
		public ArtifactResolutionService()
		{
		}

		/// <summary>
		/// Construct an instance of an artifact resolution service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public ArtifactResolutionService(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an artifact resolution service.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "ArtifactResolutionService", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
