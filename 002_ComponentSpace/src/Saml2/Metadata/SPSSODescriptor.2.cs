using System;
using System.Xml;
using System.Collections.Generic;

using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Indicates the SSO service provider role.
	/// </summary>
	public class SPSSODescriptor : SSODescriptorType
	{
		/// <summary>
		/// Determines whether an XML element is a valid SP SSO descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>true if the XML element if a valid SP SSO descriptor; otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLConstants.ELEMENT_SPSSO_DESCRIPTOR) && 
				xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_METADATA);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SPSSODescriptor()
		{
		}

		/// <summary>
		/// Constructor that takes an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SPSSODescriptor(XmlElement xmlElement) : base(xmlElement)
		{
			if(!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an SP SSO descriptor.");
			}

			if(xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_AUTHN_REQUESTS_SIGNED))
				AuthnRequestsSigned = SAML.ToBoolean(xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_AUTHN_REQUESTS_SIGNED).Trim());

			if(xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_WANT_ASSERTIONS_SIGNED))
				WantAssertionsSigned = SAML.ToBoolean(xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_WANT_ASSERTIONS_SIGNED).Trim());

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if(node is XmlElement)
				{
					XmlElement element = (XmlElement)node;

					if(element.NamespaceURI.Equals(SAMLConstants.NAMESPACE_METADATA))
					{
						if(element.LocalName.Equals(SAMLConstants.ELEMENT_ASSERTION_CONSUMER_SERVICE))
						{
							assertionConsumerServices.Add(new IndexedEndpointType(element));
						}
						else if(AttributeConsumingService.IsValid(element))
						{
							attributeConsumingServices.Add(new AttributeConsumingService(element));
						}
					}
				}
			}
		}
		
		#region Public Properties

		/// <summary>
		/// Gets and sets the indicator as to whether requests should be signed.
		/// </summary>
		public bool AuthnRequestsSigned
		{
			get {return authnRequestsSigned;}
			set {authnRequestsSigned = value;}
		}

		/// <summary>
		/// Gets and sets the indicator as to whether assertions should be signed.
		/// </summary>
		public bool WantAssertionsSigned
		{
			get {return wantAssertionsSigned;}
			set {wantAssertionsSigned = value;}
		}

		/// <summary>
		/// Gets and sets the assertion consumer services.
		/// </summary>
		public IList<IndexedEndpointType> AssertionConsumerServices
		{
			get {return assertionConsumerServices;}
			set {assertionConsumerServices = value;}
		}
		
		/// <summary>
		/// Gets and sets the attribute consuming services.
		/// </summary>
		public IList<AttributeConsumingService> AttributeConsumingServices
		{
			get {return attributeConsumingServices;}
			set {attributeConsumingServices = value;}
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Creates an XML element representation of the SP SSO Descriptor.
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
		/// Creates an XML element representation of the SP SSO Descriptor within the context of an XLM document.
		/// </summary>
		/// <param name="xmlDocument">The XML document within which the element is created.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAMLConstants.PREFIX_METADATA, SAMLConstants.ELEMENT_SPSSO_DESCRIPTOR, SAMLConstants.NAMESPACE_METADATA);
			base.ToXml(xmlElement);

			if(authnRequestsSigned)
				xmlElement.SetAttribute(SAMLConstants.ATTRIBUTE_AUTHN_REQUESTS_SIGNED, authnRequestsSigned ? SAMLConstants.VALUE_BOOLEAN_TRUE : SAMLConstants.VALUE_BOOLEAN_FALSE);

			if(wantAssertionsSigned)
				xmlElement.SetAttribute(SAMLConstants.ATTRIBUTE_WANT_ASSERTIONS_SIGNED, wantAssertionsSigned ? SAMLConstants.VALUE_BOOLEAN_TRUE : SAMLConstants.VALUE_BOOLEAN_FALSE);

			foreach(IndexedEndpointType assertionConsumerService in assertionConsumerServices)
			{
				XmlElement assertionConsumerServiceXmlElement = xmlElement.OwnerDocument.CreateElement(
					SAMLConstants.PREFIX_METADATA,
					SAMLConstants.ELEMENT_ASSERTION_CONSUMER_SERVICE,
					SAMLConstants.NAMESPACE_METADATA);

				assertionConsumerService.ToXml(assertionConsumerServiceXmlElement);

				xmlElement.AppendChild(assertionConsumerServiceXmlElement);
			}

			foreach(AttributeConsumingService attributeConsumingService in attributeConsumingServices)
			{
				xmlElement.AppendChild(attributeConsumingService.ToXml(xmlDocument));
			}

			return xmlElement;
		}
		#endregion

		#region Private Fields
		private bool authnRequestsSigned = false;
		private bool wantAssertionsSigned = false;
		private IList<IndexedEndpointType> assertionConsumerServices = new List<IndexedEndpointType>();
		private IList<AttributeConsumingService> attributeConsumingServices = new List<AttributeConsumingService>();
		#endregion
	}
}
