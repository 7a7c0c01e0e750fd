#region Using directives

using System.Collections.Generic;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Class encapsulating the SAML IDPSSODescriptor.
	/// </summary>
	public class IDPSSODescriptor : SSODescriptorType
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public IDPSSODescriptor()
		{
		}

		/// <summary>
		/// XML constructor.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public IDPSSODescriptor(XmlElement xmlElement) :
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an IdP SSO descriptor.");

			if (xmlElement.HasAttribute("WantAuthnRequestsSigned"))
				wantAuthnRequestsSigned = SAML.ToBoolean(xmlElement.GetAttribute("WantAuthnRequestsSigned").Trim());

			foreach (XmlNode childXmlNode in xmlElement.ChildNodes)
			{
				if (childXmlNode is XmlElement)
				{
					XmlElement childXmlElement = (XmlElement)childXmlNode;

					if (childXmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata"))
					{
						if (childXmlElement.LocalName.Equals("SingleSignOnService"))
						{
							singleSignOnServices.Add(new EndpointType(childXmlElement));
						}
						else if (childXmlElement.LocalName.Equals("NameIDMappingService"))
						{
							nameIDMappingServices.Add(new EndpointType(childXmlElement));
						}
						else if (childXmlElement.LocalName.Equals("AssertionIDRequestService"))
						{
							assertionIDRequestServices.Add(new EndpointType(childXmlElement));
						}
						else if (childXmlElement.LocalName.Equals("AttributeProfile"))
						{
							attributeProfiles.Add(childXmlElement.InnerText.Trim());
						}
					}
					else if (SAMLAttribute.IsValid(childXmlElement))
					{
						attributes.Add(new SAMLAttribute(childXmlElement));
					}
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the indication of whether it requires signed authentication requests.
		/// </summary>
		public bool WantAuthnRequestsSigned
		{
			get {return wantAuthnRequestsSigned;}
			set {wantAuthnRequestsSigned = value;}
		}

		/// <summary>
		/// Get or set the SSO service endpoints.
		/// </summary>
		public IList<EndpointType> SingleSignOnServices
		{
			get {return singleSignOnServices;}
			set {singleSignOnServices = value;}
		}

		/// <summary>
		/// Get or set the ID mapping service endpoints.
		/// </summary>
		public IList<EndpointType> NameIDMappingServices
		{
			get {return nameIDMappingServices;}
			set {nameIDMappingServices = value;}
		}

		/// <summary>
		/// Get or set the assertion ID request service endpoints.
		/// </summary>
		public IList<EndpointType> AssertionIDRequestServices
		{
			get {return assertionIDRequestServices;}
			set {assertionIDRequestServices = value;}
		}

		/// <summary>
		/// Get or set the attribute profiles.
		/// </summary>
		public IList<string> AttributeProfiles
		{
			get {return attributeProfiles;}
			set {attributeProfiles = value;}
		}

		/// <summary>
		/// Gets or sets the attributes.
		/// </summary>
		public IList<SAMLAttribute> Attributes
		{
			get {return attributes;}
			set {attributes = value;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Convert to an XML element.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Convert to an XML element for assembly to a SAML XML document.
		/// </summary>
		/// <param name="xmlDocument">Destination XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement idpSSODescriptorElement = xmlDocument.CreateElement("md", "IDPSSODescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

			base.ToXml(idpSSODescriptorElement);

			if (wantAuthnRequestsSigned)
				idpSSODescriptorElement.SetAttribute("WantAuthnRequestsSigned", wantAuthnRequestsSigned ? "true" : "false");

			foreach (EndpointType endpointType in singleSignOnServices)
			{
				XmlElement singleSignOnServiceElement = idpSSODescriptorElement.OwnerDocument.CreateElement("md", "SingleSignOnService", "urn:oasis:names:tc:SAML:2.0:metadata");
				endpointType.ToXml(singleSignOnServiceElement);
				idpSSODescriptorElement.AppendChild(singleSignOnServiceElement);
			}

			foreach (EndpointType endpointType in nameIDMappingServices)
			{
				XmlElement nameIDMappingServiceElement = idpSSODescriptorElement.OwnerDocument.CreateElement("md", "NameIDMappingService", "urn:oasis:names:tc:SAML:2.0:metadata");
				endpointType.ToXml(nameIDMappingServiceElement);
				idpSSODescriptorElement.AppendChild(nameIDMappingServiceElement);
			}

			foreach (EndpointType endpointType in assertionIDRequestServices)
			{
				XmlElement assertionIDRequestServiceElement = idpSSODescriptorElement.OwnerDocument.CreateElement("md", "AssertionIDRequestService", "urn:oasis:names:tc:SAML:2.0:metadata");
				endpointType.ToXml(assertionIDRequestServiceElement);
				idpSSODescriptorElement.AppendChild(assertionIDRequestServiceElement);
			}

			foreach (string attributeProfile in attributeProfiles)
			{
				XmlElement attributeProfileElement = idpSSODescriptorElement.OwnerDocument.CreateElement("md", "AttributeProfile", "urn:oasis:names:tc:SAML:2.0:metadata");
				attributeProfileElement.AppendChild(idpSSODescriptorElement.OwnerDocument.CreateTextNode(attributeProfile));
				idpSSODescriptorElement.AppendChild(attributeProfileElement);
			}

			foreach (SAMLAttribute attribute in attributes)
			{
				idpSSODescriptorElement.AppendChild(attribute.ToXml(xmlDocument));
			}

			return idpSSODescriptorElement;
		}

		/// <summary>
		/// Determine whether the XML element is a valid IdP SSO descriptor.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True if the element is an IdP SSO descriptor.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("IDPSSODescriptor") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Private Fields

		IList<EndpointType>	singleSignOnServices = new List<EndpointType>();
		IList<EndpointType>	nameIDMappingServices = new List<EndpointType>();
		IList<EndpointType>	assertionIDRequestServices = new List<EndpointType>();
		IList<string>		attributeProfiles = new List<string>();
		IList<SAMLAttribute>attributes = new List<SAMLAttribute>();
		bool				wantAuthnRequestsSigned;

		#endregion
	}
}
