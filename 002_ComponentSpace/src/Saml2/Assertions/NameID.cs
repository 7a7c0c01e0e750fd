namespace ComponentSpace.Saml2.Assertions
{
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// NameID class.
	/// </summary>
	public class NameID : NameIDType
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an NameID element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.NAME_ID_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public NameID()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public NameID(XmlElement xmlElement) :
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a NameID.");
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
				SamlConst.ASSERTION_PREFIX, SamlConst.NAME_ID_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			ToXml(xmlElement);

			return xmlElement;
		}
	}
}
