#nullable disable

using System.Collections.Generic;
using System.Text;
using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The attribute type.
  /// </summary>
  public abstract class AttributeType
  {
    private const string defaultSeparator = ",";

    /// <summary>
    /// Initializes a new instance of the AttributeType class.
    /// </summary>
    public AttributeType()
    {
    }

    /// <summary>
    /// Initializes a new instance of the AttributeType class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="value">The attribute value.</param>
    public AttributeType(string name, string value)
    {
      Name = name;
      AttributeValues = new List<AttributeValue> { new(value) };
    }

    /// <summary>
    /// Initializes a new instance of the AttributeType class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="nameFormat">The name format.</param>
    /// <param name="friendlyName">The friendly name.</param>
    /// <param name="value">The attribute value.</param>
    public AttributeType(string name, string nameFormat, string friendlyName, string value)
    {
      Name = name;
      NameFormat = nameFormat;
      FriendlyName = friendlyName;
      AttributeValues = new List<AttributeValue> { new(value) };
    }

    /// <summary>
    /// Initializes a new instance of the AttributeType class.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public AttributeType(XmlElement xmlElement)
    {
      Name = xmlElement.GetStringAttribute(AttributeNames.Name);
      NameFormat = xmlElement.GetStringAttribute(AttributeNames.NameFormat);
      FriendlyName = xmlElement.GetStringAttribute(AttributeNames.FriendlyName);

      foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
      {
        AttributeValues.Add(new AttributeValue(childXmlElement));
      }
    }

    /// <summary>
    /// The name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The name format.
    /// </summary>
    public string NameFormat { get; set; }

    /// <summary>
    /// The friendly name.
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    /// The attribute values.
    /// </summary>
    public IList<AttributeValue> AttributeValues { get; set; } = new List<AttributeValue>();

    /// <summary>
    /// Create the XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element to be populated.</param>
    public void ToXml(XmlElement xmlElement)
    {
      xmlElement.SetStringAttribute(AttributeNames.Name, Name);
      xmlElement.SetStringAttribute(AttributeNames.NameFormat, NameFormat);
      xmlElement.SetStringAttribute(AttributeNames.FriendlyName, FriendlyName);

      foreach (AttributeValue attributeValue in AttributeValues)
      {
        xmlElement.AddChild(attributeValue.ToXml(xmlElement.OwnerDocument));
      }
    }

    /// <summary>
    /// Get the string value.
    /// </summary>
    /// <returns>The attribute value converted to a string.</returns>
    public override string ToString()
    {
      return ToString(defaultSeparator);
    }

    /// <summary>
    /// Get a string with all attribute values separated by a specific character.
    /// </summary>
    /// <param name="separator">The separator character.</param>
    /// <returns>The attribute values separated by the separator character.</returns>
    public string ToString(string separator)
    {
      StringBuilder stringValues = new();

      for (int i = 0; i < AttributeValues.Count; i++)
      {
        if (i > 0)
          stringValues.Append(separator);

        stringValues.Append(AttributeValues[i].ToString());
      }

      return stringValues.ToString();
    }
  }
}
