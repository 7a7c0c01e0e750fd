using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AuthzDecisionStatement, which describes a statement by the SAML authority asserting that a request for access by the statement’s subject to the specified resource has resulted in the specified authorization decision on the basis of some optionally specified evidence.
  /// </summary>
  public class AuthzDecisionStatement : IStatement
  {
    private string resource;
    private string decision;
    private IList<Action> actions = new List<Action>();
    private Evidence evidence;

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AuthzDecisionStatement") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AuthzDecisionStatement, which describes a statement by the SAML authority asserting that a request for access by the statement’s subject to the specified resource has resulted in the specified authorization decision on the basis of some optionally specified evidence.
    /// </summary>
    public AuthzDecisionStatement()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 AuthzDecisionStatement, which describes a statement by the SAML authority asserting that a request for access by the statement’s subject to the specified resource has resulted in the specified authorization decision on the basis of some optionally specified evidence.
    /// </summary>
    /// <param name="xmlElement">The AuthzDecisionStatement element.</param>
    public AuthzDecisionStatement(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AuthzDecisionStatement.");
      }

      if (xmlElement.HasAttribute("Resource"))
      {
        resource = xmlElement.GetAttribute("Resource").Trim();
      }

      if (xmlElement.HasAttribute("Decision"))
      {
        decision = xmlElement.GetAttribute("Decision").Trim();
      }

      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          XmlElement childXmlElement = (XmlElement)xmlNode;

          if (Action.IsValid(childXmlElement))
          {
            actions.Add(new Action(childXmlElement));
          }
          else if (ComponentSpace.SAML2.Assertions.Evidence.IsValid(childXmlElement))
          {
            evidence = new Evidence(childXmlElement);
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the resource.
    /// </summary>
    public string Resource
    {
      get { return resource; }
      set { resource = value; }
    }

    /// <summary>
    /// Gets or sets the decision.
    /// </summary>
    public string Decision
    {
      get { return decision; }
      set { decision = value; }
    }

    /// <summary>
    /// Gets or sets the actions.
    /// </summary>
    public IList<Action> Actions
    {
      get { return actions; }
      set { actions = value; }
    }

    /// <summary>
    /// Gets or sets the evidence.
    /// </summary>
    public Evidence Evidence
    {
      get { return evidence; }
      set { evidence = value; }
    }

    /// <summary>
    /// Return the XML representation of the AuthzDecisionStatement.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthzDecisionStatement", "urn:oasis:names:tc:SAML:2.0:assertion");

      if (!string.IsNullOrEmpty(resource))
      {
        xmlElement.SetAttribute("Resource", resource);
      }

      if (!string.IsNullOrEmpty(decision))
      {
        xmlElement.SetAttribute("Decision", decision);
      }

      foreach (Action action in actions)
      {
        xmlElement.AppendChild(action.ToXml(xmlDocument));
      }

      if (evidence != null)
      {
        xmlElement.AppendChild(evidence.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
