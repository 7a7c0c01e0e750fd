#nullable disable

using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The Audience element.
  /// </summary>
  public class Audience
  {
    /// <summary>
    /// Is this element an audience?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the XML element is an audience; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.Audience, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the Audience class.
    /// </summary>
    public Audience()
    {
    }

    /// <summary>
    /// Initializes a new instance of the Audience class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public Audience(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an Audience.");

      Uri = xmlElement.GetValue();
    }

    /// <summary>
    /// The URI reference that identifies an audience.
    /// </summary>
    public string Uri { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.Audience, ProtocolNamespaces.AssertionNamespaceUri);
      xmlElement.SetValue(Uri);
      return xmlElement;
    }
  }
}
