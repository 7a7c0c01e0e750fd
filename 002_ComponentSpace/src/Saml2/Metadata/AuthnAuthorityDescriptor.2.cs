using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata authentication authority descriptor.
	/// </summary>
	public class AuthnAuthorityDescriptor : RoleDescriptorType
	{
		/// <summary>
		/// Gets a value indicating whether the specified element is an authentication authority descriptor.
		/// </summary>
		/// <param name="xmlElement">
		/// The element to test.
		/// </param>
		/// <returns>
		/// A Boolean indicating whether the specified element is an authentication authority descriptor.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName == "AuthnAuthorityDescriptor" &&
				xmlElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata";
		}

		private IList<EndpointType> authnQueryServices = new List<EndpointType>();
		private IList<EndpointType> assertionIDRequestServices = new List<EndpointType>();
		private IList<string> nameIDFormats = new List<string>();

		/// <summary>
		/// Initializes a new instance of the AuthnAuthorityDescriptor class.
		/// </summary>
		public AuthnAuthorityDescriptor()
		{
		}

		/// <summary>
		/// Initializes a new instance of the AuthnAuthorityDescriptor class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing an authentication authority descriptor.
		/// </param>
		public AuthnAuthorityDescriptor(XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an authentication authority descriptor.");

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if (childElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						if (childElement.LocalName == "AuthnQueryService")
							authnQueryServices.Add(new EndpointType(childElement));
						else if (childElement.LocalName == "AssertionIDRequestService")
							assertionIDRequestServices.Add(new EndpointType(childElement));
						else if (childElement.LocalName == "NameIDFormat")
							nameIDFormats.Add(childElement.InnerText.Trim());
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the authentication query services.
		/// </summary>
		public IList<EndpointType> AuthnQueryServices
		{
			get { return authnQueryServices; }
			set { authnQueryServices = value; }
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
		/// Create an XmlElement representing the authentication authority descriptor.
		/// </summary>
		/// <returns>
		/// The newly created XmlElement.
		/// </returns>
		public new XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "AuthnAuthorityDescriptor",
				"urn:oasis:names:tc:SAML:2.0:metadata");

			base.ToXml(xmlElement);

			foreach (EndpointType authnQueryService in authnQueryServices)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "AuthnQueryService",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				authnQueryService.ToXml(element);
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

			return xmlElement;
		}
	}
}
