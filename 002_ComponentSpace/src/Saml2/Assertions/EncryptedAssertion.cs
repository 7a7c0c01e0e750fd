namespace ComponentSpace.Saml2.Assertions
{
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// EncryptedAssertion class.
	/// </summary>
	public class EncryptedAssertion : EncryptedElementType
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an EncryptedAssertion element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.ENCRYPTED_ASSERTION_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EncryptedAssertion()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public EncryptedAssertion(XmlElement xmlElement) :
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an EncryptedAssertion.");
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			var xmlDocument = XmlExtensions.CreateDocument();
			var xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement(
				SamlConst.ASSERTION_PREFIX, SamlConst.ENCRYPTED_ASSERTION_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			ToXml(xmlElement);

			return xmlElement;
		}
	}
}
