using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AuthnContextDeclRef, which specifies a URI reference identifying an authentication context declaration that describes the authentication context declaration that the authenticating authority follows.
  /// </summary>
  public class AuthnContextDeclRef
  {
    private string uri;

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AuthnContextDeclRef") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnContextDeclRef, which specifies a URI reference identifying an authentication context declaration that describes the authentication context declaration that the authenticating authority follows.
    /// </summary>
    public AuthnContextDeclRef()
    {
    }

    /// <summary>
    /// Creates an instance of ComponentSpace.SAML2.Assertions.AuthnContextDeclRef.
    /// </summary>
    /// <param name="uri">The URI.</param>
    public AuthnContextDeclRef(string uri)
    {
      this.uri = uri;
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnContextDeclRef, which specifies a URI reference identifying an authentication context declaration that describes the authentication context declaration that the authenticating authority follows.
    /// </summary>
    /// <param name="xmlElement">The AuthnContextDeclRef element.</param>
    public AuthnContextDeclRef(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AuthnContextDeclRef.");
      }

      uri = xmlElement.InnerText.Trim();
    }

    /// <summary>
    /// Gets or sets the URI.
    /// </summary>
    public string URI
    {
      get { return uri; }
      set { uri = value; }
    }

    /// <summary>
    /// Return the XML representation of the AuthnContextDeclRef.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthnContextDeclRef", "urn:oasis:names:tc:SAML:2.0:assertion");

      xmlElement.AppendChild(xmlDocument.CreateTextNode(uri));

      return xmlElement;
    }
  }
}
