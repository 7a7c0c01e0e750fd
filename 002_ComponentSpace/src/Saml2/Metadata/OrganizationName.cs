using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The name of the organization.
/// </summary>
public class OrganizationName : LocalizedNameType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("OrganizationName", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OrganizationName"/> class.
	/// </summary>
	public OrganizationName()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OrganizationName"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element for the organization name.</param>
	public OrganizationName(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is an organization name.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not an organization name.");
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "OrganizationName", "urn:oasis:names:tc:SAML:2.0:metadata");

		ToXml(xmlElement);

		return xmlElement;
	}
}
