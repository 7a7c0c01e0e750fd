using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata attribute consuming service.
	/// </summary>
	public class AttributeConsumingService
	{
		/// <summary>
		/// Gets a value indicating whether the specified element is an attribute consuming service.
		/// </summary>
		/// <param name="xmlElement">
		/// The element to test.
		/// </param>
		/// <returns>
		/// A Boolean indicating whether the specified element is an attribute consuming service.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName == "AttributeConsumingService" &&
				xmlElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata";
		}

		private int index;
		private bool isDefault;
		private IList<LocalizedNameType> serviceNames = new List<LocalizedNameType>();
		private IList<LocalizedNameType> serviceDescriptions = new List<LocalizedNameType>();
		private IList<RequestedAttribute> requestedAttributes = new List<RequestedAttribute>();

		/// <summary>
		/// Initializes a new instance of the AttributeConsumingService class.
		/// </summary>
		public AttributeConsumingService()
		{
		}

		/// <summary>
		/// Initializes a new instance of the AttributeConsumingService class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing an attribute consuming service.
		/// </param>
		public AttributeConsumingService(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an attribute consuming service.");

			if (xmlElement.HasAttribute("index") && !int.TryParse(xmlElement.GetAttribute("index").Trim(), out index))
				throw new SAMLSerializationException("An integer value was expected.");

			if (xmlElement.HasAttribute("isDefault"))
				isDefault = SAML.ToBoolean(xmlElement.GetAttribute("isDefault").Trim());

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if (childElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						if (childElement.LocalName == "ServiceName")
							serviceNames.Add(new LocalizedNameType(childElement));
						else if (childElement.LocalName == "ServiceDescription")
							serviceDescriptions.Add(new LocalizedNameType(childElement));
						else if (RequestedAttribute.IsValid(childElement))
							requestedAttributes.Add(new RequestedAttribute(childElement));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the index.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		/// <summary>
		/// Gets or sets whether the service is the default service.
		/// </summary>
		public bool IsDefault
		{
			get { return isDefault; }
			set { isDefault = value; }
		}

		/// <summary>
		/// Gets or sets the service names.
		/// </summary>
		public IList<LocalizedNameType> ServiceNames
		{
			get { return serviceNames; }
			set { serviceNames = value; }
		}

		/// <summary>
		/// Gets or sets the service descriptions.
		/// </summary>
		public IList<LocalizedNameType> ServiceDescriptions
		{
			get { return serviceDescriptions; }
			set { serviceDescriptions = value; }
		}

		/// <summary>
		/// Get or set the requested attributes.
		/// </summary>
		public IList<RequestedAttribute> RequestedAttributes
		{
			get { return requestedAttributes; }
			set { requestedAttributes = value; }
		}

		/// <summary>
		/// Create an XmlElement representing the attribute consuming service.
		/// </summary>
		/// <returns>
		/// The newly created XmlElement.
		/// </returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "AttributeConsumingService",
				"urn:oasis:names:tc:SAML:2.0:metadata");

			xmlElement.SetAttribute("index", index.ToString());
			xmlElement.SetAttribute("isDefault", isDefault ? "true" : "false");

			foreach (LocalizedNameType serviceName in serviceNames)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "ServiceName",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				serviceName.ToXml(element);
				xmlElement.AppendChild(element);
			}

			foreach (LocalizedNameType serviceDescription in serviceDescriptions)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "ServiceDescription",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				serviceDescription.ToXml(element);
				xmlElement.AppendChild(element);
			}

			foreach (RequestedAttribute requestedAttribute in requestedAttributes)
			{
				xmlElement.AppendChild(requestedAttribute.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
