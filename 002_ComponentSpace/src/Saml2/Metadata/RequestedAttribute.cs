using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The requested attribute.
/// </summary>
public class RequestedAttribute : AttributeType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("RequestedAttribute", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Gets or sets a value indicating whether this attribute is required.
	/// </summary>
	/// <value>
	/// True if required; otherwise false.
	/// </value>
	public bool? IsRequired { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="RequestedAttribute"/> class.
	/// </summary>
	public RequestedAttribute()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RequestedAttribute"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public RequestedAttribute(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is a requested attribute.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a requested attribute.");

		IsRequired = xmlElement.GetBooleanAttribute("isRequired");
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "RequestedAttribute", "urn:oasis:names:tc:SAML:2.0:metadata");

		ToXml(xmlElement);

		xmlElement.SetBooleanAttribute("isRequired", IsRequired);

		return xmlElement;
	}
}
