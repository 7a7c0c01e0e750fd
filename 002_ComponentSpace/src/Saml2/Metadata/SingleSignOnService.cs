using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The single sign-on service.
/// </summary>
public class SingleSignOnService : EndpointType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("SingleSignOnService", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SingleSignOnService"/> class.
	/// </summary>
	public SingleSignOnService()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SingleSignOnService"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public SingleSignOnService(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is a single sign-on service.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a single sign-on service.");
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "SingleSignOnService", "urn:oasis:names:tc:SAML:2.0:metadata");

		base.ToXml(xmlElement);

		return xmlElement;
	}
}
