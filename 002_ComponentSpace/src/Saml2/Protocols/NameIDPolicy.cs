/*
 * Represents the NameIDPolicy element, which states the identifier format wanted, the service
 * provider it is qualified for, and whether a new identifier may be created. All three are
 * attributes: the XML constructor reads them and ToXml writes them back under the same names.
 * Authentication and mapping requests hold it as a child.
 */
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The name identifier policy class.
/// </summary>
public class NameIDPolicy
{
	#region Public methods

	/// <summary>
	/// Check if the XML is a NameIDPolicy element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("NameIDPolicy", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the Format of the name identifier requested.
	/// </summary>
	public string? Format { get; set; }

	/// <summary>
	/// Gets or sets the name qualifier for the name identifier.
	/// </summary>
	public string? SpNameQualifier { get; set; }

	/// <summary>
	/// Gets or sets whether the service provider permits an identity provider to create a new identifier for the principal.
	/// </summary>
	public bool? AllowCreate { get; set; }

	/// <summary>
	/// Constructs a name identifier policy.
	/// </summary>
	public NameIDPolicy()
	{ 
	}

	/// <summary>
	/// Sets all three values at once. allowCreate is a plain bool, so a policy built this way
	/// always carries an AllowCreate value, whereas the parameterless constructor leaves it null.
	/// </summary>
	public NameIDPolicy(string? format, string? spNameQualifier, bool allowCreate)
	{
		Format = format;
		SpNameQualifier = spNameQualifier;
		AllowCreate = allowCreate;
	}
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a name identifier policy from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public NameIDPolicy(XmlElement xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a NameIDPolicy.");
		}

		Format = xmlElement.GetStringAttribute("Format");
		// The XML attribute is spelled SPNameQualifier while the property is SpNameQualifier.
		// ToXml uses the same spelling, so the round trip matches.
		SpNameQualifier = xmlElement.GetStringAttribute("SPNameQualifier");
		AllowCreate = xmlElement.GetBooleanAttribute("AllowCreate");
	}

	/// <summary>
	/// Create XML from the name identifier policy.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "NameIDPolicy", "urn:oasis:names:tc:SAML:2.0:protocol");

		xmlElement.SetStringAttribute("Format", Format);
		xmlElement.SetStringAttribute("SPNameQualifier", SpNameQualifier);
		// AllowCreate is passed as the nullable value, so a policy from the parameterless
		// constructor hands null to SetBooleanAttribute, just as the unset string attributes do.
		xmlElement.SetBooleanAttribute("AllowCreate", AllowCreate);

		return xmlElement;
	}
	#endregion
}
