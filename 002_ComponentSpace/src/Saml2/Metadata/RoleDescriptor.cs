using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The role descriptor.
/// </summary>
public class RoleDescriptor : RoleDescriptorType
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("RoleDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RoleDescriptor"/> class.
	/// </summary>
	public RoleDescriptor() :
		base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RoleDescriptor"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public RoleDescriptor(XmlElement xmlElement) :
		base(xmlElement)
	{
		// Verify that this is a role descriptor.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a role descriptor.");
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
		var xmlElement = xmlDocument.CreateElement("md", "RoleDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

		base.ToXml(xmlElement);

		return xmlElement;
	}
}
