using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AuthnContextClassRef, which specifies a URI reference identifying an authentication context class that describes the authentication context declaration that the authenticating authority follows.
  /// </summary>
  public class AuthnContextClassRef
  {
    private string uri;

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AuthnContextClassRef") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnContextClassRef, which specifies a URI reference identifying an authentication context class that describes the authentication context declaration that the authenticating authority follows.
    /// </summary>
    public AuthnContextClassRef()
    {
    }

    /// <summary>
    /// Creates an instance of ComponentSpace.SAML2.Assertions.AuthnContextClassRef.
    /// </summary>
    /// <param name="uri">The URI.</param>
    public AuthnContextClassRef(string uri)
    {
      this.uri = uri;
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnContextClassRef, which specifies a URI reference identifying an authentication context class that describes the authentication context declaration that the authenticating authority follows.
    /// </summary>
    /// <param name="xmlElement">The AuthnContextClassRef element.</param>
    public AuthnContextClassRef(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AuthnContextClassRef.");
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
    /// Return the XML representation of the AuthnContextClassRef.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthnContextClassRef", "urn:oasis:names:tc:SAML:2.0:assertion");

      xmlElement.AppendChild(xmlDocument.CreateTextNode(uri));

      return xmlElement;
    }
  }
}
