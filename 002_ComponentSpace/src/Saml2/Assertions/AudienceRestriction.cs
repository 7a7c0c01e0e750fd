#nullable disable

using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AudienceRestriction element.
  /// </summary>
  public class AudienceRestriction : ICondition
  {
    /// <summary>
    /// Is this element an audience restriction?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an audience restriction; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AudienceRestriction, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AudienceRestriction class.
    /// </summary>
    public AudienceRestriction()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AudienceRestriction class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AudienceRestriction(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AudienceRestriction.");

      foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
      {
        if (Audience.IsValid(childXmlElement))
          Audiences.Add(new Audience(childXmlElement));
      }
    }

    /// <summary>
    /// The individual Audience elements that form the AudienceRestriction.
    /// </summary>
    public IList<Audience> Audiences { get; set; } = new List<Audience>();

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AudienceRestriction, ProtocolNamespaces.AssertionNamespaceUri);

      foreach (Audience audience in Audiences)
      {
        xmlElement.AddChild(audience.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
