using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The SP SSO descriptor.
/// </summary>
public class SpSsoDescriptor : SsoDescriptorType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("SPSSODescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Gets or sets a value indicating whether [authn requests signed].
	/// </summary>
	/// <value>
	///   <c>true</c> if [authn requests signed]; otherwise, <c>false</c>.
	/// </value>
	public bool? AuthnRequestsSigned { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [want assertions signed].
	/// </summary>
	/// <value>
	///   <c>true</c> if [want assertions signed]; otherwise, <c>false</c>.
	/// </value>
	public bool? WantAssertionsSigned { get; set; }

	/// <summary>
	/// Gets or sets the assertion consumer services.
	/// </summary>
	/// <value>
	/// The assertion consumer services.
	/// </value>
	public IList<AssertionConsumerService> AssertionConsumerServices { get; set; } = [];

	/// <summary>
	/// Gets or sets the attribute consuming services.
	/// </summary>
	/// <value>
	/// The attribute consuming services.
	/// </value>
	public IList<AttributeConsumingService> AttributeConsumingServices { get; set; } = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="SpSsoDescriptor"/> class.
	/// </summary>
	public SpSsoDescriptor() :
		base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SpSsoDescriptor"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public SpSsoDescriptor(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is an SSO descriptor.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not an SP SSO descriptor.");

		AuthnRequestsSigned = xmlElement.GetBooleanAttribute("AuthnRequestsSigned");
		WantAssertionsSigned = xmlElement.GetBooleanAttribute("WantAssertionsSigned");

		foreach (var childXmlElement in xmlElement.GetChildElements())
		{
			if (AssertionConsumerService.IsValid(childXmlElement))
				AssertionConsumerServices.Add(new AssertionConsumerService(childXmlElement));
			else if (AttributeConsumingService.IsValid(childXmlElement))
				AttributeConsumingServices.Add(new AttributeConsumingService(childXmlElement));
		}
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml()
	{
		var xmlDocument = XmlExtensions.CreateDocument();

		var xmlElement = ToXml(xmlDocument);

		xmlDocument.AppendChild(xmlElement);

		return xmlElement;
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "SPSSODescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

		base.ToXml(xmlElement);

		xmlElement.SetBooleanAttribute("AuthnRequestsSigned", AuthnRequestsSigned);
		xmlElement.SetBooleanAttribute("WantAssertionsSigned", WantAssertionsSigned);

		foreach (var assertionConsumerService in AssertionConsumerServices)
			xmlElement.AddChild(assertionConsumerService.ToXml(xmlDocument));

		foreach (var attributeConsumingService in AttributeConsumingServices)
			xmlElement.AddChild(attributeConsumingService.ToXml(xmlDocument));

		return xmlElement;
	}
}
