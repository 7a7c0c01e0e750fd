using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The surname of the person.
/// </summary>
public class Surname
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("SurName", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	/// <value>
	/// The name.
	/// </value>
	public string Name { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="Surname"/> class.
	/// </summary>
	public Surname()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Surname"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public Surname(XmlElement xmlElement)
	{
		// Verify that this is a surname.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a surname.");

		Name = xmlElement.GetValue();
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "SurName", "urn:oasis:names:tc:SAML:2.0:metadata");

		xmlElement.SetValue(Name);

		return xmlElement;
	}
}
