/*
 * Represents a SAML 2.0 ManageNameIDRequest. It names a principal by a plain or encrypted
 * identifier and then either gives a new identifier, plain or encrypted, or asks for termination
 * through Terminate. The XML constructor lets the base class parse first, checks the element, and
 * fills one property per recognised child type. ToXml writes the base content and then each set
 * property in a fixed order.
 */
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The ManageNameID request class.
/// </summary>
public class ManageNameIDRequest : RequestAbstractType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is a ManageNameID request element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("ManageNameIDRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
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

	/// <summary>
	/// Gets or sets the new identifier for the principal.
	/// </summary>
	public NewID? NewID { get; set; }

	/// <summary>
	/// Gets or sets the encrypted new identifier for the principal.
	/// </summary>
	public NewEncryptedID? NewEncryptedID { get; set; }

	/// <summary>
	/// Gets or sets the terminate.
	/// </summary>
	public Terminate? Terminate { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a ManageNameID request.
	/// </summary>
	public ManageNameIDRequest()
		: base()
	{
	}

	/// <summary>
	/// Constructs a ManageNameID request from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public ManageNameIDRequest(XmlElement xmlElement)
		: base(xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a ManageNameIDRequest.");
		}

		// Each child kind is single, so a repeated child replaces the earlier one, and unknown
		// children are ignored. The code does not enforce that only one of NewID, NewEncryptedID
		// and Terminate is present.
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
			else if (NewID.IsValid(xmlChildElement))
			{
				NewID = new NewID(xmlChildElement);
			}
			else if (NewEncryptedID.IsValid(xmlChildElement))
			{
				NewEncryptedID = new NewEncryptedID(xmlChildElement);
			}
			else if (Protocols.Terminate.IsValid(xmlChildElement))
			{
				Terminate = new Terminate(xmlChildElement);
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
		var xmlElement = xmlDocument.CreateElement("samlp", "ManageNameIDRequest", "urn:oasis:names:tc:SAML:2.0:protocol");

		base.ToXml(xmlElement);

		// Unset properties reach AddChild as null through the null-conditional calls. The output
		// order is fixed here and does not follow the source element.
		xmlElement.AddChild(NameID?.ToXml(xmlDocument));
		xmlElement.AddChild(EncryptedID?.ToXml(xmlDocument));
		xmlElement.AddChild(NewID?.ToXml(xmlDocument));
		xmlElement.AddChild(NewEncryptedID?.ToXml(xmlDocument));
		xmlElement.AddChild(Terminate?.ToXml(xmlDocument));

		return xmlElement;
	}
	#endregion
}
