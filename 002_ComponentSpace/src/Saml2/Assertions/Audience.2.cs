using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 Audience, which identifies an audience for whom an assertion is intended.
  /// </summary>
  public class Audience
  {
    private string uri;

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("Audience") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 Audience, which identifies an audience for whom an assertion is intended.
    /// </summary>
    public Audience()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 Audience, which identifies an audience for whom an assertion is intended.
    /// </summary>
    /// <param name="uri">The Audience URI.</param>
    public Audience(string uri)
    {
      this.uri = uri;
    }

    /// <summary>
    /// Implements SAML 2.0 Audience, which identifies an audience for whom an assertion is intended.
    /// </summary>
    /// <param name="xmlElement">The Audience element.</param>
    public Audience(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an Audience.");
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
    /// Return the XML representation of the Audience.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "Audience", "urn:oasis:names:tc:SAML:2.0:assertion");

      xmlElement.AppendChild(xmlDocument.CreateTextNode(uri));

      return xmlElement;
    }
  }
}
