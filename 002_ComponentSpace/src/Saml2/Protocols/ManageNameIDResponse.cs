/*
 * Represents a SAML 2.0 ManageNameIDResponse, a status response with no content of its own. The
 * base class reads and writes everything. This class only checks the element name and namespace
 * when reading and supplies the samlp element name when writing, so the message's shape follows
 * whatever the base handles.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The ManageNameID response class.
/// </summary>
public class ManageNameIDResponse : StatusResponseType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is a ManageNameID response element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("ManageNameIDResponse", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a ManageNameID response.
	/// </summary>
	public ManageNameIDResponse()
		: base()
	{
	}

	/// <summary>
	/// Constructs a ManageNameID response from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public ManageNameIDResponse(XmlElement xmlElement)
		: base(xmlElement)
	{
		// Because base(xmlElement) runs first, an element of the wrong kind is parsed by the base
		// before this throws.
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not an ManageNameIDResponse.");
		}
	}

	/// <summary>
	/// Create XML from the object.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public override XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "ManageNameIDResponse", "urn:oasis:names:tc:SAML:2.0:protocol");

		base.ToXml(xmlElement);

		return xmlElement;
	}
	#endregion
}
