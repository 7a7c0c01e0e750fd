/*
 * Represents an IDPList: a sequence of IdP entries plus an optional GetComplete element. The XML
 * constructor sends each child to IdpEntry or GetComplete according to its name and namespace.
 * ToXml writes the entries first, followed by GetComplete.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The IdP list class.
/// </summary>
public class IdpList
{
	#region Public methods

	/// <summary>
	/// Check if the XML is an IdP list element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("IDPList", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the IdP entries.
	/// </summary>
	public IList<IdpEntry> IdpEntries { get; set; } = [];

	/// <summary>
	/// Gets or sets the GetComplete.
	/// </summary>
	public GetComplete? GetComplete { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs an IdP list.
	/// </summary>
	public IdpList()
	{
	}

	/// <summary>
	/// Constructs an IdP list from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public IdpList(XmlElement xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not an IdP list.");
		}

		foreach (var xmlChildElement in xmlElement.GetChildElements())
		{
			if (IdpEntry.IsValid(xmlChildElement))
			{
				// Entries accumulate in document order. GetComplete is single, so a repeated one
				// replaces the previous one.
				IdpEntries.Add(new IdpEntry(xmlChildElement));
			}
			else if (Protocols.GetComplete.IsValid(xmlChildElement))
			{
				GetComplete = new GetComplete(xmlChildElement);
			}
		}
	}

	/// <summary>
	/// Create XML from the IdP list.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "IDPList", "urn:oasis:names:tc:SAML:2.0:protocol");

		// An empty list produces an IDPList element with no entries.
		foreach (var idpEntry in IdpEntries)
		{
			xmlElement.AddChild(idpEntry.ToXml(xmlDocument));
		}

		xmlElement.AddChild(GetComplete?.ToXml(xmlDocument));

		return xmlElement;
	}
	#endregion
}
