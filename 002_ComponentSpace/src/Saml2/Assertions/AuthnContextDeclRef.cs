using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AuthnContextDeclRef element.
  /// </summary>
  public class AuthnContextDeclRef
  {
    /// <summary>
    /// Is this element an authentication context declaration reference?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an authentication context declaration reference; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthnContextDeclRef, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContextDeclRef class.
    /// </summary>
    public AuthnContextDeclRef()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContextDeclRef class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthnContextDeclRef(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthnContextDeclRef.");

      Uri = xmlElement.GetValue();
    }

    /// <summary>
    /// The URI reference that identifies an authentication context declaration reference.
    /// </summary>
    public string Uri { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthnContextDeclRef, ProtocolNamespaces.AssertionNamespaceUri);
      xmlElement.SetValue(Uri);
      return xmlElement;
    }
  }
}
