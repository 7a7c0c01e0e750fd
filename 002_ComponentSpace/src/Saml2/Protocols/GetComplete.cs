/*
 * Holds the SAML 2.0 GetComplete element, whose text content is a URI. Reading takes the element's
 * text value, and writing puts Uri back as the text of a new samlp GetComplete element.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The GetComplete class.
/// </summary>
public class GetComplete
{
	#region Public methods

	/// <summary>
	/// Check if the XML is a GetComplete element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("GetComplete", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the URI.
	/// </summary>
	public string? Uri { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a GetComplete.
	/// </summary>
	public GetComplete()
	{
	}

	/// <summary>
	/// Constructs a GetComplete with specified values.
	/// </summary>
	/// <param name="uri">The URI.</param>
	public GetComplete(string? uri)
	{
		Uri = uri;
	}

	/// <summary>
	/// Constructs a GetComplete from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public GetComplete(XmlElement xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a GetComplete.");
		}

		// The URI comes from the element's text content, not from an attribute.
		Uri = xmlElement.GetValue();
	}

	/// <summary>
	/// Create XML from the GetComplete.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "GetComplete", "urn:oasis:names:tc:SAML:2.0:protocol");

		// Uri becomes the element's text content, mirroring how the XML constructor reads it.
		xmlElement.SetValue(Uri);

		return xmlElement;
	}
	#endregion
}
