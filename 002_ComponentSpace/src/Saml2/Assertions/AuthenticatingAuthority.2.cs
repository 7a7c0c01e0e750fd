using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AuthenticatingAuthority, which specifies an authenticating authority that is involved in authenticating the principal, to be included when the authentication statement is proxied.
  /// </summary>
  public class AuthenticatingAuthority
  {
    private string uri;

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AuthenticatingAuthority") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AuthenticatingAuthority, which specifies an authenticating authority that is involved in authenticating the principal, to be included when the authentication statement is proxied.
    /// </summary>
    public AuthenticatingAuthority()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 AuthenticatingAuthority, which specifies an authenticating authority that is involved in authenticating the principal, to be included when the authentication statement is proxied.
    /// </summary>
    /// <param name="uri">The URI.</param>
    public AuthenticatingAuthority(string uri)
    {
      this.uri = uri;
    }

    /// <summary>
    /// Implements SAML 2.0 AuthenticatingAuthority, which specifies an authenticating authority that is involved in authenticating the principal, to be included when the authentication statement is proxied.
    /// </summary>
    /// <param name="xmlElement">The AuthenticatingAuthority element.</param>
    public AuthenticatingAuthority(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AuthenticatingAuthority.");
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
    /// Return the XML representation of the AuthenticatingAuthority.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthenticatingAuthority", "urn:oasis:names:tc:SAML:2.0:assertion");

      xmlElement.AppendChild(xmlDocument.CreateTextNode(uri));

      return xmlElement;
    }
  }
}
