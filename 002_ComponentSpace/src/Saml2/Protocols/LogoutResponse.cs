/*
 * Represents a SAML 2.0 LogoutResponse, which adds nothing to the status response base except its
 * element name. The base class reads and writes all the content. This class only checks the
 * element name and namespace when reading, and supplies the element name when writing.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The logout response class.
/// </summary>
public class LogoutResponse : StatusResponseType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is a logout response element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("LogoutResponse", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a logout response.
	/// </summary>
	public LogoutResponse()
		: base()
	{
	}

	/// <summary>
	/// Constructs a logout response from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public LogoutResponse(XmlElement xmlElement)
		: base(xmlElement)
	{
		// The base has already read the element when this check runs, so the exception comes after
		// base parsing.
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a LogoutResponse.");
		}
	}

	/// <summary>
	/// Create XML from the object.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public override XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "LogoutResponse", "urn:oasis:names:tc:SAML:2.0:protocol");

		// The base writes all of the response's attributes and children into the new element.
		base.ToXml(xmlElement);

		return xmlElement;
	}
	#endregion
}
