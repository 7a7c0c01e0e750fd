/*
 * Represents a SAML 2.0 authorization decision query: a subject query that names a resource, the
 * actions being asked about, and optional evidence. The XML constructor lets the base class parse
 * first, checks the element name and namespace, reads the Resource attribute and collects the
 * child elements. ToXml writes the base content, then Resource, every action, and finally the
 * evidence.
 */
using ComponentSpace.Saml2.Assertions;
using Action = ComponentSpace.Saml2.Assertions.Action;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The authorization decision query class.
/// </summary>
public class AuthzDecisionQuery : SubjectQueryAbstractType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is an authorization decision query element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("AuthzDecisionQuery", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the URI reference that indicates the resource.
	/// </summary>
	public string? Resource { get; set; }

	/// <summary>
	/// Gets or sets the evidence.
	/// </summary>
	public Evidence? Evidence { get; set; }

	/// <summary>
	/// Gets or sets the actions.
	/// </summary>
	public IList<Action> Actions { get; set; } = [];
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs an authorization decision query.
	/// </summary>
	public AuthzDecisionQuery()
		: base()
	{
	}

	/// <summary>
	/// Constructs an authorization decision query from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public AuthzDecisionQuery(XmlElement xmlElement)
		: base(xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not an authorization decision query.");
		}

		Resource = xmlElement.GetStringAttribute("Resource");

		foreach (var xmlChildElement in xmlElement.GetChildElements())
		{
			if (Action.IsValid(xmlChildElement))
			{
				// Actions accumulate, so every Action child is kept in document order. The list
				// starts empty, which is what a query without actions yields.
				Actions.Add(new Action(xmlChildElement));
			}
			else if (Evidence.IsValid(xmlChildElement))
			{
				// Only one Evidence is held; a later Evidence child replaces an earlier one.
				Evidence = new Evidence(xmlChildElement);
			}
		}
	}

	/// <summary>
	/// Create XML from the object.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The element.</returns>
	public override XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "AuthzDecisionQuery", "urn:oasis:names:tc:SAML:2.0:protocol");

		base.ToXml(xmlElement);

		xmlElement.SetStringAttribute("Resource", Resource);

		// Actions are written before Evidence regardless of their order in the element the object
		// was read from.
		foreach (var action in Actions)
		{
			xmlElement.AddChild(action.ToXml(xmlDocument));
		}

		xmlElement.AddChild(Evidence?.ToXml(xmlDocument));

		return xmlElement;
	}
	#endregion
}
