/*
 * Represents a SAML 2.0 NameIDMappingResponse: a status response that carries the mapped
 * identifier in plain or encrypted form. The XML constructor lets the base class read the status
 * content first, checks the element name and namespace, then picks out the NameID and EncryptedID
 * children. ToXml writes the base content followed by whichever of the two is set.
 */
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The name identifier mapping response class.
/// </summary>
public class NameIDMappingResponse : StatusResponseType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is a name identifier mapping response element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("NameIDMappingResponse", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the name identifier for identifying the principal.
	/// </summary>
	public NameID? NameID { get; set; }

	/// <summary>
	/// Gets or sets the encrypted identifier for identifying the principal.
	/// </summary>
	public EncryptedID? EncryptedID { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a name identifier mapping response.
	/// </summary>
	public NameIDMappingResponse()
		: base()
	{
	}

	/// <summary>
	/// Constructs a name identifier mapping response from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public NameIDMappingResponse(XmlElement xmlElement)
		: base(xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a NameIDMappingResponse.");
		}

		// A repeated identifier child replaces the earlier one. Other children, including those
		// the base class reads, match neither test and are skipped here.
		foreach (var xmlChildElement in xmlElement.GetChildElements())
		{
			if (NameID.IsValid(xmlChildElement))
			{
				NameID = new NameID(xmlChildElement);
			}
			else if (EncryptedID.IsValid(xmlChildElement))
			{
				EncryptedID = new EncryptedID(xmlChildElement);
			}
		}
	}

	/// <summary>
	/// Create XML from the object.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public override XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "NameIDMappingResponse", "urn:oasis:names:tc:SAML:2.0:protocol");

		base.ToXml(xmlElement);

		// NameID comes before EncryptedID in the output. If both are set, both are written, since
		// nothing here chooses between them.
		xmlElement.AddChild(NameID?.ToXml(xmlDocument));
		xmlElement.AddChild(EncryptedID?.ToXml(xmlDocument));

		return xmlElement;
	}
	#endregion
}
