#nullable disable

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AuthnContextDecl element.
  /// </summary>
  public class AuthnContextDecl
  {
    /// <summary>
    /// Is this element an authentication context declaration?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an authentication context declaration; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AuthnContextDecl, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContextDecl class.
    /// </summary>
    public AuthnContextDecl()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AuthnContextDecl class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AuthnContextDecl(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AuthnContextDecl.");

      this.Declaration = xmlElement.ChildNodes.OfType<XmlNode>();
    }

    /// <summary>
    /// The authentication context declaration.
    /// </summary>
    public IEnumerable<XmlNode> Declaration { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AuthnContextDecl, ProtocolNamespaces.AssertionNamespaceUri);

      if (this.Declaration != null)
        {
        foreach (XmlNode xmlNode in Declaration)
        {
          xmlElement.AddChild(xmlDocument.ImportNode(xmlNode, true));
        }
      }

      return xmlElement;
    }
  }
}
