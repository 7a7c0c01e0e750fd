using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata attribute authority descriptor.
	/// </summary>
	public class AttributeAuthorityDescriptor : RoleDescriptorType
	{
		/// <summary>
		/// Gets a value indicating whether the specified element is an attribute authority descriptor.
		/// </summary>
		/// <param name="xmlElement">
		/// The element to test.
		/// </param>
		/// <returns>
		/// A Boolean indicating whether the specified element is an attribute authority descriptor.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName == "AttributeAuthorityDescriptor" &&
				xmlElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata";
		}

		private IList<EndpointType> attributeServices = new List<EndpointType>();
		private IList<EndpointType> assertionIDRequestServices = new List<EndpointType>();
		private IList<string> nameIDFormats = new List<string>();
		private IList<string> attributeProfiles = new List<string>();
		private IList<SAMLAttribute> attributes = new List<SAMLAttribute>();

		/// <summary>
		/// Initializes a new instance of the AttributeAuthorityDescriptor class.
		/// </summary>
		public AttributeAuthorityDescriptor()
		{
		}

		/// <summary>
		/// Initializes a new instance of the AttributeAuthorityDescriptor class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing an attribute authority descriptor.
		/// </param>
		public AttributeAuthorityDescriptor(XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a attribute authority descriptor.");

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if (childElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						if (childElement.LocalName == "AttributeService")
							attributeServices.Add(new EndpointType(childElement));
						else if (childElement.LocalName == "AssertionIDRequestService")
							assertionIDRequestServices.Add(new EndpointType(childElement));
						else if (childElement.LocalName == "NameIDFormat")
							nameIDFormats.Add(childElement.InnerText.Trim());
						else if (childElement.LocalName == "AttributeProfile")
							attributeProfiles.Add(childElement.InnerText.Trim());
					}
					else if (SAMLAttribute.IsValid(childElement))
						attributes.Add(new SAMLAttribute(childElement));
				}
			}
		}

		/// <summary>
		/// Gets or sets the attribute services.
		/// </summary>
		public IList<EndpointType> AttributeServices
		{
			get { return attributeServices; }
			set { attributeServices = value; }
		}

		/// <summary>
		/// Gets or sets the assertion ID request services.
		/// </summary>
		public IList<EndpointType> AssertionIDRequestServices
		{
			get { return assertionIDRequestServices; }
			set { assertionIDRequestServices = value; }
		}

		/// <summary>
		/// Get or set the name ID formats.
		/// </summary>
		public IList<string> NameIDFormats
		{
			get { return nameIDFormats; }
			set { nameIDFormats = value; }
		}

		/// <summary>
		/// Get or set the attribute profiles.
		/// </summary>
		public IList<string> AttributeProfiles
		{
			get { return attributeProfiles; }
			set { attributeProfiles = value; }
		}

		/// <summary>
		/// Get or set the attributes.
		/// </summary>
		public IList<SAMLAttribute> Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		/// <summary>
		/// Create an XmlElement representing the attribute authority descriptor.
		/// </summary>
		/// <returns>
		/// The newly created XmlElement.
		/// </returns>
		public new XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "AttributeAuthorityDescriptor",
				"urn:oasis:names:tc:SAML:2.0:metadata");

			base.ToXml(xmlElement);

			foreach (EndpointType attributeService in attributeServices)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "AttributeService",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				attributeService.ToXml(element);
				xmlElement.AppendChild(element);
			}

			foreach (EndpointType assertionIDRequestService in assertionIDRequestServices)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "AssertionIDRequestService",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				assertionIDRequestService.ToXml(element);
				xmlElement.AppendChild(element);
			}

			foreach (string nameIDFormat in nameIDFormats)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "NameIDFormat",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(nameIDFormat));
				xmlElement.AppendChild(element);
			}

			foreach (string attributeProfile in attributeProfiles)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "AttributeProfile",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(attributeProfile));
				xmlElement.AppendChild(element);
			}

			foreach (SAMLAttribute attribute in attributes)
			{
				xmlElement.AppendChild(attribute.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
