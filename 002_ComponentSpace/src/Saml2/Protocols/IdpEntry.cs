/*
 * Represents one IDPEntry of an IdP list: a provider identifier, an optional display name and a
 * location. All three are carried as attributes, with no child elements. Reading and writing map
 * the same three attributes, so an entry round-trips through the XML constructor and ToXml.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The IdP entry class.
/// </summary>
public class IdpEntry
{
	#region Public methods

	/// <summary>
	/// Check if the XML is an IdP entry element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		// The XML element name is IDPEntry, with IDP in upper case, although the class is named
		// IdpEntry.
		return xmlElement.IsElement("IDPEntry", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the identity provider identifier.
	/// </summary>
	public string? ProviderID { get; set; }

	/// <summary>
	/// Gets or sets the identity provider name.
	/// </summary>
	public string? Name { get; set; }

	/// <summary>
	/// Gets or sets the URI.
	/// </summary>
	public string? Location { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs an IdP entry.
	/// </summary>
	public IdpEntry()
	{
	}

	/// <summary>
	/// Constructs an IdP entry from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public IdpEntry(XmlElement xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not an IdP entry.");
		}

		ProviderID = xmlElement.GetStringAttribute("ProviderID");
		Name = xmlElement.GetStringAttribute("Name");
		// The XML attribute is named Loc and the property is Location. ToXml writes Loc again, so
		// both directions agree.
		Location = xmlElement.GetStringAttribute("Loc");
	}

	/// <summary>
	/// Create XML from the IdP entry.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "IDPEntry", "urn:oasis:names:tc:SAML:2.0:protocol");

		xmlElement.SetStringAttribute("ProviderID", ProviderID);
		xmlElement.SetStringAttribute("Name", Name);
		xmlElement.SetStringAttribute("Loc", Location);

		return xmlElement;
	}
	#endregion
}
