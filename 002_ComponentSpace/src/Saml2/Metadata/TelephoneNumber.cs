using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// A telephone number.
/// </summary>
public class TelephoneNumber
{
	/// <summary>
	/// Is the XML element valid?
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if valid.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("TelephoneNumber", "urn:oasis:names:tc:SAML:2.0:metadata");
	}

	/// <summary>
	/// Gets or sets the number.
	/// </summary>
	/// <value>
	/// The number.
	/// </value>
	public string Number { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="TelephoneNumber"/> class.
	/// </summary>
	public TelephoneNumber()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="TelephoneNumber"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public TelephoneNumber(XmlElement xmlElement)
	{
		// Verify that this is a telephone number.
		if (!IsValid(xmlElement))
			throw new SamlSerializationException("The XML is not a telephone number.");

		Number = xmlElement.GetValue();
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("md", "TelephoneNumber", "urn:oasis:names:tc:SAML:2.0:metadata");

		xmlElement.SetValue(Number);

		return xmlElement;
	}
}
