using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The saml:BaseIDAbstractType element.
  /// </summary>
  public abstract class BaseIDAbstractType
  {
    /// <summary>
    /// Initializes a new instance of the BaseIDAbstractType class.
    /// </summary>
    public BaseIDAbstractType()
    {
    }

    /// <summary>
    /// Initializes a new instance of the BaseIDAbstractType class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public BaseIDAbstractType(XmlElement xmlElement)
    {
      NameQualifier = xmlElement.GetStringAttribute(AttributeNames.NameQualifier);
      SpNameQualifier = xmlElement.GetStringAttribute(AttributeNames.SpNameQualifier);
    }

    /// <summary>
    /// The NameQualifier attribute.
    /// </summary>
    public string NameQualifier { get; set; }

    /// <summary>
    /// The SPNameQualifier attribute.
    /// </summary>
    public string SpNameQualifier { get; set; }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element being populated.</param>
    public void ToXml(XmlElement xmlElement)
    {
      xmlElement.SetStringAttribute(AttributeNames.NameQualifier, NameQualifier);
      xmlElement.SetStringAttribute(AttributeNames.SpNameQualifier, SpNameQualifier);
    }
  }
}
