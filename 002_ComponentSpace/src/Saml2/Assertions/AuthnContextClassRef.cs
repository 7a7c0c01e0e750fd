using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AuthnContextClassRef element.
  /// </summary>
  public class AuthnContextClassRef
  {
    /// <summary>
    /// Is this element an authentication context class reference?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an authentication context class reference; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthnContextClassRef, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContextClassRef class.
    /// </summary>
    public AuthnContextClassRef()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContextClassRef class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthnContextClassRef(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthnContextClassRef.");

      Uri = xmlElement.GetValue();
    }

    /// <summary>
    /// The URI reference that corresponds to a societally defined set of authentication context classes.
    /// </summary>
    public string Uri { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthnContextClassRef, ProtocolNamespaces.AssertionNamespaceUri);
      xmlElement.SetValue(Uri);
      return xmlElement;
    }
  }
}
