using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// A custom attribute value serializer must implement this interface.
	/// </summary>
	public interface IAttributeValueSerializer
	{
		/// <summary>
		/// Serializes an attribute value.
		/// </summary>
		/// <param name="parentElement">The parent element into which the serializer adds child element(s).</param>
		/// <param name="attributeValue">The attribute value.</param>
		void Serialize(XmlElement parentElement, object attributeValue);

		/// <summary>
		/// Deserializes the attribute value previously serialized in the parent element.
		/// </summary>
		/// <param name="parentElement">The parent element holding the serialized attribute value.</param>
		/// <returns>The attribute value instance.</returns>
		object Deserialize(XmlElement parentElement);
	}
}
