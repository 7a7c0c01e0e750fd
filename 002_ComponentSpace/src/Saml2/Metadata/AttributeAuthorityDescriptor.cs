using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The attribute authority descriptor class describes a SAML attribute authority.
	/// </summary>
	public class AttributeAuthorityDescriptor : RoleDescriptorType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an attribute authority descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AttributeAuthorityDescriptor", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The attribute authority's attribute services.
		/// </summary>
		public IList<AttributeService> AttributeServices { get; set; } = new List<AttributeService>();

		/// <summary>
		/// The attribute authority's assertion ID request services.
		/// </summary>
		public IList<AssertionIDRequestService> AssertionIDRequestServices { get; set; } = new List<AssertionIDRequestService>();

		/// <summary>
		/// The attribute authority's names ID formats.
		/// </summary>
		public IList<NameIDFormat> NameIDFormats { get; set; } = new List<NameIDFormat>();

		/// <summary>
		/// The attribute authority's attribute profiles.
		/// </summary>
		public IList<AttributeProfile> AttributeProfiles { get; set; } = new List<AttributeProfile>();

		/// <summary>
		/// The attribute authority's attributes.
		/// </summary>
		public IList<SamlAttribute> Attributes { get; set; } = new List<SamlAttribute>();

		/// <summary>
		/// Construct an instance of an attribute authority descriptor.
		/// </summary>
		public AttributeAuthorityDescriptor()
		{
		}

		/// <summary>
		/// Construct an instance of an attribute authority descriptor from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AttributeAuthorityDescriptor(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a attribute authority descriptor.");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (AttributeService.IsValid(childXmlElement))
					AttributeServices.Add(new AttributeService(childXmlElement));
				else if (AssertionIDRequestService.IsValid(childXmlElement))
					AssertionIDRequestServices.Add(new AssertionIDRequestService(childXmlElement));
				else if (NameIDFormat.IsValid(childXmlElement))
					NameIDFormats.Add(new NameIDFormat(childXmlElement));
				else if (AttributeProfile.IsValid(childXmlElement))
					AttributeProfiles.Add(new AttributeProfile(childXmlElement));
				else if (SamlAttribute.IsValid(childXmlElement))
					Attributes.Add(new SamlAttribute(childXmlElement));
			}
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AttributeAuthorityDescriptor", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			foreach (var attributeService in this.AttributeServices)
			{
				xmlElement.AddChild(attributeService.ToXml(xmlDocument));
			}

			foreach (var assertionIDRequestService in AssertionIDRequestServices)
			{
				xmlElement.AddChild(assertionIDRequestService.ToXml(xmlDocument));
			}

			foreach (var nameIDFormat in NameIDFormats)
			{
				xmlElement.AddChild(nameIDFormat.ToXml(xmlDocument));
			}

			foreach (var attributeProfile in AttributeProfiles)
			{
				xmlElement.AddChild(attributeProfile.ToXml(xmlDocument));
			}

			foreach (var attribute in Attributes)
			{
				xmlElement.AddChild(attribute.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
