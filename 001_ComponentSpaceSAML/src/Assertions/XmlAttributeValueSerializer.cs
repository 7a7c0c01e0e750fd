using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
  /// <summary>
  /// Implements the default XML XACML attribute value serialization.
  /// </summary>
  public class XmlAttributeValueSerializer : IAttributeValueSerializer
  {    
    /// <summary>
    /// Constructs an instance of the default XML XACML attribute value serializer.
    /// </summary>
    public XmlAttributeValueSerializer()
    {
    }

    /// <summary>
    /// Serializes an XML XACML attribute value.
    /// </summary>
    /// <param name="parentElement">The parent XML element.</param>
    /// <param name="attributeValue">The attribute value to serialize.</param>
    public void Serialize(
      XmlElement parentElement, 
      object attributeValue)
    {      
      // Import the XML XACML attribute value into the parent XML document.
      parentElement.AppendChild(parentElement.OwnerDocument.ImportNode((XmlElement)attributeValue, true));
    }

    /// <summary>
    /// Deserializes an XML XACML attribute value.
    /// </summary>
    /// <param name="parentElement">The parent XML element.</param>
    /// <returns>The deserialized XML XACML attribute value.</returns>
    public object Deserialize(
      XmlElement parentElement)
    {
      // Find the AttributeValue child element.
      foreach (XmlNode xmlNode in parentElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          return (XmlElement)xmlNode;
        }
      }

      return null;
    }
  }
}
