using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AuthnContext, which specifies the context of an authentication event.
  /// </summary>
  public class AuthnContext
  {
    private AuthnContextClassRef authnContextClassRef;
    private AuthnContextDecl authnContextDecl;
    private AuthnContextDeclRef authnContextDeclRef;
    private IList<AuthenticatingAuthority> authenticatingAuthorities = new List<AuthenticatingAuthority>();

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AuthnContext") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnContext, which specifies the context of an authentication event.
    /// </summary>
    public AuthnContext()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnContext, which specifies the context of an authentication event.
    /// </summary>
    /// <param name="xmlElement">The AuthnContext element.</param>
    public AuthnContext(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AuthnContext.");
      }

      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          XmlElement childXmlElement = (XmlElement)xmlNode;

          if (AuthnContextClassRef.IsValid(childXmlElement))
          {
            authnContextClassRef = new AuthnContextClassRef(childXmlElement);
          }
          else if (AuthnContextDecl.IsValid(childXmlElement))
          {
            authnContextDecl = new AuthnContextDecl(childXmlElement);
          }
          else if (AuthnContextDeclRef.IsValid(childXmlElement))
          {
            authnContextDeclRef = new AuthnContextDeclRef(childXmlElement);
          }
          else if (AuthenticatingAuthority.IsValid(childXmlElement))
          {
            authenticatingAuthorities.Add(new AuthenticatingAuthority(childXmlElement));
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the authentication context class reference.
    /// </summary>
    public AuthnContextClassRef AuthnContextClassRef
    {
      get { return authnContextClassRef; }
      set { authnContextClassRef = value; }
    }

    /// <summary>
    /// Gets or sets the authentication context declaration.
    /// </summary>
    public AuthnContextDecl AuthnContextDecl
    {
      get { return authnContextDecl; }
      set { authnContextDecl = value; }
    }

    /// <summary>
    /// Gets or sets the authentication context declaration reference.
    /// </summary>
    public AuthnContextDeclRef AuthnContextDeclRef
    {
      get { return authnContextDeclRef; }
      set { authnContextDeclRef = value; }
    }

    /// <summary>
    /// Gets or sets the authenticating authorities.
    /// </summary>
    public IList<AuthenticatingAuthority> AuthenticatingAuthorities
    {
      get { return authenticatingAuthorities; }
      set { authenticatingAuthorities = value; }
    }

    /// <summary>
    /// Return the XML representation of the AuthnContext.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthnContext", "urn:oasis:names:tc:SAML:2.0:assertion");

      if (authnContextClassRef != null)
      {
        xmlElement.AppendChild(authnContextClassRef.ToXml(xmlDocument));
      }

      if (authnContextDecl != null)
      {
        xmlElement.AppendChild(authnContextDecl.ToXml(xmlDocument));
      }

      if (authnContextDeclRef != null)
      {
        xmlElement.AppendChild(authnContextDeclRef.ToXml(xmlDocument));
      }

      foreach (AuthenticatingAuthority authenticatingAuthority in authenticatingAuthorities)
      {
        xmlElement.AppendChild(authenticatingAuthority.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
