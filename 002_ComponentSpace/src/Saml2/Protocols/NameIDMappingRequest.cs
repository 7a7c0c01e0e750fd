/*
 * Represents a SAML 2.0 NameIDMappingRequest: the principal given as a base, plain or encrypted
 * identifier, plus a NameIDPolicy describing the identifier wanted in return. The XML constructor
 * lets the base class parse first, checks the element, and assigns each recognised child to its
 * property. ToXml writes the base content, then the identifier forms, then the policy.
 */
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The name identifier mapping request class.
/// </summary>
public class NameIDMappingRequest : RequestAbstractType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is a name identifier mapping request element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("NameIDMappingRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the base identifier for identifying the principal.
	/// </summary>
	public BaseID? BaseID { get; set; }

	/// <summary>
	/// Gets or sets the name identifier for identifying the principal.
	/// </summary>
	public NameID? NameID { get; set; }

	/// <summary>
	/// Gets or sets the encrypted identifier for identifying the principal.
	/// </summary>
	public EncryptedID? EncryptedID { get; set; }

	/// <summary>
	/// Gets or sets the name identifier policy.
	/// </summary>
	public NameIDPolicy? NameIDPolicy { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a name identifier mapping request.
	/// </summary>
	public NameIDMappingRequest()
		: base()
	{
	}

	/// <summary>
	/// Constructs a name identifier mapping request from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public NameIDMappingRequest(XmlElement xmlElement)
		: base(xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a NameIDMappingRequest.");
		}

		// Single children overwrite, so the last one of each kind wins, and unmatched children are
		// skipped. Nothing here requires exactly one identifier form.
		foreach (var xmlChildElement in xmlElement.GetChildElements())
		{
			if (BaseID.IsValid(xmlChildElement))
			{
				BaseID = new BaseID(xmlChildElement);
			}
			else if (NameID.IsValid(xmlChildElement))
			{
				NameID = new NameID(xmlChildElement);
			}
			else if (EncryptedID.IsValid(xmlChildElement))
			{
				EncryptedID = new EncryptedID(xmlChildElement);
			}
			else if (Protocols.NameIDPolicy.IsValid(xmlChildElement))
			{
				NameIDPolicy = new NameIDPolicy(xmlChildElement);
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
		var xmlElement = xmlDocument.CreateElement("samlp", "NameIDMappingRequest", "urn:oasis:names:tc:SAML:2.0:protocol");

		base.ToXml(xmlElement);

		xmlElement.AddChild(BaseID?.ToXml(xmlDocument));
		xmlElement.AddChild(NameID?.ToXml(xmlDocument));
		xmlElement.AddChild(EncryptedID?.ToXml(xmlDocument));
		// The policy is written after the identifiers, whatever order the source element used.
		xmlElement.AddChild(NameIDPolicy?.ToXml(xmlDocument));

		return xmlElement;
	}
	#endregion
}
