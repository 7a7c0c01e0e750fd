#nullable disable

using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AuthzDecisionStatement element.
  /// </summary>
  public class AuthzDecisionStatement : IStatement
  {
    /// <summary>
    /// Is this element an AuthzDecisionStatement?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an AuthzDecisionStatement; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthzDecisionStatement, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthzDecisionStatement class.
    /// </summary>
    public AuthzDecisionStatement()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AuthzDecisionStatement class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthzDecisionStatement(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthzDecisionStatement.");

      Resource = xmlElement.GetStringAttribute(AttributeNames.Resource);
      Decision = xmlElement.GetStringAttribute(AttributeNames.Decision);

      foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
      {
        if (Action.IsValid(childXmlElement))
          Actions.Add(new Action(childXmlElement));
        else if (Evidence.IsValid(childXmlElement))
          Evidence = new Evidence(childXmlElement);
      }
    }

    /// <summary>
    /// A URI reference identifying the resource to which access authorization is sought.
    /// </summary>
    public string Resource { get; set; }

    /// <summary>
    /// The decision rendered by the Identity Provider with respect to the specified resource.
    /// </summary>
    public string Decision { get; set; }

    /// <summary>
    /// The individual actions that authorization is requested for.
    /// </summary>
    public IList<Action> Actions { get; set; } = new List<Action>();

    /// <summary>
    /// The access control decision was based on the assertions in this evidence element.
    /// </summary>
    public Evidence Evidence { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthzDecisionStatement, ProtocolNamespaces.AssertionNamespaceUri);

      xmlElement.SetStringAttribute(AttributeNames.Resource, Resource);
      xmlElement.SetStringAttribute(AttributeNames.Decision, Decision);

      foreach (Saml2.Assertions.Action action in Actions)
        xmlElement.AddChild(action.ToXml(xmlDocument));

      xmlElement.AddChild(Evidence?.ToXml(xmlDocument));

      return xmlElement;
    }
  }
}
