using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The organization.
/// </summary>
public class Organization
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("Organization", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Gets or sets the extensions.
	/// </summary>
	/// <value>
	/// The extensions.
	/// </value>
	public Extensions? Extensions { get; set; }

	/// <summary>
	/// Gets the organization names.
	/// </summary>
	/// <value>
	/// The organization name elements.
	/// </value>
	public IList<OrganizationName> OrganizationNames { get; set; } = [];

	/// <summary>
	/// Gets the organization display names.
	/// </summary>
	/// <value>
	/// The organization display name elements.
	/// </value>
	public IList<OrganizationDisplayName> OrganizationDisplayNames { get; set; } = [];

	/// <summary>
	/// Gets the organization URLs.
	/// </summary>
	/// <value>
	/// The organization URL elements.
	/// </value>
	public IList<OrganizationUrl> OrganizationUrls { get; set; } = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="Organization"/> class.
	/// </summary>
	public Organization()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Organization"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element for the organization.</param>
	public Organization(XmlElement xmlElement)
	{
		// Verify that this is an organization.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not an organization.");

		foreach (var childXmlElement in xmlElement.GetChildElements())
		{
			if (ComponentSpace.Saml2.Metadata.Extensions.IsValid(childXmlElement))
				Extensions = new Extensions(childXmlElement);
			else if (OrganizationName.IsValid(childXmlElement))
				OrganizationNames.Add(new OrganizationName(childXmlElement));
			else if (OrganizationDisplayName.IsValid(childXmlElement))
				OrganizationDisplayNames.Add(new OrganizationDisplayName(childXmlElement));
			else if (OrganizationUrl.IsValid(childXmlElement))
				OrganizationUrls.Add(new OrganizationUrl(childXmlElement));
		}
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "Organization", "urn:oasis:names:tc:SAML:2.0:metadata");

		xmlElement.AddChild(Extensions?.ToXml(xmlDocument));

		foreach (var organizationName in OrganizationNames)
			xmlElement.AddChild(organizationName.ToXml(xmlDocument));

		foreach (var organizationDisplayName in OrganizationDisplayNames)
			xmlElement.AddChild(organizationDisplayName.ToXml(xmlDocument));

		foreach (var organizationUrl in OrganizationUrls)
			xmlElement.AddChild(organizationUrl.ToXml(xmlDocument));

		return xmlElement;
	}
}
