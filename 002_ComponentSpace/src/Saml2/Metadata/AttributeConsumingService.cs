using System;
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The attribute consuming service class describes a service that can be requested to obtain additional information about the system entity.
	/// </summary>
	public class AttributeConsumingService
	{
		/// <summary>
		/// The XML element is validated to ensure it is an attribute consuming service.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AttributeConsumingService", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The index of the attribute consuming service.
		/// </summary>
		public int? Index { get; set; }

		/// <summary>
		/// Indicates whether this is the default attribute consuming service.
		/// </summary>
		public bool? IsDefault { get; set; }

		/// <summary>
		/// The service names.
		/// </summary>
		public IList<ServiceName> ServiceNames { get; set; } = new List<ServiceName>();

		/// <summary>
		/// The service descriptions.
		/// </summary>
		public IList<ServiceDescription> ServiceDescriptions { get; set; } = new List<ServiceDescription>();

		/// <summary>
		/// The requested attributes.
		/// </summary>
		public IList<RequestedAttribute> RequestedAttributes { get; set; } = new List<RequestedAttribute>();

		/// <summary>
		/// Construct an instance of an attribute consuming service.
		/// </summary>
		public AttributeConsumingService()
		{
		}

		/// <summary>
		/// Construct an instance of an attribute consuming service from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AttributeConsumingService(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an attribute consuming service.");

			Index = xmlElement.GetIntegerAttribute("index");
			IsDefault = xmlElement.GetBooleanAttribute("isDefault");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (ServiceName.IsValid(childXmlElement))
					ServiceNames.Add(new ServiceName(childXmlElement));
				else if (ServiceDescription.IsValid(childXmlElement))
					ServiceDescriptions.Add(new ServiceDescription(childXmlElement));
				else if (RequestedAttribute.IsValid(childXmlElement))
					RequestedAttributes.Add(new RequestedAttribute(childXmlElement));
			}
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AttributeConsumingService", Saml2Constants.METADATA_NS);

			xmlElement.SetIntegerAttribute("index", Index);
			xmlElement.SetBooleanAttribute("isDefault", IsDefault);

			foreach (var serviceName in ServiceNames)
			{
				xmlElement.AddChild(serviceName.ToXml(xmlDocument));
			}

			foreach (var serviceDescription in ServiceDescriptions)
			{
				xmlElement.AddChild(serviceDescription.ToXml(xmlDocument));
			}

			foreach (var requestedAttribute in RequestedAttributes)
			{
				xmlElement.AddChild(requestedAttribute.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
