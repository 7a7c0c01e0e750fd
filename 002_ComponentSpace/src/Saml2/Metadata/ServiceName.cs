using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The name of the service.
/// </summary>
public class ServiceName : LocalizedNameType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("ServiceName", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ServiceName"/> class.
	/// </summary>
	public ServiceName() :
		base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ServiceName"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public ServiceName(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is a service name.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a service name.");
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "ServiceName", "urn:oasis:names:tc:SAML:2.0:metadata");

		ToXml(xmlElement);

		return xmlElement;
	}
}
