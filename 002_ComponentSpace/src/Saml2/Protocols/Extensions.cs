/*
 * Wraps the samlp Extensions element, whose arbitrary child elements are kept as raw XmlElement
 * objects and not parsed. Reading keeps the source element's children. Writing imports each one
 * into the target document under a new Extensions element.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The protocol extensions class.
/// </summary>
public class Extensions
{
	#region Public methods

	/// <summary>
	/// Check if the XML is a protocol extensions element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("Extensions", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the XML elements.
	/// </summary>
	public IEnumerable<XmlElement>? Items { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs an extensions element.
	/// </summary>
	public Extensions()
	{
	}

	/// <summary>
	/// Constructs an extensions element with the specified elements.
	/// </summary>
	/// <param name="items">The XML elements.</param>
	public Extensions(IEnumerable<XmlElement> items)
	{
		// Stores the sequence reference as given, so later changes to a list passed in show up
		// when ToXml runs.
		Items = items;
	}

	/// <summary>
	/// Constructs an extensions element from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public Extensions(XmlElement xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not an Extensions.");
		}

		// The children still belong to the source document; ToXml imports them before adding them
		// to another element.
		Items = xmlElement.GetChildElements();
	}

	/// <summary>
	/// Create XML from the extensions.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "Extensions", "urn:oasis:names:tc:SAML:2.0:protocol");

		// When Items is null, ToXml returns an empty Extensions element.
		if (Items != null)
		{
			foreach (var item in Items)
			{
				// ImportNode with deep set to true copies each element and its whole subtree into
				// xmlDocument, because a node owned by another document cannot be appended
				// directly. The stored elements are left unchanged.
				xmlElement.AddChild(xmlDocument.ImportNode(item, true));
			}
		}

		return xmlElement;
	}
	#endregion
}
