/*
 * Represents a SAML 2.0 protocol AuthnRequest, read from an XmlElement and written back into an
 * XmlDocument. The XML constructor lets the base class parse the shared request content first. It
 * then rejects any element that is not AuthnRequest in the protocol namespace, copies the optional
 * attributes, and builds each known child with the matching child type's XML constructor. ToXml
 * mirrors this: it creates the samlp element, has the base class write into it, then adds the
 * attributes and children in a fixed order.
 */
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The authentication request class.
/// </summary>
public class AuthnRequest : RequestAbstractType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is an authentication request element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		// Matches on both the local name and the protocol namespace URN, so an element with the
		// same name in another namespace is rejected.
		return xmlElement.IsElement("AuthnRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets whether the identity provider must freshly authenticate the principal.
	/// </summary>
	public bool? ForceAuthn { get; set; }

	/// <summary>
	/// Gets or sets whether the identity provider may interact with the principal.
	/// </summary>
	public bool? IsPassive { get; set; }

	/// <summary>
	/// Gets or sets the URN of the binding used to send the response.
	/// </summary>
	public string? ProtocolBinding { get; set; }

	/// <summary>
	/// Gets or sets the index of the binding used to send the response.
	/// </summary>
	public int? AssertionConsumerServiceIndex { get; set; }

	/// <summary>
	/// Gets or sets the URL to send the response.
	/// </summary>
	public string? AssertionConsumerServiceUrl { get; set; }

	/// <summary>
	/// Gets or sets the index of the attributes to be returned.
	/// </summary>
	public int? AttributeConsumingServiceIndex { get; set; }

	/// <summary>
	/// Gets or sets the requester friendly name.
	/// </summary>
	public string? ProviderName { get; set; }

	/// <summary>
	/// Gets or sets the subject.
	/// </summary>
	public Subject? Subject { get; set; }

	/// <summary>
	/// Gets or sets the name identifier policy.
	/// </summary>
	public NameIDPolicy? NameIDPolicy { get; set; }

	/// <summary>
	/// Gets or sets the conditions to be satisfied.
	/// </summary>
	public Conditions? Conditions { get; set; }

	/// <summary>
	/// Gets or sets the requested authentication context.
	/// </summary>
	public RequestedAuthnContext? RequestedAuthnContext { get; set; }

	/// <summary>
	/// Gets or sets the scope of the request.
	/// </summary>
	public Scoping? Scoping { get; set; }
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs an authentication request.
	/// </summary>
	public AuthnRequest()
		: base()
	{
	}

	/// <summary>
	/// Constructs an authentication request from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public AuthnRequest(XmlElement xmlElement)
		: base(xmlElement)
	{
		// Runs only after base(xmlElement) has parsed the element, so a wrong element still goes
		// through base parsing before this throws.
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not an authentication request.");
		}

		ForceAuthn = xmlElement.GetBooleanAttribute("ForceAuthn");
		IsPassive = xmlElement.GetBooleanAttribute("IsPassive");
		ProtocolBinding = xmlElement.GetStringAttribute("ProtocolBinding");
		AssertionConsumerServiceIndex = xmlElement.GetIntegerAttribute("AssertionConsumerServiceIndex");
		// The XML attribute is spelled AssertionConsumerServiceURL while the property ends in Url;
		// ToXml writes the same spelling, so the names match in both directions.
		AssertionConsumerServiceUrl = xmlElement.GetStringAttribute("AssertionConsumerServiceURL");
		AttributeConsumingServiceIndex = xmlElement.GetIntegerAttribute("AttributeConsumingServiceIndex");
		ProviderName = xmlElement.GetStringAttribute("ProviderName");

		// Each child is tested against the known types in turn. Children that match none are
		// skipped, and a repeated child of the same kind replaces the earlier one, so the last
		// occurrence wins.
		foreach (var xmlChildElement in xmlElement.GetChildElements())
		{
			// Subject.IsValid calls the static method on the Subject type even though a property
			// has the same name, as C# allows when a property's type has that name.
			if (Subject.IsValid(xmlChildElement))
			{
				Subject = new Subject(xmlChildElement);
			}
			else if (NameIDPolicy.IsValid(xmlChildElement))
			{
				NameIDPolicy = new NameIDPolicy(xmlChildElement);
			}
			else if (Conditions.IsValid(xmlChildElement))
			{
				Conditions = new Conditions(xmlChildElement);
			}
			else if (RequestedAuthnContext.IsValid(xmlChildElement))
			{
				RequestedAuthnContext = new RequestedAuthnContext(xmlChildElement);
			}
			else if (Scoping.IsValid(xmlChildElement))
			{
				Scoping = new Scoping(xmlChildElement);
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
		// The samlp prefix only affects the written output; reading matches on the namespace URN,
		// as IsValid does.
		var xmlElement = xmlDocument.CreateElement("samlp", "AuthnRequest", "urn:oasis:names:tc:SAML:2.0:protocol");

		// The base writes its attributes and children into this element before the ones below, so
		// its content comes first in the output.
		base.ToXml(xmlElement);

		xmlElement.SetBooleanAttribute("ForceAuthn", ForceAuthn);
		xmlElement.SetBooleanAttribute("IsPassive", IsPassive);
		xmlElement.SetStringAttribute("ProtocolBinding", ProtocolBinding);
		xmlElement.SetIntegerAttribute("AssertionConsumerServiceIndex", AssertionConsumerServiceIndex);
		xmlElement.SetStringAttribute("AssertionConsumerServiceURL", AssertionConsumerServiceUrl);
		xmlElement.SetIntegerAttribute("AttributeConsumingServiceIndex", AttributeConsumingServiceIndex);
		xmlElement.SetStringAttribute("ProviderName", ProviderName);

		// An unset property reaches AddChild as null through the null-conditional call. Children
		// are written in this fixed order whatever order they were read in.
		xmlElement.AddChild(Subject?.ToXml(xmlDocument));
		xmlElement.AddChild(NameIDPolicy?.ToXml(xmlDocument));
		xmlElement.AddChild(Conditions?.ToXml(xmlDocument));
		xmlElement.AddChild(RequestedAuthnContext?.ToXml(xmlDocument));
		xmlElement.AddChild(Scoping?.ToXml(xmlDocument));

		return xmlElement;
	}
	#endregion
}
