using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
  /// <summary>
  /// Implements the default string attribute value serialization.
  /// </summary>
  public class StringAttributeValueSerializer : IAttributeValueSerializer
  {
    /// <summary>
    /// Constructs an instance of the default string attribute value serializer.
    /// </summary>
    public StringAttributeValueSerializer()
    {
    }

    /// <summary>
    /// Serializes a string attribute value.
    /// </summary>
    /// <param name="parentElement">The parent XML element.</param>
    /// <param name="attributeValue">The attribute value to serialize.</param>
    public void Serialize(
      XmlElement parentElement,
      object attributeValue)
    {
      // Write the value as the text of the AttributeValue element.
      parentElement.AppendChild(parentElement.OwnerDocument.CreateTextNode(attributeValue.ToString()));
    }

    /// <summary>
    /// Deserializes a string attribute value.
    /// </summary>
    /// <param name="parentElement">The parent XML element.</param>
    /// <returns>The deserialized string attribute value.</returns>
    public object Deserialize(
      XmlElement parentElement)
    {
      return parentElement.InnerText;
    }
  }
}
