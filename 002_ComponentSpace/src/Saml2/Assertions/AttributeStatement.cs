#nullable disable

using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The AttributeStatement element.
  /// </summary>
  public class AttributeStatement : IStatement
  {
    /// <summary>
    /// Is this element an AttributeStatement?
    /// </summary>
    /// <param name="xmlElement">The XmlElement.</param>
    /// <returns>True if the element is an AttributeStatement; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AttributeStatement, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// Initializes a new instance of the AttributeStatement class.
    /// </summary>
    public AttributeStatement()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AttributeStatement class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AttributeStatement(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an AttributeStatement.");

      foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
      {
        Attributes.Add(new AttributeListItem(childXmlElement));
      }
    }

    /// <summary>
    /// The individual Attribute and EncryptedAttribute elements that form the AttributeStatement.
    /// </summary>
    public IList<AttributeListItem> Attributes { get; set; } = new List<AttributeListItem>();

    /// <summary>
    /// Get the unencrypted SAML attributes.
    /// </summary>
    /// <returns>The collection of unencrypted SAML attributes.</returns>
    public IList<SamlAttribute> GetUnencryptedAttributes()
    {
      List<SamlAttribute> samlAttributes = new();

      foreach (AttributeListItem attribute in Attributes)
      {
        if (attribute.SamlAttribute != null)
          samlAttributes.Add(attribute.SamlAttribute);
      }

      return samlAttributes;
    }

    /// <summary>
    /// Get the encrypted SAML attributes.
    /// </summary>
    /// <returns>The collection of encrypted SAML attributes.</returns>
    public IList<EncryptedAttribute> GetEncryptedAttributes()
    {
      List<EncryptedAttribute> encryptedAttributes = new();

      foreach (AttributeListItem attribute in Attributes)
      {
        if (attribute.EncryptedAttribute != null)
          encryptedAttributes.Add(attribute.EncryptedAttribute);
      }

      return encryptedAttributes;
    }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AttributeStatement, ProtocolNamespaces.AssertionNamespaceUri);

      foreach (AttributeListItem attribute in Attributes)
      {
        xmlElement.AddChild(attribute.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
