#nullable disable

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The value of an attribute.
  /// </summary>
  public class AttributeValue
  {
    /// <summary>
    /// Is the XML element an AttributeValue?
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the element is an AttributeValue; otherwise, false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.IsElement(ElementNames.AttributeValue, ProtocolNamespaces.AssertionNamespaceUri);
    }

    /// <summary>
    /// The value.
    /// </summary>
    public IEnumerable<XmlNode> Data { get; set; }

    /// <summary>
    /// The type.
    /// </summary>
    public string Type { get; set; } = XmlSchema.GetQualifiedSimpleType(XmlSchema.SimpleTypes.String);

    /// <summary>
    /// Any other XML attributes.
    /// </summary>
    public IDictionary<string, string> XmlAttributes { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    public AttributeValue()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="data">The attribute value.</param>
    public AttributeValue(string data)
    {
      Data = ToData(data);
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="data">The attribute value.</param>
    /// <param name="type">The qualified XML data type.</param>
    public AttributeValue(string data, string type)
    {
      Data = ToData(data);
      Type = type;
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="data">The attribute value.</param>
    /// <param name="type">The qualified XML data type.</param>
    /// <param name="xmlAttributes">Any other XML attributes.</param>
    public AttributeValue(string data, string type, IDictionary<string, string> xmlAttributes)
    {
      Data = ToData(data);
      Type = type;
      XmlAttributes = xmlAttributes;
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="data">The attribute value.</param>
    public AttributeValue(IEnumerable<XmlNode> data)
    {
      Data = data;
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="data">The attribute value.</param>
    /// <param name="type">The qualified XML data type.</param>
    public AttributeValue(IEnumerable<XmlNode> data, string type)
    {
      Data = data;
      Type = type;
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="data">The attribute value.</param>
    /// <param name="type">The qualified XML data type.</param>
    /// <param name="xmlAttributes">Any other XML attributes.</param>
    public AttributeValue(IEnumerable<XmlNode> data, string type, IDictionary<string, string> xmlAttributes)
    {
      Data = data;
      Type = type;
      XmlAttributes = xmlAttributes;
    }

    /// <summary>
    /// Initializes a new instance of the AttributeValue class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AttributeValue(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SamlSerializationException("The XML is not an attribute value.");

      if (xmlElement.GetBooleanAttribute(AttributeNames.Nil, ProtocolNamespaces.XmlSchemaInstance) != true)
      {
        Data = xmlElement.ChildNodes.OfType<XmlNode>();
      }

      Type = xmlElement.GetStringAttribute(AttributeNames.Type, ProtocolNamespaces.XmlSchemaInstance);

      GetXmlAttributes(xmlElement);
    }

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document used to create the XML element.</param>
    /// <returns>The created XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement(Prefixes.Saml, ElementNames.AttributeValue, ProtocolNamespaces.AssertionNamespaceUri);

      if (Data != null)
      {
        foreach(XmlNode xmlNode in Data)
        {
          xmlElement.AddChild(xmlDocument.ImportNode(xmlNode, true));
        }
      }

      if (Data == null)
      {
        XmlAttribute nilAttribute = xmlDocument.CreateAttribute(Prefixes.XmlSchemaInstance, AttributeNames.Nil, ProtocolNamespaces.XmlSchemaInstance); 
        nilAttribute.Value = XmlExtensions.ToString(true);
        xmlElement.SetAttributeNode(nilAttribute);
      }

      if (!string.IsNullOrEmpty(Type))
      {
        XmlAttribute typeAttribute = xmlDocument.CreateAttribute(Prefixes.XmlSchemaInstance, AttributeNames.Type, ProtocolNamespaces.XmlSchemaInstance);
        typeAttribute.Value = Type;
        xmlElement.SetAttributeNode(typeAttribute);

        if (Type.StartsWith("xs:"))
        {
          xmlElement.SetStringAttribute("xmlns:xs", ProtocolNamespaces.XmlSchemaNamespaceUri);
        }
      }

      if(XmlAttributes != null)
      {
        foreach (string name in XmlAttributes.Keys)
        {  
          xmlElement.SetStringAttribute(name, XmlAttributes[name]);
        }
      }

      return xmlElement;
    }

    /// <summary>
    /// Get the string value of the attribute.
    /// </summary>
    /// <returns>The attribute value converted to a string.</returns>
    public override string ToString()
    {
      StringBuilder stringValue = new();

      if (Data != null)
      {
        foreach (XmlNode xmlNode in Data)
        {
          stringValue.Append(xmlNode is XmlElement ? xmlNode.OuterXml : xmlNode.Value);
        }
      }

      return stringValue.ToString();
    }

    private IEnumerable<XmlNode> ToData(string text)
    {
      return new List<XmlNode>() { XmlExtensions.CreateDocument().CreateTextNode(text) };
    }

    private void GetXmlAttributes(XmlElement xmlElement)
    {
      foreach (XmlAttribute attribute in xmlElement.Attributes)
      {
        if (!attribute.IsAttribute(AttributeNames.Type, ProtocolNamespaces.XmlSchemaInstance))
          XmlAttributes[attribute.Name] = attribute.Value;
      }
    }

    private static class AttributeNames
    {
      public const string Nil = "nil";
      public const string Type = "type";
    }
  }
}
