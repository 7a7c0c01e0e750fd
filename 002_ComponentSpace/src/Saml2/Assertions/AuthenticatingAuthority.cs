using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AuthenticatingAuthority element.
  /// </summary>
  public class AuthenticatingAuthority
  {
    /// <summary>
    /// Is this element an authenticating authority?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an authenticating authority; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthenticatingAuthority, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthenticatingAuthority class.
    /// </summary>
    public AuthenticatingAuthority()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AuthenticatingAuthority class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthenticatingAuthority(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthenticatingAuthority.");

      Uri = xmlElement.GetValue();
    }

    /// <summary>
    /// The URI of an authenticating authority.
    /// </summary>
    public string Uri { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthenticatingAuthority, ProtocolNamespaces.AssertionNamespaceUri);
      xmlElement.SetValue(Uri);
      return xmlElement;
    }
  }
}
