using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The PDP descriptor.
/// </summary>
public class PdpDescriptor : RoleDescriptorType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("PDPDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Gets the authorization services.
	/// </summary>
	/// <value>
	/// The authorization services.
	/// </value>
	public IList<AuthzService> AuthzServices { get; set; } = [];

	/// <summary>
	/// Gets the assertion ID request services.
	/// </summary>
	/// <value>
	/// The assertion ID request services.
	/// </value>
	public IList<AssertionIDRequestService> AssertionIDRequestServices { get; set; } = [];

	/// <summary>
	/// Gets the name ID formats.
	/// </summary>
	/// <value>
	/// The name ID formats.
	/// </value>
	public IList<NameIDFormat> NameIDFormats { get; set; } = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="PdpDescriptor"/> class.
	/// </summary>
	public PdpDescriptor() :
		base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="PdpDescriptor"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public PdpDescriptor(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is a PDP descriptor.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a PDP descriptor.");

		foreach (var childXmlElement in xmlElement.GetChildElements())
		{
			if (AuthzService.IsValid(childXmlElement))
				AuthzServices.Add(new AuthzService(childXmlElement));
			else if (AssertionIDRequestService.IsValid(childXmlElement))
				AssertionIDRequestServices.Add(new AssertionIDRequestService(childXmlElement));
			else if (Metadata.NameIDFormat.IsValid(childXmlElement))
				NameIDFormats.Add(new NameIDFormat(childXmlElement));
		}
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "PDPDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

		base.ToXml(xmlElement);

		foreach (var authzService in AuthzServices)
			xmlElement.AddChild(authzService.ToXml(xmlDocument));

		foreach (var assertionIDRequestService in AssertionIDRequestServices)
			xmlElement.AddChild(assertionIDRequestService.ToXml(xmlDocument));

		foreach (var nameIDFormat in NameIDFormats)
			xmlElement.AddChild(nameIDFormat.ToXml(xmlDocument));

		return xmlElement;
	}
}
