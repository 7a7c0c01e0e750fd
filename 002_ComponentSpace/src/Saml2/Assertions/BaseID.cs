using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The saml:BaseID element.
  /// </summary>
  public class BaseID : BaseIDAbstractType
  {
    /// <summary>
    /// Is the XML element a BaseID?
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the element is a BaseID; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.BaseID, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the BaseID class.
    /// </summary>
    public BaseID()
    {
    }

    /// <summary>
    /// Initializes a new instance of the BaseID class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public BaseID(XmlElement xmlElement) : base(xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not a BaseID.");
    }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.BaseID, ProtocolNamespaces.AssertionNamespaceUri);
      this.ToXml(xmlElement);
      return xmlElement;
    }
  }
}
