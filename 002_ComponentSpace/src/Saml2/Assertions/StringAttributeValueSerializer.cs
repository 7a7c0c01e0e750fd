using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates the serialization of a string attribute value.
	/// </summary>
	public class StringAttributeValueSerializer : IAttributeValueSerializer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.StringAttributeValueSerializer"/> class.
		/// </summary>
		public StringAttributeValueSerializer()
		{
		}
		/// <summary>
		/// Serialize the attribute value to the parent XML element.
		/// </summary>
		/// <param name="parentElement">The parent XML element.</param>
		/// <param name="attributeValue">The attribute value.</param>
		public void Serialize(XmlElement parentElement, object attributeValue)
		{
			// The attribute value is the child.
			parentElement.AppendChild(parentElement.OwnerDocument.CreateTextNode(attributeValue.ToString()));
		}
		/// <summary>
		/// Deserialize the attribute value from the parent XML element.
		/// </summary>
		/// <param name="parentElement">The parent XML element.</param>
		/// <returns>The attribute string value.</returns>
		public object Deserialize(XmlElement parentElement)
		{
			return parentElement.InnerText;
		}
	}
}
