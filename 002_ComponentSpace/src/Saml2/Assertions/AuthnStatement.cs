#nullable disable

using System;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AuthnStatement element.
  /// </summary>
  public class AuthnStatement : IStatement
  {
    /// <summary>
    /// Is this element an AuthnStatement?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an AuthnStatement; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthnStatement, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthnStatement class.
    /// </summary>
    public AuthnStatement()
    {
      AuthnInstant = DateTime.UtcNow;
    }

    /// <summary>
    /// Initializes a new instance of the AuthnStatement class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthnStatement(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthnStatement.");

      AuthnInstant = xmlElement.GetDateTimeAttribute(AttributeNames.AuthnInstant);
      SessionIndex = xmlElement.GetStringAttribute(AttributeNames.SessionIndex);
      SessionNotOnOrAfter = xmlElement.GetDateTimeAttribute(AttributeNames.SessionNotOnOrAfter);

      foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
      {
        if (SubjectLocality.IsValid(childXmlElement))
          SubjectLocality = new SubjectLocality(childXmlElement);
        else if (AuthnContext.IsValid(childXmlElement))
          AuthnContext = new AuthnContext(childXmlElement);
      }
    }

    /// <summary>
    /// The time when the authentication took place.
    /// </summary>
    public DateTime? AuthnInstant { get; set; }

    /// <summary>
    /// A session index that identifies the session between the Identity Provider and the authenticating principal.
    /// </summary>
    public string SessionIndex { get; set; }

    /// <summary>
    /// The time when the session between the Identity Provider and the principal ends.
    /// </summary>
    public DateTime? SessionNotOnOrAfter { get; set; }

    /// <summary>
    /// The optional subject locality.
    /// </summary>
    public SubjectLocality SubjectLocality { get; set; }

    /// <summary>
    /// The required authentication context.
    /// </summary>
    public AuthnContext AuthnContext { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthnStatement, ProtocolNamespaces.AssertionNamespaceUri);

      xmlElement.SetDateTimeAttribute(AttributeNames.AuthnInstant, AuthnInstant);
      xmlElement.SetStringAttribute(AttributeNames.SessionIndex, SessionIndex);
      xmlElement.SetDateTimeAttribute(AttributeNames.SessionNotOnOrAfter, SessionNotOnOrAfter);

      xmlElement.AddChild(SubjectLocality?.ToXml(xmlDocument));
      xmlElement.AddChild(AuthnContext?.ToXml(xmlDocument));

      return xmlElement;
    }
  }
}
