using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata NameIDMappingService element.
	/// </summary>
	public class NameIDMappingService : EndpointType
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("NameIDMappingService", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		public NameIDMappingService()
		{
		}

		public NameIDMappingService(XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a name ID mapping service.");
			}
		}

		/// <summary>
		/// Returns the <see cref="NameIDMappingService"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="NameIDMappingService"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "NameIDMappingService", "urn:oasis:names:tc:SAML:2.0:metadata");

			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
