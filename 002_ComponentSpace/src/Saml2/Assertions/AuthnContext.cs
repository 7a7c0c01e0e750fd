#nullable disable

using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// An authentication context is composed of an optional authentication context 
  /// declaration or declaration reference and an optional set of authenticating authorities.
  /// </summary>
  public class AuthnContext
  {
    /// <summary>
    /// Is this element an authentication context?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an authentication context; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthnContext, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContext class.
    /// </summary>
    public AuthnContext()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContext class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthnContext(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthnContext.");

      foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
      {
        if (AuthnContextClassRef.IsValid(childXmlElement))
          AuthnContextClassRef = new AuthnContextClassRef(childXmlElement);
        else if (AuthnContextDecl.IsValid(childXmlElement))
          AuthnContextDecl = new AuthnContextDecl(childXmlElement);
        else if (AuthnContextDeclRef.IsValid(childXmlElement))
          AuthnContextDeclRef = new AuthnContextDeclRef(childXmlElement);
        else if (AuthenticatingAuthority.IsValid(childXmlElement))
          AuthenticatingAuthorities.Add(new AuthenticatingAuthority(childXmlElement));
      }

    }

    /// <summary>
    /// The reference to an authentication context class.
    /// </summary>
    public AuthnContextClassRef AuthnContextClassRef { get; set; }

    /// <summary>
    /// The authentication context declaration.
    /// </summary>
    public AuthnContextDecl AuthnContextDecl { get; set; }

    /// <summary>
    /// The reference to an authentication context declaration.
    /// </summary>
    public AuthnContextDeclRef AuthnContextDeclRef { get; set; }

    /// <summary>
    /// The individual authenticating authorities that formed the AuthnContext.
    /// </summary>
    public IList<AuthenticatingAuthority> AuthenticatingAuthorities { get; set; } = new List<AuthenticatingAuthority>();

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthnContext, ProtocolNamespaces.AssertionNamespaceUri);

      xmlElement.AddChild(AuthnContextClassRef?.ToXml(xmlDocument));
      xmlElement.AddChild(AuthnContextDecl?.ToXml(xmlDocument));
      xmlElement.AddChild(AuthnContextDeclRef?.ToXml(xmlDocument));

      foreach (AuthenticatingAuthority authenticatingAuthority in AuthenticatingAuthorities)
      {
        xmlElement.AddChild(authenticatingAuthority.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
