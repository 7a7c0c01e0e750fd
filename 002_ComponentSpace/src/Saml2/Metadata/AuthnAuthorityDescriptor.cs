using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The authentication authority descriptor class describes a SAML authority that acts as an authentication authority.
	/// </summary>
	public class AuthnAuthorityDescriptor : RoleDescriptorType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an authentication authority descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AuthnAuthorityDescriptor", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The authentication authority's authentication query services.
		/// </summary>
		public IList<AuthnQueryService> AuthnQueryServices { get; set; } = new List<AuthnQueryService>();

		/// <summary>
		/// The authentication authority's assertion ID request services.
		/// </summary>
		public IList<AssertionIDRequestService> AssertionIDRequestServices { get; set; } = new List<AssertionIDRequestService>();

		/// <summary>
		/// The authentication authority's name ID formats.
		/// </summary>
		public IList<NameIDFormat> NameIDFormats { get; set; } = new List<NameIDFormat>();

		/// <summary>
		/// Construct an instance of an authentication authority descriptor.
		/// </summary>
		public AuthnAuthorityDescriptor()
		{
		}

		/// <summary>
		/// Construct an instance of an authentication authority descriptor from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AuthnAuthorityDescriptor(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an authentication authority descriptor.");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (AuthnQueryService.IsValid(childXmlElement))
					AuthnQueryServices.Add(new AuthnQueryService(childXmlElement));
				else if (AssertionIDRequestService.IsValid(childXmlElement))
					AssertionIDRequestServices.Add(new AssertionIDRequestService(childXmlElement));
				else if (NameIDFormat.IsValid(childXmlElement))
					NameIDFormats.Add(new NameIDFormat(childXmlElement));
			}
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AuthnAuthorityDescriptor", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			foreach (var authnQueryService in AuthnQueryServices)
			{
				xmlElement.AddChild(authnQueryService.ToXml(xmlDocument));
			}

			foreach (var assertionIDRequestService in AssertionIDRequestServices)
			{
				xmlElement.AddChild(assertionIDRequestService.ToXml(xmlDocument));
			}

			foreach (var nameIDFormat in NameIDFormats)
			{
				xmlElement.AddChild(nameIDFormat.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
