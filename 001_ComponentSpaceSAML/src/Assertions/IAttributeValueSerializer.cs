using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
  /// <summary>
  /// Interface for XML XACML attribute value serializers.
  /// </summary>
  public interface IAttributeValueSerializer
  {
    /// <summary>
    /// Serializes an XML XACML attribute value.
    /// </summary>
    /// <param name="parentElement">The parent XML element.</param>
    /// <param name="attributeValue">The attribute value to serialize.</param>
    void Serialize(
      XmlElement parentElement,
      object attributeValue);

    /// <summary>
    /// Deserializes an XML XACML attribute value.
    /// </summary>
    /// <param name="parentElement">The parent XML element.</param>
    /// <returns>The deserialized Xml XACML attribute value.</returns>
    object Deserialize(
      XmlElement parentElement);
  }
}
