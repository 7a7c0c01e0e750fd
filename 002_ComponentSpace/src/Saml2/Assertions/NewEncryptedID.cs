namespace ComponentSpace.Saml2.Assertions
{
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// NewEncryptedID class.
	/// </summary>
	public class NewEncryptedID : EncryptedElementType
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an NewEncryptedID element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.NEW_ENCRYPTED_ID_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public NewEncryptedID()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public NewEncryptedID(XmlElement xmlElement) :
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a NewEncryptedID.");
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement(
				SamlConst.ASSERTION_PREFIX, SamlConst.NEW_ENCRYPTED_ID_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			ToXml(xmlElement);

			return xmlElement;
		}
	}
}
