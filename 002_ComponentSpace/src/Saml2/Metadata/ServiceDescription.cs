using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The service description.
/// </summary>
public class ServiceDescription : LocalizedNameType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("ServiceDescription", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ServiceDescription"/> class.
	/// </summary>
	public ServiceDescription() :
		base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ServiceDescription"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public ServiceDescription(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is a service description.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a service description.");
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "ServiceDescription", "urn:oasis:names:tc:SAML:2.0:metadata");

		ToXml(xmlElement);

		return xmlElement;
	}
}
