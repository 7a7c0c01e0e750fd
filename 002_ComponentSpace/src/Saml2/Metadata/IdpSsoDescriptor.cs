using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The metadata IdP SSO descriptor element.
	/// </summary>
	public class IdpSsoDescriptor : SsoDescriptorType
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("IDPSSODescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets (optional) the WantAuthnRequestsSigned value.
		/// </summary>
		public bool? WantAuthnRequestsSigned { get; set; }

		/// <summary>
		/// Gets or sets (optional) the single sign-on services.
		/// </summary>
		public IList<SingleSignOnService> SingleSignOnServices { get; set; } = new List<SingleSignOnService>();

		/// <summary>
		/// Gets or sets (optional) the name ID mapping services.
		/// </summary>
		public IList<NameIDMappingService> NameIDMappingServices { get; set; } = new List<NameIDMappingService>();

		/// <summary>
		/// Gets or sets (optional) the assertion ID request services.
		/// </summary>
		public IList<AssertionIDRequestService> AssertionIDRequestServices { get; set; } = new List<AssertionIDRequestService>();

		/// <summary>
		/// Gets or sets (optional) the attribute profiles.
		/// </summary>
		public IList<AttributeProfile> AttributeProfiles { get; set; } = new List<AttributeProfile>();

		/// <summary>
		/// Gets or sets (optional) the attributes.
		/// </summary>
		public IList<SamlAttribute> Attributes { get; set; } = new List<SamlAttribute>();

		#endregion

		public IdpSsoDescriptor()
		{
		}

		public IdpSsoDescriptor(XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an IdP SSO descriptor.");
			}

			WantAuthnRequestsSigned = xmlElement.GetBooleanAttribute("WantAuthnRequestsSigned");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (SingleSignOnService.IsValid(childXmlElement))
				{
					SingleSignOnServices.Add(new SingleSignOnService(childXmlElement));
				}
				else if (NameIDMappingService.IsValid(childXmlElement))
				{
					NameIDMappingServices.Add(new NameIDMappingService(childXmlElement));
				}
				else if (AssertionIDRequestService.IsValid(childXmlElement))
				{
					AssertionIDRequestServices.Add(new AssertionIDRequestService(childXmlElement));
				}
				else if (AttributeProfile.IsValid(childXmlElement))
				{
					AttributeProfiles.Add(new AttributeProfile(childXmlElement));
				}
				else if (SamlAttribute.IsValid(childXmlElement))
				{
					Attributes.Add(new SamlAttribute(childXmlElement));
				}
			}
		}

		/// <summary>
		/// Returns the <see cref="IdpSsoDescriptor"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="IdpSsoDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = XmlExtensions.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);

			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the <see cref="IdpSsoDescriptor"/> as a XML element.
		/// </summary>
		/// <returns>The <see cref="IdpSsoDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "IDPSSODescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

			base.ToXml(xmlElement);

			xmlElement.SetBooleanAttribute("WantAuthnRequestsSigned", WantAuthnRequestsSigned);

			foreach (SingleSignOnService singleSignOnService in SingleSignOnServices)
			{
				xmlElement.AddChild(singleSignOnService.ToXml(xmlDocument));
			}

			foreach (NameIDMappingService nameIDMappingService in NameIDMappingServices)
			{
				xmlElement.AddChild(nameIDMappingService.ToXml(xmlDocument));
			}

			foreach (AssertionIDRequestService assertionIDRequestService in AssertionIDRequestServices)
			{
				xmlElement.AddChild(assertionIDRequestService.ToXml(xmlDocument));
			}

			foreach (AttributeProfile attributeProfile in AttributeProfiles)
			{
				xmlElement.AddChild(attributeProfile.ToXml(xmlDocument));
			}

			foreach (SamlAttribute attribute in Attributes)
			{
				xmlElement.AddChild(attribute.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
